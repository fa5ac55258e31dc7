using System;
using System.Threading.Tasks;
using System.Threading;

namespace NVIDIA.UpdateService.Ops
{
	/// <summary>
	/// The OpsManager exposes methods for OPS installation and ensures that the VOPS engine has a chance to gather information
	/// prior to any queries.  The OpsManager queues up requests (OPS Application Scans, OPS Application Location Queries, and
	/// Application OPS Manifest Queries) and ensures that all Scans perform first and once.  Scans are not performed on a regular
	/// basis; they may be triggered at startup, if the user selects an application for installation in the UI, or after certain
	/// events are reported.
	/// </summary>
	public interface IOpsManager
	{
		/// <summary>
		/// Specifies that the VOPS engine should scan the multimedia applications installed on the system, and parse any located OPS manifests.
		/// The OPS Manager sets the Scan Applications flag.
		/// </summary>
		Task ScanApplications(IProgress<bool> completedProgress = null);

		/// <summary>
		/// Forces the VOPS engine to perform a scan of scanned application list for OPS Updates, if any
		/// </summary>
		Task<object> GetScannedApplicationList();

		/// <summary>
		/// Triggers an asynchronous operation that locates the OPS XML Manifest for a named application, parses it, and stores any value.
		/// This operation sets the Query flag to true.
		/// </summary>
		/// <param name="applicationIdentifier">Name of the application to locate.</param>
		Task<string> LocateVopsManifest(string applicationIdentifier, CancellationToken cts);
	}
}
