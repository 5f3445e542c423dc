/*
 * Reads, writes, parses and supplies a default for byte property values, each passed through
 * verifyValue before it is returned or stored.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class ByteDataType : AbstractPrimitiveDataType
    {
        public ByteDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.BYTE;
        }

        /// <summary>
        /// An absent key yields 0, which looks the same as a stored 0.
        /// </summary>
        public System.Byte getByte(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Byte)0;
            System.Byte value = properties.getByte(key, (System.Byte)0);
            verifyValue(value);
            return value;
        }

        public void setByte(System.Byte b, IProperties properties, System.String key)
        {
            verifyValue(b);
            properties.putByte(key, b);
        }

        /// <summary>
        /// Offers 0 if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Byte x = 0;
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
                System.Byte b;
                try
                {
                    // Decimal is tried first. Numbers above 255, such as "300", raise
                    // OverflowException, which is not caught here and skips the hex attempt.
                    b = System.Byte.Parse(value, ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
                }
                catch (System.FormatException)
                {
                    // try parsing hexa decimal
                    if (value.StartsWith("0x"))
                        value = value.Substring(2);
                    // On FormatException the text is read as hex after a lowercase 0x prefix is
                    // stripped, so "0x1F" and "1F" give 31 while "0X1F" still fails and becomes
                    // ArgumentException.
                    b = System.Byte.Parse(value, System.Globalization.NumberStyles.HexNumber);
                }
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
