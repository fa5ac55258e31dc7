/*
 * Routes property reads and writes to the configuration provider with the highest Level that holds
 * each name, and keeps at most one provider per concrete type. PropagationProvider instances get
 * special handling. Initialize adds ordinary providers first, builds a snapshot of their current
 * values for overridden OEM keys, and then adds the propagators. Each AddProvider call pushes the
 * propagator's values into the other providers through TriggerPropagation. SetValue on an
 * overridden name clears the override, writes the new value to the provider underneath, and hands
 * the old value to shared targets. PromoteOverriddenToUserValue copies the remaining OEM values
 * into user targets and nulls their snapshot entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using NVIDIA.Settings.ConfigurationProvider;
using NVIDIA.Settings.ConfigurationProvider.Oem;
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;

namespace NVIDIA.Settings {
    /// <inheritdoc cref="IConfigurator" />
    public sealed class Configurator : IConfigurator {
        #region Fields

        /// <summary>
        /// Optional writer; while it is null, SnapShotWriter creates a new OemOverriddenValue on
        /// every get.
        /// </summary>
        private OemValueWriter _snapshotWriter;

        private readonly ObservableCollection<IConfigurationProvider> _configurationProviders =
            new ObservableCollection<IConfigurationProvider>();

        internal readonly ObservableCollection<object> PropertyCollection = new ObservableCollection<object>();

        #endregion

        #region Constructors

        public Configurator() {
        }

        /// <summary>
        /// Same as calling Initialize with the list, so a null or empty list leaves the
        /// configurator with no providers.
        /// </summary>
        public Configurator(IEnumerable<IConfigurationProvider> configurationProviders) {
            Initialize(configurationProviders);
        }

        #endregion

        #region Methods

        public void AddProvider(IConfigurationProvider provider) {
            if (provider == null) {
                throw new ArgumentNullException("provider", "provider must not be null");
            }

            // Both the same instance and a different instance of the same concrete type are
            // rejected, so two distinct objects of one provider class cannot both be held.
            if (_configurationProviders.Contains(provider) || _configurationProviders.Any(x => x.GetType() == provider.GetType())) {
                throw new ArgumentException("Same configuration provider's already added", "provider");
            }

            _configurationProviders.Add(provider);
            // Runs on every addition, so providers added after the propagator still receive its
            // values.
            TriggerPropagation();
        }

        /// <summary>
        /// Removal does not run propagation again, and a provider that is not in the list is
        /// ignored.
        /// </summary>
        public void RemoveProvider(IConfigurationProvider provider) {
            if (provider == null) {
                throw new ArgumentNullException("provider", "provider must not be null");
            }

            if (_configurationProviders.Contains(provider)) {
                _configurationProviders.Remove(provider);
            }
        }

        public void Initialize(IEnumerable<IConfigurationProvider> providers = null) {
            // Only null or empty input clears the list. Non-empty input adds to existing
            // providers, so a provider whose type is already held makes AddProvider throw.
            if (providers == null || !providers.Any()) {
                _configurationProviders.Clear();
                return;
            }

            // Ordinary providers go in before the snapshot so FindProvider can read their values.
            // Propagators go in last, so the snapshot records values from before any propagator
            // push.
            IEnumerable<PropagationProvider> propagationProviders = providers.OfType<PropagationProvider>();

            foreach (IConfigurationProvider provider in providers.Except(propagationProviders)) {
                AddProvider(provider);
            }

            BuildSnapshotIfRequired(propagationProviders);

            foreach (PropagationProvider propagationProvider in propagationProviders) {
                AddProvider(propagationProvider);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when no provider contains the name.
        /// </summary>
        internal object GetValue(string propertyName) {
            IConfigurationProvider provider = FindProvider(propertyName);

            if (provider == null) {
                throw new KeyNotFoundException("Given property name is not provided by any configuration providers");
            }

            return provider.Read(propertyName);
        }

        internal void SetValue(string propertyName, object value) {
            IConfigurationProvider provider = FindProvider(propertyName);

            if (provider == null) {
                throw new KeyNotFoundException("Given property name is not provided by any configuration providers");
            }

            // A provider that is not a propagator just takes the write.
            var propagationProvider = provider as PropagationProvider;

            if (propagationProvider == null) {
                provider.Write(propertyName, value);
                return;
            }

            // For an overridden name, the OEM value and its shared targets are captured first and
            // the override is then cleared, so the next-highest provider becomes visible. If no
            // provider remains for the name, the new value is dropped.
            object oldValue = propagationProvider.Read(propertyName);
            IEnumerable<string> targets = propagationProvider.GetSharedSourceTargets(propertyName);

            propagationProvider.Clear(propertyName);

            IConfigurationProvider newProvider = FindProvider(propertyName);
            if (newProvider != null) {
                newProvider.Write(propertyName, value);
            }

            // Each target is given the old OEM value so that it keeps the value it showed before
            // the override was removed.
            foreach (string target in targets) {
                newProvider = FindProvider(target);
                if (newProvider != null) {
                    newProvider.Write(target, oldValue);
                }
            }
        }

        /// <summary>
        /// Only the member name counts: for example, () =&gt; settings.PMServer is looked up as
        /// "PMServer". Only the first PropagationProvider in the list is asked.
        /// </summary>
        public bool IsValueOverridden<T>(Expression<Func<T>> propertyExpression) {
            var memberExpression = propertyExpression.Body as MemberExpression;

            if (memberExpression == null) {
                throw new ArgumentException("'propertyExpression' should be a member expression");
            }

            string propertyName = memberExpression.Member.Name;

            PropagationProvider provider = _configurationProviders.OfType<PropagationProvider>().FirstOrDefault();

            return provider != null && provider.Contains(propertyName);
        }

        /// <summary>
        /// Copies each vendor value still held by the customization provider into the targets some
        /// provider holds, then nulls its snapshot entry. Does nothing without that provider or
        /// when the snapshot cannot be read.
        /// </summary>
        public void PromoteOverriddenToUserValue() {
            var customProvider = _configurationProviders.OfType<OemCustomizationProvider>().FirstOrDefault();

            if (customProvider == null) {
                return;
            }

            IDictionary<string, OemConfigValue> snapShot;
            bool result = SnapShotWriter.TryRead(out snapShot);

            if (!result) {
                return;
            }

            // Only OEM keys that the customization provider still holds are promoted.
            IEnumerable<string> propagateProperties = customProvider.PropagateTargetProperties.Where(customProvider.Contains);

            foreach (string propagateProperty in propagateProperties) {
                IEnumerable<string> targets = customProvider.GetTargets(propagateProperty);
                object oldValue = customProvider.Read(propagateProperty);

                foreach (string target in targets) {
                    // A target that no provider holds has no user value to take the vendor value.
                    if (FindProvider(target) == null) {
                        continue;
                    }

                    // SetValue picks the highest-Level holder, so a target that is itself
                    // overridden is cleared as well.
                    SetValue(target, oldValue);
                }

                // Keys absent from the snapshot are not added; only existing entries are nulled.
                if (snapShot.ContainsKey(propagateProperty)) {
                    snapShot[propagateProperty] = null;
                }
            }

            SnapShotWriter.TryUpdate(snapShot, true);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Among the providers holding the name, the largest Level wins, and a tie goes to the
        /// earliest added. For example, Levels 1, 3, 3 in that order pick the first provider at 3.
        /// </summary>
        private IConfigurationProvider FindProvider(string propertyName) {
            var providers = _configurationProviders.Where(entry => entry.Contains(propertyName)).ToList();

            if (!providers.Any()) {
                return null;
            }

            int highestPriority = providers.Max(x => x.Level);

            IEnumerable<IConfigurationProvider> candidates = providers.Where(entry => entry.Level == highestPriority);

            return candidates.FirstOrDefault();
        }

        private void TriggerPropagation() {
            // Only the first propagator pushes values. A customization provider fans each OEM key
            // out to its targets and reads the value once per target, while any other propagator
            // pushes under the key's own name.
            PropagationProvider provider = _configurationProviders.OfType<PropagationProvider>().FirstOrDefault();

            if (provider == null) {
                return;
            }

            var customProvider = provider as IOemCustomizationProvider;

            foreach (string readPropertyName in provider.PropagateTargetProperties) {
                if (customProvider != null) {
                    IEnumerable<string> targets = customProvider.GetTargets(readPropertyName);
                    foreach (string target in targets) {
                        _configurationProviders.PropagateIfRequired(target, provider.Read(readPropertyName));
                    }
                } else {
                    _configurationProviders.PropagateIfRequired(readPropertyName, provider.Read(readPropertyName));
                }
            }
        }

        /// <summary>
        /// Only providers whose creation flag is boolean true take part; the flag is cleared so the
        /// snapshot is built once. Each vendor key records the current user value of its targets;
        /// with several targets the last one read wins, and targets no provider holds are passed
        /// over.
        /// </summary>
        private void BuildSnapshotIfRequired(IEnumerable<PropagationProvider> propagators) {
            if (!propagators.Any()) {
                return;
            }

            var snapShot = new Dictionary<string, OemConfigValue>();

            foreach (PropagationProvider provider in propagators.Where(x => x.Contains(OverriddenConfigurationExtension.SnapShotCreationFlagKey))) {
                object value = provider.Read(OverriddenConfigurationExtension.SnapShotCreationFlagKey);

                // A missing, non-bool or false flag skips the provider. The flag is cleared before
                // the customization check, so a non-customization propagator loses it too.
                if (!(value is bool) || !((bool)value)) {
                    continue;
                }

                provider.Clear(OverriddenConfigurationExtension.SnapShotCreationFlagKey);

                var customProvider = provider as IOemCustomizationProvider;
                if (customProvider == null) {
                    continue;
                }

                foreach (string propagateProperty in provider.PropagateTargetProperties) {
                    IEnumerable<string> targets = customProvider.GetTargets(propagateProperty);
                    foreach (string target in targets) {
                        // A target that no ordinary provider holds has no user value to record.
                        if (FindProvider(target) == null) {
                            continue;
                        }

                        // When called from Initialize, propagators are not yet in the list, so
                        // this reads an ordinary provider's value.
                        object returnValue = GetValue(target);
                        string typeName = customProvider.ReadConfigType(propagateProperty);
                        snapShot[propagateProperty] = new OemConfigValue(returnValue, typeName);
                    }
                }
            }

            // Nothing is written when no key produced an entry.
            if (!snapShot.Any()) {
                return;
            }

            SnapShotWriter.TryUpdate(snapShot, true);
        }

        #endregion

        #region Properties

        internal OemValueWriter SnapShotWriter {
            // With no writer assigned, the two accesses in PromoteOverriddenToUserValue use
            // separate instances.
            get { return _snapshotWriter ?? new OemOverriddenValue(true); }
            set { _snapshotWriter = value; }
        }

        #endregion
    }
}
