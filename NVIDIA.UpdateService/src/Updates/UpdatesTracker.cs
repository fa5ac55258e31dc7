/*
 * Reads the list of available updates from the native backend on a worker thread, optionally after
 * asking the update checker to refresh it first. The refresh path awaits the checker and then the
 * read, sharing one cancellation source. Each read loads the backend function, logs a non-OK
 * return code and reports success to an optional progress callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Updates
{
    public class UpdatesTracker : IUpdatesTracker
    {
        /// <summary>
        /// Retrieve type for logging purpose.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly NativeMethodAccessor _methods;

        private readonly IUpdatesChecker _updatesChecker;

        public UpdatesTracker(NativeMethodAccessor methods, IUpdatesChecker checker)
        {
            // Both dependencies are mandatory; null for either throws ArgumentNullException.
            if (methods == null)
            {
                throw new ArgumentNullException();
            }

            if (checker == null)
            {
                throw new ArgumentNullException();
            }

            _methods = methods;
            _updatesChecker = checker;
        }

        /// <summary>
        /// The progress callback goes only to the checker; the read that follows is given none.
        /// </summary>
        public async Task<IList<object>> GetRefreshedUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null)
        {
            await _updatesChecker.CheckUpdatesAsync(cts, progress);
            return await GetCurrentUpdatesAsync(cts);
        }

        /// <summary>
        /// Completes with the updates the backend reports, each a string; empty when it cannot
        /// list them.
        /// </summary>
        public Task<IList<object>> GetCurrentUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null)
        {
            // The token only cancels the task if cancellation comes before it starts; a backend
            // call already running is not interrupted.
            var token = cts == null ? CancellationToken.None : cts.Token;
            return Task.Run<IList<object>>(
                () =>
                    {
                        var apiAsFunction = _methods.Load<NativeMethodSignature.GetAvailableUpdates>();
                        IntPtr updates;
                        var ret = apiAsFunction(out updates);
                        if (ret != ReturnCode.RETURN_CODE_OK)
                        {
                            Logger.WarnFormat("Failed to read available updates, {0}", ret);
                            // Zeroing the pointer on failure means ReadLines is given a zero
                            // pointer rather than whatever the failed call wrote.
                            updates = IntPtr.Zero;
                        }

                        if (progress != null)
                        {
                            progress.Report(ret == ReturnCode.RETURN_CODE_OK);
                        }

                        // Cast only retypes the strings to object so the list fits the IList of
                        // object result.
                        return NativeMethodSignature.ReadLines(updates).Cast<object>().ToList();
                    },
                token);
        }
    }
}
