namespace NVIDIA.UpdateService.Backend
{
    /// <summary>
    /// Hands out the backend's functions, each as a delegate of its <see cref="NativeMethodSignature"/> type.
    /// </summary>
    public abstract class NativeMethodAccessor
    {
        /// <summary>
        /// Returns the backend function bound to the delegate type T.
        /// </summary>
        public abstract T Load<T>() where T : class;

        /// <summary>
        /// Makes the accessor ready for use once its functions are bound.
        /// </summary>
        public abstract void Initialize();
    }
}
