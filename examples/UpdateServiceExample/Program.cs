/*
 * Exercises the update service library end to end against one backend. ServiceLoader fills the
 * method table that every later helper shares, and hardware attributes, OPS manifest paths, an
 * update check and an analytics click each go through it in turn. When no backend is loaded, the
 * program exits with code 1 before any of this runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NVIDIA.UpdateService;
using NVIDIA.UpdateService.Analytics;
using NVIDIA.UpdateService.Hardware;
using NVIDIA.UpdateService.Ops;
using NVIDIA.UpdateService.Updates;

namespace UpdateServiceExample
{
    /// <summary>
    /// The library caller's part: loads the backend from the current folder, shows the hardware it
    /// reports, locates the OPS manifest of each application id given, checks for updates, lists
    /// them and sends one analytics click.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The command-line arguments are taken as the application ids whose manifests are looked
        /// up.
        /// </summary>
        private static async Task<int> Main(string[] applicationIds)
        {
            if (!ServiceLoader.Load(out var methods))
            {
                Console.WriteLine("No backend library found (NvBackendAPI32.dll in the current folder)");
                return 1;
            }

            var hardware = new HardwarePropertyReader(methods);
            Console.WriteLine("system DriverVersion: {0}", hardware.ReadHardwareAttribute("DriverVersion"));
            Console.WriteLine("system OsName: {0}", hardware.ReadHardwareAttribute("OsName"));
            Console.WriteLine("gpu count: {0}", hardware.GpuCount);
            // With no GPU reported, the primary GPU attributes and the signed id are skipped.
            if (hardware.GpuCount > 0)
            {
                foreach (var attribute in new[] { "Name", "DeviceId", "GpuId" })
                {
                    Console.WriteLine("primary gpu {0}: {1}", attribute, hardware.ReadPrimaryGpuAttribute(attribute));
                }

                // The payload uses sign mode 1 with literal key, nonce and client version values,
                // plus the driver version read again from the system attributes.
                Console.WriteLine("signed gpu id: {0}", hardware.GetSignedGpuId(new SigningPayload(1, "public-key", "nonce", "1.0", hardware.ReadHardwareAttribute("DriverVersion"))));
            }

            var opsManager = new OpsManager(methods);
            foreach (var applicationId in applicationIds)
            {
                // Each lookup gets its own 10-second token, disposed once its await ends.
                using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                {
                    Console.WriteLine("manifest of {0}: '{1}'", applicationId, await opsManager.LocateVopsManifest(applicationId, timeout.Token));
                }
            }

            var tracker = new UpdatesTracker(methods, new UpdatesChecker(methods));
            // The progress object prints the check's outcome before the update list is printed.
            var updates = await tracker.GetRefreshedUpdatesAsync(null, new ConsoleProgress());
            Console.WriteLine("updates available: {0}", updates.Count);
            foreach (var update in updates)
            {
                Console.WriteLine("  {0}", update);
            }

            // Clicks are only collected until SendCollectedInformation hands them to the backend.
            var analytics = new TargetedContent(methods);
            analytics.CollectElementClick(ContentType.DriversTab, "example");
            analytics.SendCollectedInformation();
            Console.WriteLine("sent one analytics click");
            return 0;
        }

        /// <summary>
        /// Implements the library's own IProgress of bool, not the one from System.
        /// </summary>
        private sealed class ConsoleProgress : NVIDIA.UpdateService.IProgress<bool>
        {
            public void Report(bool value)
            {
                Console.WriteLine("update check finished, succeeded: {0}", value);
            }
        }
    }
}
