/*
 * Reads, writes, parses and supplies a default for string property values, passing each one
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.datatype;


namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class StringDataType : AbstractPrimitiveDataType
    {
        public StringDataType(System.String id)
            : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.STRING;
        }

        /// <summary>
        /// Returns null when the key is absent, so a missing entry is told apart from an empty
        /// string.
        /// </summary>
        public System.String getString(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return null;
            System.String str = properties.get(key, null);
            verifyValue(str);
            return str;
        }

        public void setString(System.String s, IProperties properties, System.String key)
        {
            verifyValue(s);
            properties.put(key, s);
        }

        /// <summary>
        /// Offers the empty string if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.String s = System.String.Empty;
                verifyValue(s);
                return s;
            }
            catch (System.ArgumentException)
            {
            }
            return null;
        }

        /// <summary>
        /// No conversion takes place: the text is verified and returned unchanged.
        /// </summary>
        public override System.Object parse(System.String value)
        {
            verifyValue(value);
            return value;
        }
    }
}
