/*
 * Reads, writes, parses and supplies a default for double property values, passing each one
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class DoubleDataType : AbstractPrimitiveDataType
    {
        public DoubleDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.DOUBLE;
        }

        /// <summary>
        /// An absent key yields 0, which cannot be told apart from a stored 0.
        /// </summary>
        public System.Double getDouble(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Double)0;
            System.Double value = properties.getDouble(key, (System.Double)0);
            verifyValue(value);
            return value;
        }

        public void setDouble(System.Double i, IProperties properties, System.String key)
        {
            verifyValue(i);
            properties.putDouble(key, i);
        }

        /// <summary>
        /// Offers 0 if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Double x = 0d;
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
                System.Double d;
                // Parsing uses the shared number format provider and has no hex fallback.
                // Malformed text becomes ArgumentException wrapping the FormatException.
                d = System.Double.Parse(value, ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
                verifyValue(d);
                return d;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
