using System;
using System.Collections.Generic;
using NVIDIA.UpdateService.Hardware;

namespace NVIDIA.UpdateService.Configuration
{
	/// <summary>
	/// Exposes various details of the system configuration.  Automatically refreshes data in certain situations.
	/// </summary>
	public interface IHardwareConfiguration
	{
		/// <summary>
		/// The operating system name the the installed NVIDIA driver package's metadata indicates it was reviewed for
		/// </summary>
		string OsName { get; }

		/// <summary>
		/// The operating system version the the installed NVIDIA driver package's metadata indicates it was reviewed for
		/// </summary>
		string OsVersion { get; set; }

		/// <summary>
		/// The operating system architecture (32 or 64 bit) of the current process
		/// </summary>
		string ProcessArchitecture { get; }

		/// <summary>
		/// The current system BIOS version
		/// </summary>
		string BiosVersion { get; }

		/// <summary>
		/// The name reported for the current CPU
		/// </summary>
		string CpuName { get; }

		/// <summary>
		/// The total amount of memory on the OS
		/// </summary>
		long TotalSystemMemory { get; }

		/// <summary>
		/// The amount of memory on the OS currently available for use
		/// </summary>
		long AvailableSystemMemory { get; }

		/// <summary>
		/// Retrieves the system's OS language setting
		/// </summary>
		string Language { get; set; }

		/// <summary>
		/// Whether or not the current OS is 64-bit
		/// </summary>
		bool Is64BitOs { get; set; }

		/// <summary>
		/// The name of the installed OS
		/// </summary>
		string SystemName { get; }

		/// <summary>
		/// Where or not optimus is installed
		/// </summary>
		bool IsOptimus { get; set; }

		/// <summary>
		/// Whether or not the current system is a laptop
		/// </summary>
		bool IsLaptopSystem { get; set; }

		/// <summary>
		/// Whether or not the current primary GPU is a laptop GPU.
		/// </summary>
		bool IsLaptopGpuInstalled { get; set; }

		/// <summary>
		/// The vendor name of the current primary GPU if it is a Quadro
		/// </summary>
		string VendorName { get; }

		/// <summary>
		/// Whether the installed primary GPU is a Quadro GPU
		/// </summary>
		bool IsPrimaryDeviceQuadro { get; set; }

		/// <summary>
		/// The device id of the current primary GPU
		/// </summary>
		string PrimaryDeviceId { get; set; }

		/// <summary>
		/// The product name of the current primary GPU
		/// </summary>
		string PrimaryGpuProductName { get; }

		/// <summary>
		/// The product names of all installed GPUs
		/// </summary>
		IEnumerable<string> GpuProductNames { get; set; }

		/// <summary>
		/// The vendor id of the current primary GPU
		/// </summary>
		string VendorId { get; set; }

		/// <summary>
		/// The sub vendor id of the current primary GPU
		/// </summary>
		string SubVendorId { get; set; }

		/// <summary>
		/// The sub system id of the current primary GPU
		/// </summary>
		string SubSystemId { get; set; }

		/// <summary>
		/// The active display resolution of the current primary GPU
		/// </summary>
		Tuple<int, int> PrimaryDisplayResolution { get; }

		/// <summary>
		/// The active display refresh rate of the current primary GPU
		/// </summary>
		string PrimaryDisplayRefreshRate { get; }

		/// <summary>
		/// Indicates whether or not SLI is supported on this system
		/// </summary>
		bool IsSliSupported { get; set; }

		/// <summary>
		/// Get and Set the total number of DISPLAYS ACTIVE in the system and active in a topology, includes SLI
		/// </summary>
		int ActiveTopologyGpuCount { get; set; }

		/// <summary>
		/// Gets the Product ID's of the GPU(s) in the system
		/// </summary>
		IEnumerable<string> GpuProductIds { get; }

		/// <summary>
		/// Gets and Set The driver version
		/// </summary>
		string DriverVersion { get; set; }
	}
}
