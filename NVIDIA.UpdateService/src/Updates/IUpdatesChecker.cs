using System;
using System.Threading.Tasks;
using System.Threading;

namespace NVIDIA.UpdateService.Updates
{
	/// <summary>
	/// The contract that defines what a class can do when it incorporates the IUpdatesChecker.
	/// </summary>
	/// <remarks>
	/// Any class that implements this interface has the ability to
	/// download final packages from the NVIDIA laptop service
	/// </remarks>
	public interface IUpdatesChecker
	{
		/// <summary>
		/// Scans the multimedia applications installed and checks for application updates (called in the service at launch)
		/// </summary>
		/// <param name="progress">The passed delegate that can be invoked to ascertain whether or not the Scan Applications function has finished.  An OPS Update Check should not be attempted until this completes.</param>
		/// <returns>Completed Task</returns>
		Task ScanApplicationWithCheckUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null);

		/// <summary>
		/// Checks for Updates to install on the system (called from UI on demand)
		/// </summary>
		/// <param name="progress">Optional parameter.  Determines whether or not a check updates call should wait for the download to complete.  On-Demand queries should always pass in a valid instance.</param>
		/// <returns>Task representing the operation</returns>
		Task CheckUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null);
	}
}
