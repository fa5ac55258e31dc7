/*
 * Runs the backend's application scan, scanned-application listing and per-application VOPS
 * manifest lookup as tasks, so callers don't block. Each call loads its native function from the
 * shared accessor when it runs. LocateVopsManifest combines the two private helpers: it polls the
 * status helper about once a second until the status leaves NotReady or cancellation is requested,
 * then asks the path helper for a folder and appends the manifest file name. Backend failures are
 * logged and become false, an empty list or an empty string rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Ops
{
    public class OpsManager : IOpsManager
    {
        /// <summary>
        /// Retrieve type for logging purpose.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Joined onto the folder the backend reports to form the full manifest path.
        /// </summary>
        private static readonly string VisualOpsManifestFileName = @"manifest.xml";

        private readonly NativeMethodAccessor _nativeMethod;

        /// <summary>
        /// The accessor is only stored here; each operation loads its function from it when the
        /// operation runs.
        /// </summary>
        public OpsManager(NativeMethodAccessor method)
        {
            _nativeMethod = method;
        }

        public Task ScanApplications(IProgress<bool> completedProgress = null)
        {
            // A failing return code still completes the task normally, so callers learn the
            // outcome only through the progress sink. An exception from loading or calling the
            // function faults the task and skips the report.
            return Task.Factory.StartNew(
                () =>
                    {
                        var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.VOPS_ScanApplications>();
                        var ret = apiAsFunction();
                        if (ret != ReturnCode.RETURN_CODE_OK)
                        {
                            Logger.WarnFormat("Failed to scan applications, {0}", ret);
                        }

                        if (completedProgress != null)
                        {
                            completedProgress.Report(ret == ReturnCode.RETURN_CODE_OK);
                        }
                    });
        }

        /// <summary>
        /// Completes with the application identifiers of the last scan, as an IList of strings;
        /// empty when the backend cannot list them.
        /// </summary>
        public Task<object> GetScannedApplicationList()
        {
            return Task.Factory.StartNew<object>(
                () =>
                    {
                        var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.VOPS_GetScannedApplicationList>();
                        IntPtr list;
                        var ret = apiAsFunction(out list);
                        if (ret != ReturnCode.RETURN_CODE_OK)
                        {
                            Logger.WarnFormat("Failed to read scanned application list, {0}", ret);
                            // A new empty list on failure, so this path never yields null.
                            return new List<string>();
                        }

                        return NativeMethodSignature.ReadLines(list);
                    });
        }

        public Task<string> LocateVopsManifest(string applicationIdentifier, CancellationToken cts)
        {
            var tcs = new TaskCompletionSource<string>();
            Task loader = Task.Factory.StartNew(
                () =>
                    {
                        // Nothing signals this event, so WaitOne(1000) acts as a one-second pause
                        // between polls; the using declaration disposes it when the lambda ends.
                        using var delay = new AutoResetEvent(false);
                        var status = GetVisualOpsStatus(applicationIdentifier);
                        // The loop tests the status read before the previous pause, so a change to
                        // Ready is noticed up to about a second late.
                        while (!cts.IsCancellationRequested && (status == VopsStatus.NotReady))
                        {
                            status = GetVisualOpsStatus(applicationIdentifier);
                            delay.WaitOne(1000);
                        }

                        string path = string.Empty;
                        if (status == VopsStatus.Ready)
                        {
                            var opsPath = GetVisualOpsPath(applicationIdentifier);
                            // For example, a reported folder C:\apps\x gives
                            // C:\apps\x\manifest.xml, while an empty folder gives an empty path
                            // rather than just the file name.
                            path = opsPath.Length == 0 ? string.Empty : Path.Combine(opsPath, VisualOpsManifestFileName);
                        }

                        // Cancellation, also before the call, only stops the polling: any status
                        // other than Ready, or a Ready one without a folder, completes the task with
                        // an empty string rather than cancelling it.
                        tcs.SetResult(path);
                    });
            // A backend call that throws fails the returned task instead of leaving it pending.
            loader.ContinueWith(t => tcs.SetException(t.Exception.InnerExceptions), TaskContinuationOptions.OnlyOnFaulted);

            // Callers get the completion source's task, which the loader finishes with the path or
            // with the loader's exceptions.
            return tcs.Task;
        }

        private VopsStatus GetVisualOpsStatus(string applicationIdentifier)
        {
            var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.VOPS_GetStatus>();
            var status = VopsStatus.NotReady;
            // A failing return code is only logged; the status from the call is returned anyway,
            // and the caller keeps polling only while it reads NotReady.
            var ret = apiAsFunction(applicationIdentifier, out status);
            if (ret != ReturnCode.RETURN_CODE_OK)
            {
                Logger.WarnFormat("Failed to read visual ops status, {0}", ret);
            }
            return status;
        }

        private string GetVisualOpsPath(string applicationIdentifier)
        {
            var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.VOPS_GetPath>();
            IntPtr path = IntPtr.Zero;
            var ret = apiAsFunction(applicationIdentifier, out path);
            // Either a failing code or a null pointer gives an empty string, which
            // LocateVopsManifest turns into an empty manifest path.
            if ((ret != ReturnCode.RETURN_CODE_OK) || (path == IntPtr.Zero))
            {
                Logger.WarnFormat("Failed to get visual ops manifest path, {0}", ret);
                return string.Empty;
            }

            // Reads native memory as a null-terminated UTF-16 string.
            return Marshal.PtrToStringUni(path);
        }
    }
}
