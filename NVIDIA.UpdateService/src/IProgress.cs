/*
 * Declares a progress sink that receives one reported value.
 */
using System;

namespace NVIDIA.UpdateService
{
    public interface IProgress<in T>
    {
        void Report(T value);
    }
}
