using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace NVIDIA.UpdateService.Updates
{
	/// <summary>
	/// UpdatesTracker keeps an updated list of NVIDIA Driver updates and provides an interface to the list.
	/// </summary>
	/// <remarks>
	/// Any class that would like to enumerate the list of available updates for the computer 
	/// should implemented this interface.
	/// </remarks>
	public interface IUpdatesTracker
	{
		/// <summary>
		/// Returns the enumerable list of updates available for the NVIDIA drivers. 
		/// The current method of enumeration involves a check for OPS Updates after the base automatic updates were checked.
		/// </summary>
		/// <returns>List of updates that can be applied to the user's computer</returns>
		Task<IList<object>> GetRefreshedUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null);
		/// <summary>
		/// Returns the current update list without first refreshing it, unlike
		/// GetRefreshedUpdatesAsync; both accept optional cancellation and progress.
		/// </summary>
		Task<IList<object>> GetCurrentUpdatesAsync(CancellationTokenSource cts = null, IProgress<bool> progress = null);
	}
}
