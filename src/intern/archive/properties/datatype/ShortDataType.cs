/*
 * Reads, writes, parses and supplies a default for 16-bit integer properties, passing each value
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class ShortDataType : AbstractPrimitiveDataType
    {
        public ShortDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.SHORT;
        }

        /// <summary>
        /// When the key is absent the result is 0, which cannot be told apart from a stored 0.
        /// </summary>
        public System.Int16 getShort(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Int16)0;
            System.Int16 s = properties.getShort(key, (System.Int16)0);
            verifyValue(s);
            return s;
        }

        public void setShort(System.Int16 s, IProperties properties, System.String key)
        {
            verifyValue(s);
            properties.putShort(key, s);
        }

        /// <summary>
        /// Offers 0 if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Int16 x = 0;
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
                System.Int16 s;
                try
                {
                    // Decimal parsing uses the shared format provider. An out-of-range number
                    // raises OverflowException, which is not caught and skips the hex attempt.
                    s = System.Int16.Parse(value, ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
                }
                catch (System.FormatException)
                {
                    // try parsing hexa decimal
                    if (value.StartsWith("0x"))
                        value = value.Substring(2);
                    // The hex digits are read as two's complement, so "0x7FFF" gives 32767 and
                    // "FFFF" gives -1.
                    s = System.Int16.Parse(value, System.Globalization.NumberStyles.HexNumber);
                }
                verifyValue(s);
                return s;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
