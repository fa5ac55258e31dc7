using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using log4net;
using NVIDIA.UpdateService.Backend;

namespace NVIDIA.UpdateService.Hardware
{
    /// <summary>
    /// This class is responsible for read system hardware and gpu properties.
    /// This class provide abstraction for backend service.
    /// </summary>
    public sealed class HardwarePropertyReader : IHardwarePropertyReader
    {
        /// <summary>
        /// Structure size for GpuAttribute, hardware attribute retrieved from back end are actually a list for GpuAttribute in an unmanaged space.
        /// type of this variable is int which to represent size.
        /// </summary>
        private static readonly int GpuAttributeSize = Marshal.SizeOf(typeof (GpuAttribute));

        /// <summary>
        /// Key to lookup the property that tell whether or not one gpu is primary.
        /// The value for this key would have value of 1 or 0. which mean whether or not that one is primary gpu.
        /// </summary>
        private readonly string PrimaryGpuAttributeKey = "IsPrimary";

        /// <summary>
        /// Method invoker for backend service,
        /// backend service proxies is act as wrapper for functionality provided by dinamically linked library.
        /// </summary>
        private readonly NativeMethodAccessor _nativeMethod;

        /// <summary>
        /// A thread syncronization variable.
        /// </summary>
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Cache of system attributes that are not linked to any gpu.
        /// </summary>
        private IDictionary<string, string> _hardwareDict = new Dictionary<string, string>();

        /// <summary>
        /// Gpu cache for control plane referenced available gpu present in the system,
        /// each member is a dictionary of string which index to its property name and value to its value.
        /// size of this collection determine the number of gpu available on the system.
        /// </summary>
        private IList<IDictionary<string, string>> _gpuList = new List<IDictionary<string, string>>();

        /// <summary>
        /// Member varaible to caching the index to the dominant gpu.
        /// </summary>
        private int _primaryGpuIdx = -1;

        /// <summary>
        /// Retrieve type for logging purpose.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Constructor for HardwarePropertyReader, it will retrieve the backend service proxies that contain
        /// the actual function pointers pointing to the backend service.
        /// </summary>
        /// <param name="methods">Native methods to be used for invoking implementation in backend service DLL.</param>
        public HardwarePropertyReader(NativeMethodAccessor methods)
        {
            // The accessor is stored before the refresh because RefreshCachedProperties loads the
            // native function through it; swapping these lines would dereference a null accessor.
            _nativeMethod = methods;
            // The cache is filled eagerly, so a reader is usable as soon as it is constructed; if
            // the backend returns nothing the caches stay empty and the primary index stays -1.
            RefreshCachedProperties();
        }

        /// <summary>
        /// Returns an empty string rather than throwing when the system-level attribute is absent,
        /// so callers cannot tell a missing key from an empty value.
        /// </summary>
        public string ReadHardwareAttribute(string attribute)
        {
            if (_hardwareDict.ContainsKey(attribute))
            {
                return _hardwareDict[attribute];
            }
            else
            {
                Logger.WarnFormat(
                    "Could not find hardware attribute with property name {0}", attribute);
                return string.Empty;
            }
        }

        public string ReadGpuAttribute(int gpuIdx, string attribute)
        {
            // Only the upper bound is checked; a negative index such as the initial -1 primary
            // index falls through to ElementAt, which throws ArgumentOutOfRangeException instead.
            // One list is read for both, as a refresh may replace it meanwhile.
            var gpuList = _gpuList;
            if (gpuList.Count - 1 < gpuIdx)
            {
                Logger.WarnFormat(
                    "System does not have number of gpu to lookup given index {0}, number of gpu is {1}", 
                    gpuIdx,
                    gpuList.Count);

                throw new IndexOutOfRangeException("System doesn't have gpu to lookup");
            }

            var gpu = gpuList.ElementAt(gpuIdx);
            if (gpu.ContainsKey(attribute))
            {
                return gpu[attribute];
            }
            else
            {
                Logger.WarnFormat(
                    "Could not find gpu attribute with property name {0}", attribute);
                return string.Empty;
            }
        }

        /// <summary>
        /// Before any successful refresh the primary index is -1, so this throws rather than
        /// returning an empty string.
        /// </summary>
        public string ReadPrimaryGpuAttribute(string attribute)
        {
            return ReadGpuAttribute(_primaryGpuIdx, attribute);
        }

        public int GpuCount
        {
            get
            {
                if (_gpuList.Any())
                {
                    return _gpuList.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Method to refresh all cache of this class.
        /// The purpose of this method is take the instance of its class and collect its information and update all cached data.
        /// </summary>
        public void RefreshCachedProperties()
        {
            //
            // Read gpu info and convert data structure to:
            //
            //  key1 - collection of key - value :  hardware entry : value
            //  key2 - collection of key - value :  hardware entry : value
            //  ...                              :  ...
            //  keyn - collection of key - value :  hardware entry : value
            //
            //  Where n is the number gpu installed in the system.
            var gpuList = RetrieveRawAttributesList();
            // An empty backend result is only logged here; the filter below then yields no entries
            // and the early return keeps the previous cache.
            if (!gpuList.Any())
            {
                Logger.Warn("Backend doesn't return any hardware attribute to refresh");
            }

            // Entries with a blank name or value are dropped, then grouped by Id into one
            // dictionary per Id; a repeated name within one Id makes ToDictionary throw
            // ArgumentException. IsPrimaryGpu is true only when the value is exactly "1".
            var rawEntry = gpuList
                .Where(entry => !string.IsNullOrWhiteSpace(entry.Name) && !string.IsNullOrWhiteSpace(entry.Value))
                .GroupBy(entry => entry.Id)
                .Select(grouped => new {Id = grouped.Key, valueDict = grouped.ToDictionary(x => x.Name, x => x.Value)})
                .Select(entry => new {entry.Id, value = entry.valueDict, IsPrimaryGpu = entry.valueDict.ContainsKey(PrimaryGpuAttributeKey) && entry.valueDict[PrimaryGpuAttributeKey] == "1" })
                .ToList();

            // Returning here leaves the old caches in place and raises no PropertyRefreshed event.
            if (!rawEntry.Any())
            {
                Logger.Warn("Filtered hardware attribute doesn't contain any valid entry to rebuild hardware attribute cache");
                return;
            }

            //
            // Rebuild cache to each field.
            //
            lock (SyncRoot)
            {
                //
                // attributes at index -1 is considered as system attribute, which system doesn't have any linked relational to gpu.
                // i.e. driver date and version.
                // attributes which assigned index (>= 0), are originated from gpu.
                //

                var hardwareRawEntry = rawEntry.SingleOrDefault(x => x.Id == -1);
                // SingleOrDefault throws if two groups share Id -1, which grouping by Id rules
                // out; a missing system group yields an empty dictionary.
                _hardwareDict = (hardwareRawEntry == null)
                        ? new Dictionary<string, string>()
                        : hardwareRawEntry.value;

                // Gpu positions follow ascending Id with -1 removed, so Ids 0, 2, 5 become indexes
                // 0, 1, 2; an index is a position, not a backend Id.
                _gpuList = rawEntry
                    .Where(entry => entry.Id != -1)
                    .OrderBy(entry => entry.Id)
                    .Select(entry => entry.value)
                    .ToList<IDictionary<string, string>>();

                //
                // Get the dominant gpu index from _gpuList.
                //
                var primaryGpu = rawEntry.FirstOrDefault(x => x.IsPrimaryGpu);
                // IndexOf finds the primary by dictionary reference, which works because _gpuList
                // holds the same dictionary instances built above.
                if (primaryGpu != null)
                {
                    _primaryGpuIdx = _gpuList.IndexOf(primaryGpu.value);
                    Logger.InfoFormat("Primary gpu found, idx {0}", _primaryGpuIdx);
                }
                else
                {
                    // With no gpu marked primary the first gpu is used; if there are no gpus at
                    // all, index 0 still fails the bounds check in ReadGpuAttribute.
                    _primaryGpuIdx = 0;
                    Logger.Warn("Not able to read primary gpu attribute to determine");
                }
            }

            Logger.Info("Hardware property value has refreshed");
            DumpRefreshedConfigurations();

            // The event is raised outside the lock, so handlers that read attributes do not run
            // while SyncRoot is held.
            if (PropertyRefreshed != null)
            {
                PropertyRefreshed.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Dump currently cached attributes.
        /// </summary>
        private void DumpRefreshedConfigurations()
        {
            // Aggregate without a seed throws on an empty sequence, hence the Any guard here and
            // the filter on empty gpu dictionaries below.
            Logger.Debug(
                _hardwareDict.Any() ?
                _hardwareDict
                .Select(x => string.Format("[{0}:{1}]", x.Key, x.Value))
                .Aggregate((t, p) => t + " " + p) :
                "Hardware dict does not contain any elements");

            foreach (var gpu in _gpuList.Where(gpu => gpu.Any()))
            {
                Logger.Debug(
                        gpu
                        .Select(x => string.Format("[{0}:{1}]", x.Key, x.Value))
                        .Aggregate((t, p) => t + " " + p));
            }
        }

        public event EventHandler PropertyRefreshed;

        public string GetSignedGpuId(SigningPayload payload)
        {
            var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.GetSignedGpuId>();

            IntPtr signedGpuId;
            var retCode = apiAsFunction(payload.SignMode, payload.PublicKey, payload.Nonce, payload.ClientVersion, payload.DriverVersion, out signedGpuId);
            if ((retCode != ReturnCode.RETURN_CODE_OK) || (signedGpuId == IntPtr.Zero))
            {
                Logger.WarnFormat("Not able to sign the primary gpu id, {0}", retCode);
                return string.Empty;
            }

            return Marshal.PtrToStringUni(signedGpuId);
        }

        private IList<GpuAttribute> RetrieveRawAttributesList()
        {
            IList<GpuAttribute> receivedAttributes = new List<GpuAttribute>();
            var apiAsFunction = _nativeMethod.Load<NativeMethodSignature.GetHardwareInformation>();

            int count = -1;
            IntPtr ptr;

            // count starts at -1 and must come back positive; any non-Ok code or a count of zero
            // or less yields an empty list.
            var retCode = apiAsFunction(out ptr, ref count);
            if ((retCode != ReturnCode.RETURN_CODE_OK) || (count <= 0))
            {
                Logger.WarnFormat(
                    "Not able to read hardware information from backend, {0}, {1}", 
                    retCode,
                    count);

                return receivedAttributes;
            }

            for (int index = 0;
                     index < count;
                     index++
                )
            {
                var item =
                    Marshal.PtrToStructure(ptr, typeof (GpuAttribute)) as
                    GpuAttribute;

                // Advances by one marshalled struct size per element, assuming the backend returns
                // a contiguous array.
                ptr = IntPtr.Add(ptr, GpuAttributeSize);

                if (item != null)
                {
                    receivedAttributes.Add(item);
                }
            }

            return receivedAttributes;
        }
    }
}
