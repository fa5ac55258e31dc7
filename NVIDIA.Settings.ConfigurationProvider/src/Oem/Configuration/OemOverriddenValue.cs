namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    using System;
    using System.IO;

    /// <summary>
    /// Class responsible for manipulation (read/write) the data from/to a binary.
    /// </summary>
    internal class OemOverriddenValue : OemValueWriter
    {
        #region Static Fields

        /// <summary>
        /// The over ride configuration file.
        /// </summary>
        private static readonly string OverrideFile = "overridden.config";
        /// <summary>
        /// With snapshot set, the file is kept apart from the overridden one in the same folder.
        /// </summary>
        private static readonly string SnapshotFile = "snapshot.config";

        #endregion

        #region Fields

        /// <summary>
        /// The common app data path
        /// </summary>
        private string _commonAppDataPath = string.Empty;

        /// <summary>
        /// If user provides custom file to read/write
        /// Used for testing purpose
        /// </summary>
        private readonly string _overriddenPath = string.Empty;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OemOverriddenValue"/> class.
        /// </summary>
        /// <param name="path">Custom file path to read/write</param>
        /// <param name="snapshot">custom data by default snapshot is false</param>
        internal OemOverriddenValue(string path, bool snapshot = false)
        {
            // This must be set before UpdateAppDataPath, which uses the shared folder only when
            // this path is empty or whitespace.
            this._overriddenPath = path;
            UpdateAppDataPath(snapshot ? SnapshotFile : OverrideFile);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OemOverriddenValue"/> class.
        /// Updates AppData Path for a given snapshot file [defaults to overridden.config].
        /// </summary>
        /// <param name="snapshot">Selects an instance for snapshot retrieval</param>
        public OemOverriddenValue(bool snapshot = false)
        {
            // _overriddenPath keeps its empty initial value here, so the shared folder path is
            // always used.
            UpdateAppDataPath(snapshot ? SnapshotFile : OverrideFile);
        }

        #endregion

        /// <summary>
        /// Updates the app data path.
        /// </summary>
        private void UpdateAppDataPath(string filename)
        {
            this._commonAppDataPath =
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // A custom path is taken as is and ignores the snapshot choice.
            this.ValueConfigFilePath = string.IsNullOrWhiteSpace(this._overriddenPath)
                        ? Path.Combine(
                            this._commonAppDataPath,
                            OverriddenConfigurationExtension.Nvidia,
                            OverriddenConfigurationExtension.GfeName,
                            filename)
                        : this._overriddenPath;
         }

        #region Properties

        /// <summary>
        /// Gets ValueConfigFilePath for OEM Configuration.
        /// </summary>
        protected override string ValueConfigFilePath { get; set; }

        #endregion
    }
}
