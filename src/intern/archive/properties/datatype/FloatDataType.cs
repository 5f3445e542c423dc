/*
 * Reads, writes, parses and supplies a default for single-precision float property values, passing
 * each one through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class FloatDataType : AbstractPrimitiveDataType
    {
        public FloatDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.FLOAT;
        }

        /// <summary>
        /// Returns 0 when the key is missing, the same value as a stored zero.
        /// </summary>
        public System.Single getFloat(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Single)0.0f;
            System.Single value = properties.getFloat(key, (System.Single)0);
            verifyValue(value);
            return value;
        }

        public void setFloat(System.Single i, IProperties properties, System.String key)
        {
            verifyValue(i);
            properties.putFloat(key, i);
        }

        /// <summary>
        /// Offers 0 if verification accepts it; null signals that no default passes.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Single x = 0f;
                verifyValue(x);
                return x;
            }
            catch (System.ArgumentException)
            {
            }
            return null;
        }

        public override System.Object parse(System.String value)
        {
            try
            {
                System.Single f;
                // Uses the shared number format provider, with no hex fallback. A FormatException
                // is rewrapped as ArgumentException.
                f = System.Single.Parse(value, ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
                verifyValue(f);
                return f;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
