using System;

namespace NVIDIA.UpdateService.Configuration
{
	/// <summary>
	/// Enumeration listing the units utilized for specifying amounts of available memory.  The enumeration value equals the number of bytes for the unit.
	/// </summary>
	public enum MemoryUnits : long
	{
		/// <summary>
		/// Each value is the byte count of the unit, so dividing a byte amount by it converts
		/// units: 3221225472 / Gigabyte = 3.
		/// </summary>
		Byte = 1,
		Kilobyte = 1024,
		Megabyte = 1048576,
		Gigabyte = 1073741824
	};
	/// <summary>
	/// Provides what amounts to an interface to the options XML file.  This is the canonical source of configuration information for the update service.
	/// </summary>
	public interface IUpdateConfiguration
	{
		/// <summary>
		/// Determines whether or not NVIDIA's OPS update feature is enabled.
		/// </summary>
		bool IsOpsUpdateEnabled { get; set; }
	}
}
