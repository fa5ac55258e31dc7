using System;
using System.Collections.Generic;
using System.Linq;

namespace NVIDIA.UpdateService.Backend
{
    /// <summary>
    /// The backend library's functions, bound by <see cref="ServiceLoader.LoadAssembly"/> under the
    /// names of their signature delegates.
    /// </summary>
    public sealed class NativeMethod : NativeMethodAccessor
    {
        private readonly IDictionary<string, Delegate> _methods = new Dictionary<string, Delegate>();

        public void Set(string name, Delegate method)
        {
            _methods[name] = method;
        }

        public override T Load<T>()
        {
            Delegate method;
            if (!_methods.TryGetValue(typeof(T).Name, out method))
            {
                throw new EntryPointNotFoundException(string.Format("Function [{0}] is not bound", typeof(T).Name));
            }

            return (T)(object)method;
        }

        /// <summary>
        /// Fails with a <see cref="TypeLoadException"/> when a known signature was left unbound.
        /// </summary>
        public override void Initialize()
        {
            var missing = NativeMethodSignature.SignatureCollection.Select(x => x.Name).Where(x => !_methods.ContainsKey(x)).ToList();
            if (missing.Any())
            {
                throw new TypeLoadException("Backend functions are not bound: " + string.Join(", ", missing));
            }
        }
    }
}
