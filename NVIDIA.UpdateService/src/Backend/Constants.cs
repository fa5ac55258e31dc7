/*
 * Integer codes for daemon progress states, call results, check schedules, VOPS readiness and
 * update kinds. Every member has an explicit value, so changing a number changes which name an
 * existing integer maps to.
 */
namespace NVIDIA.UpdateService.Backend
{
#pragma warning disable 1591

	internal enum DaemonStatus
	{
		STATUS_IDLE = 0,
		STATUS_DETECTING_SHIM = 1,
		STATUS_DETECTING_SHIM_ERROR = 2,
		STATUS_DETECTING_SHIM_CANCELED = 3,
		STATUS_CONNECTING_SERVER = 4,
		STATUS_CONNECTING_SERVER_ERROR = 5,
		STATUS_CONNECTING_SERVER_CANCELED = 6,
		STATUS_SERVER_CONNECTED = 7,
		STATUS_PARSING_SUGAR = 8,
		STATUS_PARSING_SUGAR_CANCELED = 9,
		STATUS_PARSING_SUGAR_ERROR = 10,
		STATUS_PARSED_SUGAR = 11,
		STATUS_UPDATE_AVAILABLE = 12,
		STATUS_NO_UPDATE_AVAILABLE = 13,
		/// <summary>
		/// Numbering jumps from 13 to 23, so 14 through 22 have no name; casting such a value gives
		/// an unnamed enum value.
		/// </summary>
		STATUS_UPDATE_ALL_DONE = 23,
		STATUS_DETECTING_APPLICATIONS = 24,
		STATUS_DETECTING_APPLICATIONS_ERROR = 25,
		STATUS_DETECTING_APPLICATIONS_FINISHED = 26,
		/// <summary>
		/// The OPS states sit far outside the 0 to 26 range above.
		/// </summary>
		STATUS_NEW_OPS = 100000,
		STATUS_NEW_OPS_APPLIED = 100001
	}

	internal enum ReturnCode
	{
		RETURN_CODE_OK = 0,
		RETURN_CODE_ERR = 1,
		RETURN_CODE_NOTINIT = 2,
		RETURN_CODE_OUTOFMEM = 3,
		RETURN_CODE_RPC_ERROR = 4,
		RETURN_CODE_DAEMON_BUSY = 5,
		RETURN_CODE_OA_ERROR = 6,
	}

	internal enum CheckFrequency
	{
		CHECK_HOURLY = 0,
		CHECK_DAILY = 1,
		CHECK_WEEKLY = 2,
		CHECK_MONTHLY = 3,
		CHECK_AT_LOGIN = 4,
		/// <summary>
		/// Equals the count of real frequencies (0 to 4), so it works as an exclusive upper bound.
		/// </summary>
		CHECK_MAXVALUE = 5
	}

	internal enum VopsStatus
	{
		NotAvailable = 0,
		NotReady = 1,
		Ready = 2,
	}

	internal enum NotifiusUpdateType
	{
		UPDATE_GRAPHICS = 0,
		UPDATE_OBSOLETE = 1,
		UPDATE_OPTIMUS = 2,
		UPDATE_DRS = 3,
		UPDATE_SELF = 4,
		UPDATE_OPS = 5,
		UPDATE_EULA = 6,
		/// <summary>
		/// Likewise one past UPDATE_EULA, so it equals the count of real update kinds.
		/// </summary>
		UPDATE_MAXVALUE = 7
	}
}
