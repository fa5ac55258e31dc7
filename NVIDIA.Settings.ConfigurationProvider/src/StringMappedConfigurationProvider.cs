/*
 * Maps property names to read and write delegates that a subclass registers in the two
 * dictionaries. Read and Write look up the delegate for a name. A false result from the delegate
 * becomes InvalidOperationException, and an unknown name becomes KeyNotFoundException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace NVIDIA.Settings.ConfigurationProvider
{
    public abstract class StringMappedConfigurationProvider : IConfigurationProvider
    {
        protected readonly IDictionary<string, ReadConfigValue> ReadFunctionDictionary =
            new Dictionary<string, ReadConfigValue>();

        protected readonly IDictionary<string, WriteConfigValue> WriteFunctionDictionary =
            new Dictionary<string, WriteConfigValue>();

        /// <summary>
        /// Only the read map is consulted, so a property can be readable yet throw
        /// KeyNotFoundException on Write when it has no write delegate.
        /// </summary>
        public bool Contains(string propertyName)
        {
            return ReadFunctionDictionary.ContainsKey(propertyName);
        }

        public object Read(string propertyName)
        {
            if (ReadFunctionDictionary.ContainsKey(propertyName))
            {
                var readConfigValue = ReadFunctionDictionary[propertyName];

                object value;

                // The delegate reports success through its return value and hands the read value
                // out through value.
                if (readConfigValue(propertyName, out value))
                {
                    return value;
                }

                throw new InvalidOperationException("Failed to read value from provider");
            }

            throw new KeyNotFoundException("Given property name is not provided by any configuration providers");
        }

        public void Write(string propertyName, object value)
        {
            if (WriteFunctionDictionary.ContainsKey(propertyName))
            {
                var writeConfigValue = WriteFunctionDictionary[propertyName];

                if (writeConfigValue(propertyName, value))
                {
                    return;
                }

                throw new InvalidOperationException("Failed to write value to provider");
            }

            throw new KeyNotFoundException("Given property name is not provided by any configuration providers");
        }

        public int Level { get; protected set; }

        /// <summary>
        /// Level defaults to 0 when no level is given.
        /// </summary>
        protected StringMappedConfigurationProvider(int level = 0)
        {
            Level = level;
        }
    }
}
