/*
 * Serves OEM-supplied values as configuration properties; the values are read from the main OEM
 * writer into an in-memory map. A property chain links each OEM key, the source, to named
 * settings, the targets. Contains, Read and Clear resolve a name through the chain first and fall
 * back to the name itself. A clear sets entries to null and rewrites the whole store, then
 * recomputes PropagateTargetProperties from PropagateCondition.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;

namespace NVIDIA.Settings.ConfigurationProvider.Oem
{
    public sealed class OemCustomizationProvider : PropagationProvider, IOemCustomizationProvider
    {
        /// <summary>
        /// Cleared keys stay in the map with a null value rather than being removed.
        /// </summary>
        private IDictionary<string, OemConfigValue> _oemValueDict;

        private readonly PropertyChain _propertyChain;

        private OemValueWriter _oemConfig = null;

        internal OemValueWriter OemConfig
        {
            get => _oemConfig ?? (_oemConfig = new OemOverriddenValue(false));
            // Replacing the writer reloads the map; the chain and PropagateTargetProperties stay
            // as they were built.
            set
            {
                _oemConfig = value;
                ReadStreamToDictionary();
            }
        }

        private IList<string> _propagateCondition = new List<string>()
        {
            OemFlag.DownloadDriverUpdate.ToString(),
            OemFlag.DriverUpdateNotifications.ToString()
        };

        /// <summary>
        /// Read OEM Customization specific data and store into cached memory
        /// Prepare a PropertyRelation specific to OEM Customization to identify OEM specific data
        /// </summary>
        /// <param name="level">
        /// Configuration Level of this provider, this value will be used to resolve ordering while multiple configuration providers are used
        /// </param>
        /// <param name="propertyChain"></param>
        public OemCustomizationProvider(int level, PropertyChain propertyChain = null)
        {
            Level = level;

            // The map must be read before the default chain is built, because links are added only
            // for OEM keys present in it.
            ReadStreamToDictionary();

            if (propertyChain != null)
            {
                _propertyChain = propertyChain;
            }
            else
            {
                _propertyChain = new DefaultPropertyChain();

                this.InitializeDefaultOemPropertyChain(_oemValueDict.Keys, _propertyChain);
            }

            UpdateTargetProperties();
        }

        public override bool Contains(string propertyName)
        {
            var source = propertyName;

            var chainLinks = _propertyChain.FindReferenceByTarget(propertyName);

            if (chainLinks.Any())
            {
                source = chainLinks.First().Source;
            }

            // A key whose value was cleared to null counts as absent.
            return _oemValueDict.ContainsKey(source) && _oemValueDict[source] != null;
        }

        public override object Read(string propertyName)
        {
            IPropertyReference chainLink = _propertyChain.FindReferenceByTarget(propertyName).FirstOrDefault();

            // Only ContainsKey is tested here, not the null check that Contains makes, so callers
            // check Contains first as the base class asks.
            if (chainLink != null && _oemValueDict.ContainsKey(chainLink.Source))
            {
                return _oemValueDict[chainLink.Source].Value;
            }

            if (_oemValueDict.ContainsKey(propertyName))
            {
                return _oemValueDict[propertyName].Value;
            }

            throw new KeyNotFoundException();
        }

        public override void Clear(string propertyName)
        {
            var oemKeys = new List<string>();

            // Links that target the property are removed and their source keys cleared. With no
            // link, a direct OEM key of that name is cleared instead; any other name is ignored.
            var chainLinks = _propertyChain.FindReferenceByTarget(propertyName).ToList();

            if (chainLinks.Any())
            {
                _propertyChain.RemoveReference(chainLinks);

                var tobeClearedKeys = chainLinks.Select(x => x.Source);

                oemKeys = tobeClearedKeys.ToList();
            }
            else if (_oemValueDict.ContainsKey(propertyName))
            {
                oemKeys = new List<string>
                {
                    propertyName
                };
            }

            if (!oemKeys.Any())
            {
                return;
            }

            ClearOemConfigs(oemKeys);

            UpdateTargetProperties();
        }

        public override IEnumerable<string> GetSharedSourceTargets(string propertyName)
        {
            var propertyLinks = _propertyChain.FindReferenceByTarget(propertyName).ToList();

            if (propertyLinks.Any())
            {
                // Gathers every target of the links found, leaving out the property itself.
                var sharedTargets = propertyLinks.SelectMany(x => x.Targets).Where(x => x != propertyName).ToList();

                if (sharedTargets.Any())
                {
                    return sharedTargets;
                }
            }

            return new List<string>();
        }

        public IEnumerable<string> GetTargets(string oemKey)
        {
            var targets = new List<string>();

            var chainLinks = _propertyChain.FindReferenceBySource(oemKey);

            foreach (var chainLink in chainLinks)
            {
                targets.AddRange(chainLink.Targets);
            }

            return targets;
        }

        private void ClearOemConfigs(IEnumerable<string> keys)
        {
            foreach (var key in keys.Where(key => _oemValueDict.ContainsKey(key)))
            {
                _oemValueDict[key] = null;
            }

            // The store is emptied and rewritten from the full map, null entries included.
            OemConfig.TryClear(ConfigType.Alltype);
            OemConfig.TryUpdate(_oemValueDict);
        }

        internal IList<string> PropagateCondition
        {
            get => _propagateCondition;
            set
            {
                _propagateCondition = value;
                UpdateTargetProperties();
            }
        }

        private void UpdateTargetProperties()
        {
            // Each flag name goes through Contains, so it is listed only while Contains reports a
            // value for it.
            PropagateTargetProperties = PropagateCondition.Where(Contains);
        }

        public override int Level { get; protected set; }

        public override IEnumerable<string> PropagateTargetProperties { get; protected set; }

        public string ReadConfigType(string property)
        {
            // Throws KeyNotFoundException for an unknown key, and fails on a cleared null entry.
            return _oemValueDict[property].Type;
        }

        private void ReadStreamToDictionary()
        {
            OemConfig.TryRead(out _oemValueDict);
        }
    }
}
