/*
 * Checks OpsManager, UpdatesChecker, UpdatesTracker and TargetedContent over the backend folder.
 * The backend reads applications.tsv, whose lines hold an application name, a state number and a
 * folder. It also reads updates.tsv, with one update per line, and appends sent analytics to
 * analytics.log. Tests rewrite these files while calls are in progress to show when the code waits
 * on the backend.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using NVIDIA.UpdateService.Analytics;
using NVIDIA.UpdateService.Backend;
using NVIDIA.UpdateService.Ops;
using NVIDIA.UpdateService.Updates;
using Xunit;

namespace Parts.Tests.UpdateService
{
    [Collection("Backend")]
    public class ServiceTests
    {
        private readonly BackendFolder _backend = new BackendFolder();

        [Fact]
        public async Task ManifestIsLocatedOnceTheApplicationIsReady()
        {
            _backend.Write("applications.tsv", "game\t1\t/apps/game");
            var ops = new OpsManager(_backend.Load());

            var locate = ops.LocateVopsManifest("game", CancellationToken.None);
            // State 1 keeps the lookup waiting: after 300 ms it is still running, and it finishes
            // once the file shows state 2.
            await Task.Delay(300);
            Assert.False(locate.IsCompleted);
            _backend.Write("applications.tsv", "game\t2\t/apps/game");

            // The manifest path is manifest.xml inside the application's folder; an unknown
            // application gives an empty string.
            Assert.Equal(Path.Combine("/apps/game", "manifest.xml"), await locate);
            Assert.Equal(string.Empty, await ops.LocateVopsManifest("other", CancellationToken.None));
        }

        [Fact]
        public async Task LocatingEndsEmptyWhenCancelled()
        {
            _backend.Write("applications.tsv", "game\t1\t/apps/game");
            using (var cts = new CancellationTokenSource())
            {
                var ops = new OpsManager(_backend.Load());
                var locate = ops.LocateVopsManifest("game", cts.Token);
                // The application never reaches state 2, so only the cancellation ends the lookup,
                // with an empty string and no exception.
                cts.CancelAfter(200);

                Assert.Equal(string.Empty, await locate);

                // A token that is already cancelled also ends the lookup empty, within the
                // three-second bound.
                var alreadyCancelled = ops.LocateVopsManifest("game", cts.Token);
                Assert.Same(alreadyCancelled, await Task.WhenAny(alreadyCancelled, Task.Delay(3000)));
                Assert.Equal(string.Empty, await alreadyCancelled);
            }
        }

        [Fact]
        public async Task LocatingFailsWhenTheBackendCallThrows()
        {
            // A NativeMethod built directly rather than by ServiceLoader.Load makes the backend
            // call throw, and the task faults with that exception instead of waiting on.
            var locate = new OpsManager(new NativeMethod()).LocateVopsManifest("game", CancellationToken.None);

            Assert.Same(locate, await Task.WhenAny(locate, Task.Delay(3000)));
            await Assert.ThrowsAsync<EntryPointNotFoundException>(() => locate);
        }

        [Fact]
        public async Task ScannedApplicationsAreListed()
        {
            _backend.Write("applications.tsv", "game1\t2\t/apps/game1", "game2\t0\t");
            var ops = new OpsManager(_backend.Load());
            var progress = new ProgressRecorder();

            // Nothing is listed until a scan. The scan reports true once and then lists both
            // applications, game2 included despite state 0 and no folder.
            Assert.Empty((IList<string>)await ops.GetScannedApplicationList());
            await ops.ScanApplications(progress);

            Assert.Equal(new[] { true }, progress.Reports);
            Assert.Equal(new[] { "game1", "game2" }, (IList<string>)await ops.GetScannedApplicationList());
        }

        [Fact]
        public async Task ChecksCompleteWithTheBackendsAnswerAndReportProgress()
        {
            var methods = _backend.Load();
            var checker = new UpdatesChecker(methods);
            var progress = new ProgressRecorder();
            _backend.Write("applications.tsv", "game1\t2\t/apps/game1");
            _backend.Write("updates.tsv", "Driver 2");

            // A plain check answers true when updates.tsv has a line, and it does not scan
            // applications.
            Assert.True(await (Task<bool>)checker.CheckUpdatesAsync(null, progress));
            Assert.Empty((IList<string>)await new OpsManager(methods).GetScannedApplicationList());

            _backend.Write("updates.tsv");
            // The scanning variant fills the application list; an empty updates.tsv answers false
            // but still reports true progress.
            Assert.False(await (Task<bool>)checker.ScanApplicationWithCheckUpdatesAsync(null, progress));
            Assert.Equal(new[] { "game1" }, (IList<string>)await new OpsManager(methods).GetScannedApplicationList());

            _backend.Delete("updates.tsv");
            // A missing file answers false and is the only case that reports false progress.
            Assert.False(await (Task<bool>)checker.CheckUpdatesAsync(null, progress));
            Assert.Equal(new[] { true, true, false }, progress.Reports);

            using (var cancelled = new CancellationTokenSource())
            {
                cancelled.Cancel();
                // An already cancelled source makes the check throw OperationCanceledException or
                // a subtype.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => checker.CheckUpdatesAsync(cancelled));
            }
        }

        [Fact]
        public async Task RefreshedUpdatesFollowACheckWhileCurrentOnesAreListedOnly()
        {
            var methods = _backend.Load();
            var tracker = new UpdatesTracker(methods, new UpdatesChecker(methods));
            var progress = new ProgressRecorder();
            _backend.Write("updates.tsv", "Driver 2", "Profile 1");

            // The current list is empty until a check has run; GetRefreshedUpdatesAsync runs one,
            // reports progress, and returns the backend's lines.
            Assert.Empty(await tracker.GetCurrentUpdatesAsync());
            Assert.Equal(new object[] { "Driver 2", "Profile 1" }, await tracker.GetRefreshedUpdatesAsync(null, progress));
            Assert.Equal(new[] { true }, progress.Reports);

            _backend.Write("updates.tsv", "Driver 3");
            // The current list stays as the last check left it, even though updates.tsv now says
            // otherwise.
            Assert.Equal(new object[] { "Driver 2", "Profile 1" }, await tracker.GetCurrentUpdatesAsync());
        }

        [Fact]
        public void CollectedAnalyticsAreSentPerContentTypeThenStartAfresh()
        {
            var analytics = new TargetedContent(_backend.Load());
            analytics.CollectElementClick(ContentType.ClaimCode);
            analytics.CollectElementClick(ContentType.ClaimCode);
            analytics.CollectElementClick(ContentType.OpenRewardsPage, "read-more");
            analytics.CollectInitiatedInstallation("http://driver", true);
            analytics.CollectSuccessfulInstallation("http://driver");
            analytics.CollectCancelledDriverInstallation("http://driver");
            analytics.CollectElementsPresentationInformation(ContentType.RewardsDataGrid, 5);
            analytics.CollectElementsPresentationInformation(ContentType.RewardsDataGrid, 7, "http://rewards");

            // The second send adds no lines, so the first send cleared the collected data.
            analytics.SendCollectedInformation();
            analytics.SendCollectedInformation();

            // Clicks of one content type and label are counted into one line, so two ClaimCode
            // clicks give count 2 with an empty label. Both RewardsDataGrid presentation reports
            // merge into one line, where 12 is 5 plus 7, and the second report's address does not
            // appear.
            Assert.Equal(
                new[]
                {
                    "click\t76\t2\t", "click\t72\t1\tread-more", "click\t5\t1\thttp://driver", "click\t2\t1\thttp://driver",
                    "click\t6\t1\thttp://driver", "presentation\t71\t12\t2"
                },
                _backend.Read("analytics.log"));
        }
    }
}
