namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Security.Permissions;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Gets values from xml node and deserialized it using <see cref="IDynamicXml"/>
    /// </summary>
    internal sealed class DynamicXml : IDynamicXml
    {
        #region Fields

        /// <summary>
        /// Stores root node
        /// </summary>
        private readonly XElement _node;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicXml"/> class.
        /// </summary>
        /// <param name="path">
        /// File path of the xml which has json values stored
        /// </param>
        public DynamicXml(string path)
        {
            try
            {
                // DTDs are forbidden and no external resolver is set, so the file cannot pull in
                // entities or outside resources.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(path, readerSettings))
                {
                    this._node = XDocument.Load(reader).Root;
                }
            }
            catch (Exception)
            {
                // Any load or parse failure becomes a FileLoadException with no inner exception,
                // so the cause is lost to the caller.
                throw new System.IO.FileLoadException();
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Reads the configuration
        /// Deserializes as json and casts to dictionary
        /// </summary>
        /// <returns>
        /// key value pair <see cref="OemConfigValue"/>
        /// </returns>
        public IDictionary<string, OemConfigValue> Read() 
        {
            // Settings without a name attribute are skipped; a missing value or type becomes an
            // empty string. A name that appears twice makes ToDictionary throw.
            var result =
               this._node.Descendants("setting")
                .Where(x => x.Attribute("name") != null)
                .Select(x =>
                    {
                        var valueAttribute = x.Attribute("value");
                        var typeAttribute = x.Attribute("type");
                        var setting = x.Attribute("name").Value;
                        var value = valueAttribute == null ? string.Empty : valueAttribute.Value;
                        var typeValue = typeAttribute == null ? string.Empty : typeAttribute.Value;
                        return new { Setting = setting, Value = value, SettingType = typeValue };
                    })
                .ToDictionary(s => s.Setting, s => new OemConfigValue(s.Value, s.SettingType));

            // Only the root element's own attributes are checked, not those of nested elements.
            var overrideAttributes = this._node.Attributes().Where(x => x.Name.ToString() == "overrideUser").ToList();
            if (overrideAttributes.Any())
            {
                bool overrideUserFlag;
                // A value that does not parse as a boolean leaves the flag false, as when the
                // attribute is missing.
                bool.TryParse(overrideAttributes.First().Value, out overrideUserFlag);
                // This overwrites any setting named OverrideUser read above.
                result["OverrideUser"] = new OemConfigValue(overrideUserFlag, ConfigType.OverrideUserType);
            }
            else
            {
                // Without the attribute the entry still exists, but its Type is empty rather than
                // overrideUser, so clearing by that type will not match it.
                result["OverrideUser"] = new OemConfigValue(false);
            }
            
            
            return result;
        }

        #endregion
    }

    /// <summary>
    /// Provides dynamic context retrieve/set values of conifg
    /// </summary>
    [Serializable]
    [Obsolete("Will be used once DynamicXml fully utilizes dynamicobject", true)]
    internal sealed class DynamicContext : DynamicObject, ISerializable
    {
        #region Fields

        /// <summary>
        /// The dynamic context.
        /// </summary>
        private readonly IDictionary<string, object> _dynamicContext = new Dictionary<string, object>();

        #endregion

        #region Constructors and Destructors

        public DynamicContext(object source)
        {
            // The parameter replaces the field's initial dictionary and becomes null when the
            // source is not an IDictionary<string, object>.
            this._dynamicContext = source as IDictionary<string, object>;
        }

        /// <summary>
        /// Constructor with <see cref="SerializationInfo"/>
        /// </summary>
        /// <param name="info">
        /// The serialization info.
        /// </param>
        /// <param name="context">
        /// The streaming context.
        /// </param>
        private DynamicContext(SerializationInfo info, StreamingContext context)
        {
            // Every serialized entry is copied back as a key and value pair into the dictionary.
            var infoEnumerator = info.GetEnumerator();
            while (infoEnumerator.MoveNext())
            {
                var serializationEntry = infoEnumerator.Current;
                this._dynamicContext.Add(serializationEntry.Name, serializationEntry.Value);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the dictionary.
        /// </summary>
        public IDictionary<string, object> Dictionary
        {
            get
            {
                return this._dynamicContext;
            }
        }

        #endregion

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (var keyValuePair in this._dynamicContext)
            {
                info.AddValue(keyValuePair.Key, keyValuePair.Value);
            }
        }
    }
}
