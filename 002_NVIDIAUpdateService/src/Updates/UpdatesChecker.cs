using System;
using System.Threading;
using System.Threading.Tasks;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Updates
{
    public class UpdatesChecker : IUpdatesChecker
    {
        private readonly NativeMethodSignature.CheckUpdatesNow _checkUpdates;

        private Task _scanningTask;

        private Task _updatesCheckTask;

        public Task ScanApplicationWithCheckUpdatesAsync(CancellationTokenSource cts = null,
                                                         IProgress<bool> progress = null)
        {
            // A TaskCompletionSource task is never in the Running state, so this check never
            // reuses the existing task.
            if ((_scanningTask != null) && (_scanningTask.Status == TaskStatus.Running))
            {
                return _scanningTask;
            }

            // The completion source is never completed here, so the returned task stays pending.
            var tcs = new TaskCompletionSource<bool>();
            _scanningTask = tcs.Task;
            return _scanningTask;
        }

        public Task CheckUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null)
        {
            // A scan in progress takes precedence and its task is returned instead of starting an
            // update check.
            if ((_scanningTask != null) && (_scanningTask.Status == TaskStatus.Running))
            {
                // Scanning is running
                return _scanningTask;
            }
            if ((_updatesCheckTask != null) && (_updatesCheckTask.Status == TaskStatus.Running))
            {
                // CheckUpdates is running
                return _updatesCheckTask;
            }

            var tcs = new TaskCompletionSource<bool>();
            _updatesCheckTask = tcs.Task;
            return _updatesCheckTask;
        }

        public UpdatesChecker(NativeMethodAccessor methods)
        {
            if (methods == null)
            {
                // The accessor is required because the update-check native function is bound once
                // at construction.
                throw new ArgumentNullException();
            }

            _checkUpdates = methods.Load<NativeMethodSignature.CheckUpdatesNow>();
        }
    }
}
