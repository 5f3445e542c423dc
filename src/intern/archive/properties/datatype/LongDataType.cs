/*
 * Reads, writes, parses and supplies a default for 64-bit integer properties, passing each value
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class LongDataType : AbstractPrimitiveDataType
    {
        public LongDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.LONG;
        }

        /// <summary>
        /// A missing key gives 0, which looks the same as a stored 0.
        /// </summary>
        public System.Int64 getLong(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Int64)0;
            System.Int64 value = properties.getLong(key, (System.Int64)0);
            verifyValue(value);
            return value;
        }

        public void setLong(System.Int64 i, IProperties properties, System.String key)
        {
            verifyValue(i);
            properties.putLong(key, i);
        }

        /// <summary>
        /// Offers 0 when verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Int64 x = 0;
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
                System.Int64 l;
                try
                {
                    // This uses the current culture. An overflowing decimal raises
                    // OverflowException, which skips the hex attempt and is not caught.
                    l = System.Int64.Parse(value);
                }
                catch (System.FormatException)
                {
                    // try parsing hexa decimal
                    if (value.StartsWith("0x"))
                        value = value.Substring(2);
                    // HexNumber parsing reads the digits as two's complement, so "FF" gives 255
                    // and sixteen F digits give -1; a leading "0X" is not stripped and fails.
                    l = System.Int64.Parse(value, System.Globalization.NumberStyles.HexNumber);
                }
                verifyValue(l);
                return l;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
