/*
 * Parses the process arguments for an OEM override or clear command and applies it to the stored
 * OEM configuration. The constructor keeps only the matching arguments, lowercased.
 * InitializeConfiguration then validates them and either loads a configuration file through the
 * locator or clears configuration types. A loaded file is written through the main writer with the
 * snapshot-creation flag set. A clear is followed by restoring matching entries from the snapshot
 * writer's store. Outcomes come back as a ConfigInitStatus, not as exceptions, apart from the
 * constructor's check on its argument list.
 */
using NVIDIA.Settings.ConfigurationProvider.Oem.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NVIDIA.Settings.ConfigurationProvider.Oem
{
    public sealed class OemConfigurationInitializer : IOemConfigurationInitializer
    {
        /// <summary>
        /// Matched with Contains rather than as a prefix, so the text may appear anywhere in an
        /// argument. It is already lowercase, so it matches the lowercased arguments kept in
        /// _cmdArgs.
        /// </summary>
        private static readonly string OverrideConfigCommand = "-configuration:";

        private static readonly string ClearOverrideConfigCommand = "-clearsettings:";

        /// <summary>
        /// When given as the path of the override command, as in -configuration:IsSupported, it
        /// asks whether override is supported instead of loading a file.
        /// </summary>
        private static readonly string IsSupportedArgument = "issupported";

        /// <summary>
        /// Holds only the override and clear arguments, lowercased; the constructor sets it.
        /// </summary>
        private IEnumerable<string> _cmdArgs = null;

        private IOemConfigurationLocator _oemConfigurationLocator = null;

        private OemValueWriter _oemConfiguration = null;

        private OemValueWriter _snapshotWriter = null;

        /// <summary>
        /// Created on first use when nothing was assigned; the internal setters let another locator
        /// or writer replace the default before InitializeConfiguration runs.
        /// </summary>
        internal IOemConfigurationLocator OemConfigurationLocator
        {
            get => _oemConfigurationLocator ?? (_oemConfigurationLocator = new OemConfigurationLocator());
            set => _oemConfigurationLocator = value;
        }

        internal OemValueWriter OemConfiguration
        {
            get => _oemConfiguration ?? (_oemConfiguration = new OemOverriddenValue(false));
            set => _oemConfiguration = value;
        }

        /// <summary>
        /// A separate writer, built with true, whose store LoadSnapshotIfRequired reads back after
        /// a clear.
        /// </summary>
        internal OemValueWriter SnapShotWriter
        {
            get => _snapshotWriter ?? (_snapshotWriter = new OemOverriddenValue(true));
            set => _snapshotWriter = value;
        }

        /// <summary>
        /// True only for an override command; IsOverrideRequested also counts clear commands.
        /// </summary>
        public bool IsApplyOverriddenSettingRequired => _cmdArgs?.Any(x => x.Contains(OverrideConfigCommand)) ?? false;

        public bool IsOverrideRequested
        {
            get
            {
                if (_cmdArgs == null)
                {
                    return false;
                }

                return _cmdArgs.Any(x => x.Contains(OverrideConfigCommand)) ||
                    _cmdArgs.Any(x => x.Contains(ClearOverrideConfigCommand));
            }
        }

        /// <summary>
        /// Throws ArgumentNullException for an empty list as well as for null. Arguments that are
        /// neither command are dropped, so the instance may hold no commands at all.
        /// </summary>
        public OemConfigurationInitializer(IList<string> cmdargs)
        {
            if (cmdargs == null || !cmdargs.Any())
            {
                throw new ArgumentNullException(nameof(cmdargs));
            }

            UpdateCommandArgument(cmdargs);
        }

        public ConfigInitStatus InitializeConfiguration()
        {
            // Both lists are built before validation so that it can count the commands of each
            // kind.
            var overrideConfig = _cmdArgs.Where(x => x.Contains(OverrideConfigCommand)).ToList();
            var clearConfig = _cmdArgs.Where(x => x.Contains(ClearOverrideConfigCommand)).ToList();

            if (!ValidateCommandArgument(overrideConfig, clearConfig))
            {
                return ConfigInitStatus.ERROR_BAD_ARGUMENTS;
            }

            if (overrideConfig.Any())
            {
                return UpdateOverrideConfiguration(overrideConfig.FirstOrDefault());
            }

            if (clearConfig.Any())
            {
                return ClearOverrideConfiguration(clearConfig.FirstOrDefault());
            }

            return ConfigInitStatus.ERROR_INVALID_FUNCTION;
        }

        private ConfigInitStatus UpdateOverrideConfiguration(string configCmd)
        {
            // Lowercases the whole argument, removes the command text and trims the surrounding
            // quotes. For example, -Configuration:"C:\Oem\Cfg.xml" becomes c:\oem\cfg.xml, so the
            // locator always receives a lowercase path.
            var configPath = configCmd.ToLower().Replace(OverrideConfigCommand.ToLower(), string.Empty).Trim(new char[] { '"' });

            if (configPath == IsSupportedArgument.ToLower())
            {
                return ConfigInitStatus.OVERRIDE_SUPPORTED;
            }

            // The catch order matters: file-not-found, directory-not-found and file-load
            // exceptions all derive from IOException, so each must be caught before it to keep its
            // own status code.
            try
            {
                var config = OemConfigurationLocator.Load(configPath);

                if (config == null)
                {
                    // A null result from the locator is turned into FileLoadException so that it
                    // reports ERROR_OPEN_FAILED.
                    throw new FileLoadException();
                }

                // Marks the loaded map with the snapshot-creation flag before the whole map is
                // written through the main writer.
                config[OverriddenConfigurationExtension.SnapShotCreationFlagKey] = new OemConfigValue(true);

                OemConfiguration.TryUpdate(config);

                return ConfigInitStatus.ERROR_SUCCESS;
            }
            catch (FileNotFoundException)
            {
                return ConfigInitStatus.ERROR_FILE_NOT_FOUND;
            }
            catch (DirectoryNotFoundException)
            {
                return ConfigInitStatus.ERROR_PATH_NOT_FOUND;
            }
            catch (FileLoadException)
            {
                return ConfigInitStatus.ERROR_OPEN_FAILED;
            }
            catch (IOException)
            {
                return ConfigInitStatus.ERROR_CANNOT_MAKE;
            }
            catch (Exception)
            {
                return ConfigInitStatus.ERROR_INVALID_FUNCTION;
            }
        }

        private ConfigInitStatus ClearOverrideConfiguration(string clearCmd)
        {
            // Yields a comma-separated list of types, lowercased: -clearsettings:"TypeA,TypeB"
            // splits into typea and typeb.
            var clearType = clearCmd.ToLower().Replace(ClearOverrideConfigCommand.ToLower(), string.Empty).Trim(new char[] { '"' });

            var clearTypeSplit = clearType.Split(',');

            try
            {
                var snapshotClearedType = new List<string>();

                // The request is tested against the lowercased Alltype name, but Alltype itself is
                // recorded so that the case-sensitive check in LoadSnapshotIfRequired finds it.
                if (clearTypeSplit.Contains(ConfigType.Alltype.ToLower()))
                {
                    OemConfiguration.TryClear(ConfigType.Alltype);

                    snapshotClearedType.Add(ConfigType.Alltype);
                }
                else
                {
                    // Each listed type is cleared on its own and passed on lowercased.
                    foreach (var type in clearTypeSplit)
                    {
                        OemConfiguration.TryClear(type);
                    }

                    snapshotClearedType.AddRange(clearTypeSplit);
                }

                // Runs after the clear so that the clear does not remove the restored snapshot
                // entries again.
                LoadSnapshotIfRequired(snapshotClearedType);

                return ConfigInitStatus.ERROR_SUCCESS;
            }
            catch (FileLoadException)
            {
                return ConfigInitStatus.ERROR_OPEN_FAILED;
            }
            catch (IOException)
            {
                return ConfigInitStatus.ERROR_CANNOT_MAKE;
            }
            catch (Exception)
            {
                return ConfigInitStatus.ERROR_INVALID_FUNCTION;
            }
        }

        private void UpdateCommandArgument(IList<string> cmdargs)
        {
            // Matching is case-insensitive and the kept text is lowercased, which lets the rest of
            // the class use the plain command strings.
            var oemOverride = cmdargs.Where(x => x.ToLower().Contains(OverrideConfigCommand.ToLower())).Select(x => x.ToLower()).ToList();

            var oemClear = cmdargs.Where(x => x.ToLower().Contains(ClearOverrideConfigCommand.ToLower())).Select(x => x.ToLower()).ToList();

            var cmdArg = new List<string>();

            if (oemOverride.Any())
            {
                cmdArg.AddRange(oemOverride);
            }

            if (oemClear.Any())
            {
                cmdArg.AddRange(oemClear);
            }

            _cmdArgs = cmdArg;
        }

        /// <summary>
        /// Accepts exactly one command of one kind. For example, two -configuration: arguments, or
        /// one of each kind, give ERROR_BAD_ARGUMENTS.
        /// </summary>
        private bool ValidateCommandArgument(ICollection<string> overrideConfig, ICollection<string> clearConfig)
        {
            if (_cmdArgs == null || !_cmdArgs.Any())
            {
                return false;
            }

            if (overrideConfig.Any() && clearConfig.Any())
            {
                return false;
            }

            if (overrideConfig.Any() && overrideConfig.Count != 1)
            {
                return false;
            }

            if (clearConfig.Any() && clearConfig.Count != 1)
            {
                return false;
            }

            return true;
        }

        private void LoadSnapshotIfRequired(ICollection<string> clearedType)
        {
            var readStatus = SnapShotWriter.TryRead(out var configMap);

            // Nothing is restored when the snapshot cannot be read.
            if (!readStatus)
            {
                return;
            }

            // After a full clear, the whole snapshot is written back to the main store and the
            // snapshot is emptied.
            if (clearedType.Contains(ConfigType.Alltype))
            {
                OemConfiguration.TryUpdate(configMap);
                SnapShotWriter.TryClear(ConfigType.Alltype);

                return;
            }

            /*
             * We are performing this operation, as we are clearing the OEM settings from the registry, 
             * which means if snapshot key is set, we need to re establish those configuration manually. This restablishing task is perfromed here.
             */
            var allSnapShotData = configMap.Where(x => x.Value == null || clearedType.Contains(x.Value.Type, StringComparer.OrdinalIgnoreCase)).ToDictionary(s => s.Key, s => s.Value);
            // Restores entries whose value is null or whose type was cleared, compared ignoring
            // case. For example, snapshot {A of type x, B of type y} with x cleared restores A,
            // and the snapshot is then rewritten holding only B.
            OemConfiguration.TryUpdate(allSnapShotData);

            // Remove last configured snapshot data from registry.
            SnapShotWriter.TryClear(ConfigType.Alltype);

            // Store remained snapshot clear state to snapshot path, wherever required.
            SnapShotWriter.TryUpdate(configMap.Except(allSnapShotData).ToDictionary(s => s.Key, s => s.Value));
        }
    }
}
