using System;
using System.Collections.Generic;
using System.IO;
using NVIDIA.UpdateService;
using NVIDIA.UpdateService.Backend;
using Parts.Tests.Settings;
using Xunit;

namespace Parts.Tests.UpdateService
{
    /// <summary>
    /// A folder holding the stand-in backend library and its data files, made the current folder,
    /// as for a program run beside the backend. Tests using it share the "Backend" collection.
    /// </summary>
    internal sealed class BackendFolder
    {
        public readonly string Folder = Store.NewFolder();

        public BackendFolder(string library = "NvBackendAPI32.dll")
        {
            if (library != null)
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, library), Path.Combine(Folder, "NvBackendAPI32.dll"));
            }

            Directory.SetCurrentDirectory(Folder);
        }

        /// <summary>Replaces a data file whole, so the backend never reads it half written.</summary>
        public void Write(string file, params string[] lines)
        {
            var path = Path.Combine(Folder, file);
            File.WriteAllLines(path + ".new", lines);
            File.Move(path + ".new", path, true);
        }

        public void Delete(string file) => File.Delete(Path.Combine(Folder, file));

        public string[] Read(string file) => File.ReadAllLines(Path.Combine(Folder, file));

        public NativeMethodAccessor Load()
        {
            Assert.True(ServiceLoader.Load(out var methods));
            return methods;
        }
    }

    internal sealed class ProgressRecorder : NVIDIA.UpdateService.IProgress<bool>
    {
        public readonly List<bool> Reports = new List<bool>();

        public void Report(bool value) => Reports.Add(value);
    }
}
