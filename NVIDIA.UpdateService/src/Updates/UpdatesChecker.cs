/*
 * Runs the backend's update check, with its scan flag set or cleared, as a task that reports
 * success to an optional progress sink. The constructor loads the backend function once, and both
 * public methods go through RunCheck. The two task fields merge overlapping calls. While a scan
 * runs, both methods hand back that scan's task. While a plain check runs, another check gets the
 * running task instead of a new backend call.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Updates
{
    public class UpdatesChecker : IUpdatesChecker
    {
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loaded once in the constructor and reused by every check.
        /// </summary>
        private readonly NativeMethodSignature.CheckUpdatesNow _checkUpdates;

        /// <summary>
        /// Replaced by a new task only once the previous one has completed.
        /// </summary>
        private Task _scanningTask;

        private Task _updatesCheckTask;

        public Task ScanApplicationWithCheckUpdatesAsync(CancellationTokenSource cts = null,
                                                         IProgress<bool> progress = null)
        {
            // A scan still under way is returned instead of starting another.
            if ((_scanningTask != null) && !_scanningTask.IsCompleted)
            {
                return _scanningTask;
            }

            _scanningTask = RunCheck(true, cts, progress);
            return _scanningTask;
        }

        public Task CheckUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null)
        {
            if ((_scanningTask != null) && !_scanningTask.IsCompleted)
            {
                // Scanning is running
                return _scanningTask;
            }
            // Scans never test this field, so a scan can start while a plain check is still
            // running.
            if ((_updatesCheckTask != null) && !_updatesCheckTask.IsCompleted)
            {
                // CheckUpdates is running
                return _updatesCheckTask;
            }

            _updatesCheckTask = RunCheck(false, cts, progress);
            return _updatesCheckTask;
        }

        /// <summary>
        /// Runs the backend's check; the task completes with whether updates are available (false
        /// when the check failed), after reporting to the progress sink whether the check succeeded.
        /// A cancelled source cancels the task.
        /// </summary>
        private Task<bool> RunCheck(bool scanApplications, CancellationTokenSource cts, IProgress<bool> progress)
        {
            // Without a source, the check cannot be cancelled.
            var token = cts == null ? CancellationToken.None : cts.Token;
            // Passing the token also means a source cancelled before the task starts leaves it
            // cancelled without calling the backend.
            return Task.Run(
                () =>
                    {
                        token.ThrowIfCancellationRequested();
                        DaemonStatus status;
                        var ret = _checkUpdates(scanApplications, out status);
                        // The backend call itself is not interrupted. Cancellation during it
                        // discards the result and skips the progress report, and the task ends
                        // cancelled.
                        token.ThrowIfCancellationRequested();
                        if (ret != ReturnCode.RETURN_CODE_OK)
                        {
                            Logger.WarnFormat("Failed to check updates, {0}", ret);
                        }

                        if (progress != null)
                        {
                            progress.Report(ret == ReturnCode.RETURN_CODE_OK);
                        }

                        // For example, an OK return with STATUS_UPDATE_AVAILABLE gives true, while
                        // an OK return with any other status, or a failing return, gives false.
                        return (ret == ReturnCode.RETURN_CODE_OK) && (status == DaemonStatus.STATUS_UPDATE_AVAILABLE);
                    },
                token);
        }

        public UpdatesChecker(NativeMethodAccessor methods)
        {
            if (methods == null)
            {
                // Thrown without a parameter name.
                throw new ArgumentNullException();
            }

            _checkUpdates = methods.Load<NativeMethodSignature.CheckUpdatesNow>();
        }
    }
}
