/*
 * Pairs a setting value with a type tag, such as the one DynamicXml reads from a setting's type
 * attribute. It is serializable so BinaryFormatter can store dictionaries of these, and equality
 * and hashing cover both parts, so two values are equal only when both value and type match.
 */
namespace NVIDIA.Settings.ConfigurationProvider.Oem.Configuration
{
    using System;

    /// <summary>
    /// Have configuration settled .
    /// </summary>
    [Serializable]
    internal sealed class OemConfigValue
    {
        /// <summary>
        /// Gets the value
        /// </summary>
        public object Value { get; internal set; }

        /// <summary>
        /// Gets the type of the settings.
        /// </summary>
        public string Type { get; private set; }

        public OemConfigValue(object value, string type = null)
        {
            Value = value;
            // A null type becomes empty, so new OemConfigValue(false) equals new
            // OemConfigValue(false, "").
            Type = type ?? string.Empty;
        }

        public override int GetHashCode()
        {
            // Unchecked lets the multiply wrap on overflow instead of throwing in a checked build.
            unchecked
            {
                return ((Value != null ? Value.GetHashCode() : 0) * 397) ^ (Type != null ? Type.GetHashCode() : 0);
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is OemConfigValue && Equals((OemConfigValue)obj);
        }

        private bool Equals(OemConfigValue other)
        {
            // object.Equals handles a null Value, and boxed values compare by content: two boxed
            // true values are equal.
            return object.Equals(Value, other.Value) && string.Equals(Type, other.Type);
        }
    }
}
