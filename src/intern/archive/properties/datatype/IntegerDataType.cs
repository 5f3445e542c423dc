/*
 * Reads, writes, parses and supplies a default for 32-bit integer properties, passing each value
 * through verifyValue.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class IntegerDataType : AbstractPrimitiveDataType
    {
        public IntegerDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.INTEGER;
        }

        /// <summary>
        /// An absent key returns 0, the same as a stored 0.
        /// </summary>
        public System.Int32 getInteger(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Int32)0;
            System.Int32 value = properties.getInt(key, (System.Int32)0);
            verifyValue(value);
            return value;
        }

        public void setInteger(System.Int32 i, IProperties properties, System.String key)
        {
            verifyValue(i);
            properties.putInt(key, i);
        }

        /// <summary>
        /// Offers 0 if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Int32 x = 0;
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
                System.Int32 i;
                try
                {
                    // This uses the current culture with no format provider. Only FormatException
                    // leads to the hex attempt, so an overflowing decimal raises
                    // OverflowException.
                    i = System.Int32.Parse(value);
                }
                catch (System.FormatException)
                {
                    // try parsing hexa decimal
                    if (value.StartsWith("0x"))
                        value = value.Substring(2);
                    // Base-16 conversion reads up to eight digits as two's complement, so "0x10"
                    // gives 16 and "FFFFFFFF" gives -1.
                    i = System.Convert.ToInt32(value, 16);
                }
                verifyValue(i);
                return i;
            }
            catch (System.FormatException fe)
            {
                throw new System.ArgumentException(fe.Message, fe);
            }
        }
    }
}
