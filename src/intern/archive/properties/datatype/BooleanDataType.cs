/*
 * Reads, writes, parses and supplies a default for boolean property values, passing each one
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class BooleanDataType : AbstractPrimitiveDataType
    {
        public BooleanDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.BOOLEAN;
        }

        /// <summary>
        /// Returns null rather than false when the key is absent, so callers can tell a missing
        /// entry from a stored false.
        /// </summary>
        public System.Object getBoolean(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return null;
            bool value = properties.getBoolean(key, false);
            verifyValue(value);
            return value;
        }

        public void setBoolean(bool b, IProperties properties, System.String key)
        {
            verifyValue(b);
            properties.putBoolean(key, b);
        }

        /// <summary>
        /// Offers false first and true only if false fails verification; returns null if neither
        /// passes.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                verifyValue(false);
                return false;
            }
            catch (System.ArgumentException)
            {
            }
            try
            {
                verifyValue(true);
                return true;
            }
            catch (System.ArgumentException)
            {
            }
            return null;
        }

        /// <summary>
        /// Boolean.Parse accepts true or false in any letter case. Other text surfaces as
        /// ArgumentException carrying the FormatException.
        /// </summary>
        public override System.Object parse(System.String value)
        {
            try
            {
                bool b = System.Boolean.Parse(value);
                verifyValue(b);
                return b;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
