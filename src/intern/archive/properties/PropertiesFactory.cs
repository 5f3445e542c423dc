using System;
using System.Collections.Generic;
using System.Linq;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.datatype;
using seldelio.sm3.intern.archive.properties.intern;
using ILOG.J2CsMapping.Text;
using ILOG.J2CsMapping.Util;


namespace seldelio.sm3.intern.archive.properties {
    /// <summary>
    /// Factory to create new instances of properties, eg. for loading from files
    /// or for obtaining working copies from other properties exemplars.
    /// </summary>
    /// <since>6.0</since>
    public class PropertiesFactory {

        private const String STR_MISSING_ENTRY_COUNT = "Missing entry count!";
        private const String STR_WRONG_ENTRY_COUNT = "Wrong entry count: ";
        private const String STR_MISSING_ENTRY_KEY_LENGTH = "Missing entry key length, entry index: ";
        private const String STR_WRONG_ENTRY_KEY_LENGTH = "Wrong entry key length: {0}, entry index: {1}";
        private const String STR_MISSING_ENTRY_VALUE_LENGTH = "Missing entry value length for key: ";
        private const String STR_MISSING_ENTRY_LIST_VALUE_LENGTH = "Missing entry list value length for key: {0}, index: {1}";
        private const String STR_WRONG_ENTRY_LIST_VALUE_LENGTH = "Missing entry list value length for key: {0}, key: {1}, index: {2}";

        /// <summary>
        /// Returns a new instance of properties with empty content.
        /// </summary>
        /// <returns> the new empty instance </returns>
        /// <seealso cref="#createFromProperties(IProperties) "/>
        /// <seealso cref="#createFromData(byte[])"/>
        public static IProperties createEmpty() {
            return new Properties();
        }

        /// <summary>
        /// Returns a new instance with the all mappings copied from the 
        /// specified properties exemplar.
        /// </summary>
        /// <param name="properties"> the properties to copy </param>
        /// <returns> the new instance with the copied content </returns>
        /// <seealso cref="#createEmpty()" />
        /// <seealso cref="#createFromProperties(IProperties, IKeyFilter) "/>
        /// <seealso cref="#createFromData(byte[])"/>
        public static IProperties createFromProperties(IProperties properties) {
            IProperties result = new Properties();
            if (properties != null) {

                System.Threading.Monitor.Enter(properties);

                try {
                    result.putAll(properties);
                }
                finally {
                    System.Threading.Monitor.Exit(properties);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Returns a new instance with those mappings copied from the specified
        /// properties exemplar, whose keys match the specified filter.
        /// </summary>
        /// <param name="properties"> the properties to copy </param>
        /// <param name="keyFilter"> the key filter or <code>null</code> if no filter
        ///        is requested </param>
        /// <returns> the new instance with the copied content </returns>
        /// <seealso cref="#createEmpty()" />
        /// <seealso cref="#createFromProperties(IProperties) "/>
        /// <seealso cref="#createFromData(byte[])"/>
        public static IProperties createFromProperties(IProperties properties, IKeyFilter keyFilter) {
            IProperties result = new Properties();
            if (properties != null) {

                System.Threading.Monitor.Enter(properties);
                try {
                    result.putAll(properties, keyFilter);
                }
                finally {
                    System.Threading.Monitor.Exit(properties);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a new instance with the mappings loaded from the specified 
        /// byte array.
        /// </summary>
        /// <param name="data"> the byte array with encoded properties data </param>
        /// <returns> the new instance with the loaded content </returns>
        /// <exception cref="PropertiesException"> if the data stream format does not match the expected format </exception>
        /// <seealso cref="#createEmpty()" />
        /// <seealso cref="#createFromProperties(IProperties) "/>
        /// <seealso cref="#createFromProperties(IProperties, IKeyFilter) "/>
        public static IProperties createFromData(byte[] data) {
            IProperties result = new Properties();
            int dlength = data.Length;
            if (dlength < 4) {
                throw new PropertiesException(STR_MISSING_ENTRY_COUNT);
            }
            // The first four bytes are a big-endian count, so 00 00 00 02 means two entries. A set
            // top bit makes the count negative, which is rejected.
            int count = ((data[0] & 0xFF) << 24) | ((data[1] & 0xFF) << 16) | ((data[2] & 0xFF) << 8) | (data[3] & 0xFF);
            if (count < 0) {
                throw new PropertiesException(STR_WRONG_ENTRY_COUNT + count);
            }
            int idx = 4;
            for (int i = 0; i < count; i++) {
                if (dlength < idx + 4) {
                    throw new PropertiesException(STR_MISSING_ENTRY_KEY_LENGTH + i);
                }
                int length = ((data[idx++] & 0xFF) << 24) | ((data[idx++] & 0xFF) << 16) | ((data[idx++] & 0xFF) << 8) | (data[idx++] & 0xFF);
                // A key must be non-empty and must fit within the remaining data.
                if (length <= 0 || length > dlength - idx) {
                    throw new PropertiesException(MessageFormat.Format(STR_WRONG_ENTRY_KEY_LENGTH, new object[] { length, i }));
                }
                byte[] kBytes = new byte[length];
                Array.Copy(data, idx, kBytes, 0, length);
                String key = ILOG.J2CsMapping.Util.StringUtil.NewString(kBytes);
                idx += length;
                if (dlength < idx + 4) {
                    throw new PropertiesException(STR_MISSING_ENTRY_VALUE_LENGTH + key);
                }
                length = ((data[idx++] & 0xFF) << 24) | ((data[idx++] & 0xFF) << 16) | ((data[idx++] & 0xFF) << 8) | (data[idx++] & 0xFF);
                // A negative length marks a list of -(length+1) elements, so -1 is an empty list
                // and -4 has three elements.
                if (length < 0) {
                    int l = - length - 1;
                    IList<string> list = new List<string>();
                    for (int j = 0; j < l; j++) {
                        if (dlength < idx + 4) {
                            throw new PropertiesException(MessageFormat.Format(STR_MISSING_ENTRY_LIST_VALUE_LENGTH, new object[] { key, j }));
                        }
                        length = ((data[idx++] & 0xFF) << 24) | ((data[idx++] & 0xFF) << 16) | ((data[idx++] & 0xFF) << 8) | (data[idx++] & 0xFF);
                        // Each list element must be non-empty, although toBytes can write an empty
                        // string; such data fails to load here.
                        if (length <= 0 || length > dlength - idx) {
                            throw new PropertiesException(MessageFormat.Format(STR_WRONG_ENTRY_LIST_VALUE_LENGTH, new object[] { length, key, j }));
                        }
                        byte[] vBytes = new byte[length];
                        Array.Copy(data, idx, vBytes, 0, length);
                        String value = ILOG.J2CsMapping.Util.StringUtil.NewString(vBytes);
                        idx += length;
                        list.Add(value);
                    }
                    result.putList(key, list);
                }
                else {
                    // A plain value may be empty, since a length of 0 is accepted here.
                    if (length > dlength - idx) {
                        throw new PropertiesException(STR_MISSING_ENTRY_VALUE_LENGTH + key);
                    }
                    byte[] vBytes = new byte[length];
                    Array.Copy(data, idx, vBytes, 0, length);
                    String value = ILOG.J2CsMapping.Util.StringUtil.NewString(vBytes);
                    idx += length;
                    result.put(key, value);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an instance of the appropriate data type of the specified value.
        /// </summary>
        /// <param name="value"> the string based value </param>
        /// <param name="propertyDefinition"> the appropriate property definition </param>
        /// <returns> an instance of the appropriate data type of the specified value </returns>
        /// <seealso cref="IPropertyDefinition" />
        /// <since>7.0</since>
        public static Object convertValue(String value, IPropertyDefinition propertyDefinition) {
            IDataType dt = propertyDefinition.getDataType();
            if (dt is IPrimitiveDataType) {
                var pdt = (IPrimitiveDataType)dt;
                AliasTable alias = pdt.getAliasTable();
                if (alias == null) {
                    try {
                        return pdt.parse(value);
                    } catch (ArgumentException /*e*/) {
                        return value;
                    }
                }
                else {
                    Object retValue = null;
                    try {
                        // An alias match takes precedence over parsing the text.
                        retValue = alias.getValue(value);
                        if (retValue != null) {
                            return retValue;
                        }

                        return pdt.parse(value);
                    } catch (ArgumentException /*e*/)
                    {
                        // ignore
                    }

                }
            }
            return value;
        }
   }
}
