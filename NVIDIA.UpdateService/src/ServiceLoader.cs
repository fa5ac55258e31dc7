/*
 * Finds the native backend library, loads it and binds every function signature the program knows
 * to a delegate, handing back an accessor that holds them. Load looks first in a fixed folder
 * under Program Files, then for the bare file name relative to the current directory. It
 * initializes the accessor it built and returns true, or returns false with a NullNativeMethod
 * when neither file exists. LoadAssembly works in order: ValidateAssembly checks the path and
 * loads the library, then LoadFunctionPointer resolves each export by name. Any failure while
 * loading or initializing is logged as fatal and rethrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using log4net;
using Kernel32 = NVIDIA.Win32.Kernel32;

namespace NVIDIA.UpdateService
{
    public static class ServiceLoader
    {
        /// <summary>
        /// Retrieve type for logging purpose.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The static constructor runs after the field initializers, so AssemblyFullPath combines
        /// the folder with the AssemblyFileName set above.
        /// </summary>
        internal static class AssemblyLocation
        {
            public static string AssemblyFileName = @"NvBackendAPI32.dll";
            public static string AssemblyPath = string.Empty;
            public static string AssemblyFullPath = string.Empty;

            static AssemblyLocation()
            {
                // SpecialFolder.ProgramFiles follows the process bitness: a 32-bit process on
                // 64-bit Windows gets the 32-bit Program Files folder.
                AssemblyPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"NVIDIA Corporation\Update Core");
                AssemblyFullPath = Path.Combine(AssemblyPath, AssemblyFileName);
            }
        }
        
        public static bool Load(out Backend.NativeMethodAccessor nativeMethod)
        {
            try
            {
                if (File.Exists(AssemblyLocation.AssemblyFullPath))
                {
                    nativeMethod = LoadAssembly(AssemblyLocation.AssemblyFullPath);
                    nativeMethod.Initialize();
                    return true;
                }
                else if (File.Exists(AssemblyLocation.AssemblyFileName))
                {
                    // Loaded by the full path of the file found, not by the loader's search order.
                    nativeMethod = LoadAssembly(Path.GetFullPath(AssemblyLocation.AssemblyFileName));
                    nativeMethod.Initialize();
                    return true;
                }
                else
                {
                    // Reached only when neither location holds the file; control then falls
                    // through to the false return below.
                    Logger.WarnFormat("Failed to lookup native assembly by looking path {0}", AssemblyLocation.AssemblyFullPath);
                }
            }
            catch (TypeLoadException ex)
            {
                Logger.FatalFormat("Failed to initialize backend api, {0}", ex.Message);
                // Both handlers rethrow, so the false return is reached only when no file was
                // found, never on a load or initialization failure.
                throw;
            }
            catch (Exception ex)
            {
                Logger.FatalFormat("Failed to initialize backend service, {0}", ex.Message);
                throw;
            }

            // The out parameter must be assigned on every path that returns; callers get a
            // NullNativeMethod rather than null.
            nativeMethod = new Backend.NullNativeMethod();
            return false;
        }

        /// <summary>
        /// Load backend service
        /// </summary>
        /// <param name="nativeAssembly">path to native dll</param>
        /// <returns>Backend service object</returns>
        public static Backend.NativeMethodAccessor LoadAssembly(string nativeAssembly)
        {
            // check and load
            var assemblyHandle = ValidateAssembly(nativeAssembly);

            // bind every known signature
            var nativeMethodContainer = new Backend.NativeMethod();
            // Each delegate type is bound by its type name, and a single missing export throws and
            // aborts the whole load, so the accessor is returned only with every signature bound.
            foreach (var functionVariable in Backend.NativeMethodSignature.SignatureCollection)
            {
                var signatureName = functionVariable.Name;
                var functionPointerDelegate = LoadFunctionPointer(assemblyHandle, functionVariable);

                // create entry
                nativeMethodContainer.Set(signatureName, functionPointerDelegate);
            }

            return nativeMethodContainer;
        }

        private static Delegate LoadFunctionPointer(IntPtr handle, Type signatureType,
                                                           string signatureName = null)
        {
            // An explicit name would override the type name, but LoadAssembly never passes one, so
            // each export must match its delegate type's name exactly.
            var signature = signatureName ?? signatureType.Name;

            var pfn = Kernel32.NativeMethods.GetProcAddress(handle, signature);
            if (pfn != IntPtr.Zero)
            {
                // Marshal.GetDelegateForFunctionPointer requires signatureType to be a delegate
                // type and throws otherwise.
                var returnValue = Marshal.GetDelegateForFunctionPointer(pfn, signatureType);
                if (returnValue != null)
                {
                    return returnValue;
                }
            }

            // Reached when the export is missing or no delegate was made; the message names the
            // export that was looked up.
            throw new EntryPointNotFoundException(
                string.Format("Entrypoint of function [{0}] could not be found", signature));
        }

        private static IntPtr ValidateAssembly(string nativeAssembly)
        {
            // Whitespace-only paths are rejected too, with an ArgumentNullException.
            if (String.IsNullOrWhiteSpace(nativeAssembly))
            {
                throw new ArgumentNullException("nativeAssembly", "Assembly path should not be empty");
            }

            if (!File.Exists(nativeAssembly))
            {
                throw new FileNotFoundException("Assembly cannot be found", nativeAssembly);
            }

            // LoadLibrary returns a zero handle when the file exists but cannot be loaded into
            // this process.
            var nativeApiHandler = Kernel32.NativeMethods.LoadLibrary(nativeAssembly);
            if (nativeApiHandler.Equals(IntPtr.Zero))
            {
                throw new FileLoadException("Failed to load assembly", nativeAssembly);
            }

            return nativeApiHandler;
        }

    }
}
