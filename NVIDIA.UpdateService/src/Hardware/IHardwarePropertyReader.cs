using System;
using System.Linq;
using NVIDIA.UpdateService.Backend;
using log4net;

namespace NVIDIA.UpdateService.Hardware
{
	/// <summary>
	/// Wrapper of the raw queries (AnAPIWrapper) over the service SDK.  This class is meant to provide a managed, multithreaded interface over the 
	/// service API.  It is also the source of truth for data reported by the service SDK.  
	/// </summary>
	public interface IHardwarePropertyReader
	{
		/// <summary>
		/// Returns the specific hw attribute for a given key
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		string ReadHardwareAttribute(string attribute);

		/// <summary>
		/// # GPU's installed
		/// </summary>
		int GpuCount { get; }

		/// <summary>
		/// Returns a specific attribute by Index and key from the REGISTRY.
		/// default GPU = 1
		/// </summary>
		/// <param name="gpuIdx"></param>
		/// <param name="attribute"></param>
		/// <returns></returns>
		string ReadGpuAttribute(int gpuIdx, string attribute);

		/// <summary>
		/// Returns a specific attribute by key for the PRIMARY GPU (ie GPU 1)
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		string ReadPrimaryGpuAttribute(string attribute);

		/// <summary>
		/// Forces a refresh of the cached properties.
		/// </summary>
		void RefreshCachedProperties();

		/// <summary>
		/// Returns the primary GPU's id signed by the backend for the given payload, or an empty
		/// string when the backend cannot sign it.
		/// </summary>
		string GetSignedGpuId(SigningPayload payload);

		/// <summary>
		/// Requests that any listeners initialize themselves using properties recently
		/// gathered from the hardware reader.
		/// </summary>
		event EventHandler PropertyRefreshed;
	}
}
