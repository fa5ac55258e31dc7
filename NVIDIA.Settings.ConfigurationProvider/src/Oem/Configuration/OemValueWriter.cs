namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;


    /// <summary>
    /// Writes overridden values to a file
    /// </summary>
    internal abstract class OemValueWriter
    {
        #region Static Fields

        /// <summary>
        ///     <see cref="log4net.ILog" />
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(
            MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Tries and updates the configuration
        /// </summary>
        /// <param name="valueToUpdate">key and value entry</param>
        /// <param name="forceUpdateNewValue">forceUpdateValues for new overridden entries</param>
        public virtual void TryUpdate(IDictionary<string, OemConfigValue> valueToUpdate, bool forceUpdateNewValue = true)
        {
            //create path if it doesn't exist
            Initialize(this.ValueConfigFilePath);

            //write to local only
            var finalValueToWrite = new Dictionary<string, OemConfigValue>(valueToUpdate);
            
              
            // The reading side of this class sets a binder that limits types, while this formatter
            // only writes.
            var binaryFormatter = new BinaryFormatter();

            // Without an existing file the incoming values are written as they are.
            if (File.Exists(this.ValueConfigFilePath))
            {
                //always keep user entries as well only if file exists
                //if there is valid type and key and file exists with same value
                //should always replace else new entry will be added.
                IDictionary<string, OemConfigValue> savedValues;
                //read binary config into dictionary
                var readStatus = this.TryRead(out savedValues);
                // An unreadable, empty or foreign file holds nothing to keep, so the incoming
                // values replace it.
                if (!readStatus)
                {
                    savedValues = new Dictionary<string, OemConfigValue>();
                }

                //make sure if it only retains userkeys
                foreach (var existingEntry in savedValues.Where(existingEntry => existingEntry.Value == null && finalValueToWrite.ContainsKey(existingEntry.Key)))
                {
                    // Saved null entries win over incoming ones with the same key.
                    finalValueToWrite[existingEntry.Key] = existingEntry.Value;
                }

                // Unless forced, saved values take priority for keys that exist on both sides;
                // only new keys take the incoming value.
                if (!forceUpdateNewValue)
                {
                    //keep the saved value when new values are not forced
                    foreach (
                        var existingValue in
                            savedValues.Where(value => finalValueToWrite.ContainsKey(value.Key)))
                    {
                        finalValueToWrite[existingValue.Key] = existingValue.Value;
                    }

                }

                // Saved keys missing from the update are kept, so an update never drops entries;
                // TryClear deletes the file first to remove any.
                foreach (
                    var existingValue in
                        savedValues.Where(value => !valueToUpdate.ContainsKey(value.Key)))
                {
                    finalValueToWrite[existingValue.Key] = existingValue.Value;
                }
            }

            // FileMode.Create truncates the file, so it always holds just the merged dictionary.
            using (var configWriter = new FileStream(this.ValueConfigFilePath, FileMode.Create))
            {
                //replace or update binary file with new value.
                binaryFormatter.Serialize(configWriter, finalValueToWrite);
            }
        }

        /// <summary>
        /// tries reads the config
        /// </summary>
        /// <param name="valueDictionary">Value dictionary.</param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public virtual bool TryRead(out IDictionary<string, OemConfigValue> valueDictionary)
        {
            // A missing file gives an empty dictionary and false, the same as a failed read.
            if (!File.Exists(this.ValueConfigFilePath))
            {
                valueDictionary = new Dictionary<string, OemConfigValue>();
                return false;
            }

            // The binder throws for any type outside the allowed set, and that error is handled by
            // the catch below.
            var binaryFormatter = new BinaryFormatter { Binder = new ConfigTypeBinder() };
            try
            {
                using (
                    var configReader = new FileStream(this.ValueConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // A zero-length file is treated as having no data instead of letting
                    // Deserialize throw.
                    if (configReader.Length <= 0)
                    {
                        valueDictionary = new Dictionary<string, OemConfigValue>();
                        return false;
                    }

                    var value = binaryFormatter.Deserialize(configReader);

                    // Only this exact dictionary type is accepted; anything else produces an empty
                    // result and false.
                    var refreshedValues = value as Dictionary<string, OemConfigValue>;
                    if (refreshedValues != null)
                    {
                        valueDictionary = refreshedValues;

                        return true;
                    }
                    valueDictionary = new Dictionary<string, OemConfigValue>();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged at warning level and give an empty dictionary and false
                // instead of throwing.
                Logger.WarnFormat(
                    "Failed to read overridden configuration {0} , {1}",
                    this.ValueConfigFilePath,
                    ex.Message);
                valueDictionary = new Dictionary<string, OemConfigValue>();
            }

            return false;
        }

        /// <summary>
        /// Clears OEM file
        /// </summary>
        public virtual void TryClear(string type)
        {
            // With nothing saved there is nothing to clear.
            if (!File.Exists(this.ValueConfigFilePath))
            {
                return;
            }
            IDictionary<string, OemConfigValue> settings;
            var readStatus = this.TryRead(out settings);
            // An unreadable file is left in place instead of being deleted.
            if (!readStatus)
            {
                return;
            }
            //You should check "object is in use" if you encounter exception
            File.Delete(this.ValueConfigFilePath);

            //if type is all then we will wipe everything
            if (type == ConfigType.Alltype)
            {
                // For TYPE_ALL the file stays deleted and nothing is written back.
                return;
            }

            // Null values and those of other types are kept; for example, clearing "overrideUser"
            // keeps entries typed snapshot or untyped. Types are compared ignoring case, as the command line arrives lower-cased.
            var nonUserKeys =
                settings.Where(x => x.Value == null || !string.Equals(x.Value.Type, type, StringComparison.OrdinalIgnoreCase))
                    .ToDictionary(x => x.Key, x => x.Value);

            // The file no longer exists at this point, so TryUpdate simply writes the filtered
            // set.
            this.TryUpdate(nonUserKeys, false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the path
        /// </summary>
        /// <param name="configFile">
        /// Valid file path.
        /// </param>
        protected static void Initialize(string configFile)
        {
            // A bare file name has no directory part and is rejected here.
            var dir = Path.GetDirectoryName(configFile);
            if (string.IsNullOrWhiteSpace(dir))
            {
                throw new IOException();
            }

            try
            {
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
            }
            catch (Exception)
            {
                // Failing to create the directory raises a bare IOException without the cause.
                throw new IOException();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets ValueConfigFilePath.
        /// </summary>
        protected abstract string ValueConfigFilePath { get; set; }

        #endregion

        /// <summary>
        /// Limits deserialization to the types a stored configuration is made of
        /// </summary>
        private sealed class ConfigTypeBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // The lookup does not throw, so an unknown type is reported through the check
                // below.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Type is not allowed in configuration: " + typeName);
                }

                return type;
            }

            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    // An array is allowed only when its element type is.
                    return IsAllowed(type.GetElementType());
                }

                if (type.IsGenericType && !type.IsGenericTypeDefinition)
                {
                    // A closed generic type needs both its definition and each type argument
                    // allowed; for example, Dictionary<string, OemConfigValue> passes.
                    return IsAllowed(type.GetGenericTypeDefinition()) && type.GetGenericArguments().All(IsAllowed);
                }

                // Any type from this assembly is accepted.
                if (type.Assembly == typeof(OemConfigValue).Assembly)
                {
                    return true;
                }

                if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Guid))
                {
                    return true;
                }

                // The remaining allowed types are those in System.Collections.Generic from the
                // core library, such as the comparers a Dictionary serializes.
                return type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic";
            }
        }
    }
}
