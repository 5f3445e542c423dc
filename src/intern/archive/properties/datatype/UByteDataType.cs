/*
 * Handles unsigned byte properties by storing them as ints. Byte arguments to verifyValue and
 * setDefaultValue are widened to Int32 first, so the checks see values 0 to 255 as one numeric
 * type. Parsing and the computed default produce shorts instead.
 */
using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;
namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class UByteDataType : AbstractPrimitiveDataType
    {
        public UByteDataType(System.String id)
            : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.UBYTE;
        }

        public System.Byte getByte(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return (System.Byte)0;
            // The value is read through getInt and verified as an int before it is narrowed to a
            // byte.
            System.Int32 bAsInt = properties.getInt(key, 0);
            verifyValue(bAsInt);
            return (System.Byte)bAsInt;
        }

        public void setByte(System.Byte b, IProperties properties, System.String key)
        {
            // The mask promotes to int without changing a System.Byte value, so 200 stays 200.
            System.Int32 bAsInt = b & 0xFF;
            verifyValue(bAsInt);
            properties.putInt(key, bAsInt);
        }

        public override void verifyValue(System.Object value)
        {
            if (value is System.Byte)
            {
                // Boxed bytes are converted to boxed Int32 here; values of any other type reach
                // the base check unchanged.
                value = (System.Int32)((System.Byte)value & 0xFF);
            }
            base.verifyValue(value);
        }

        public override void setDefaultValue(System.Object defaultValue)
        {
            if (defaultValue is System.Byte)
            {
                defaultValue = (System.Int32)((System.Byte)defaultValue & 0xFF);
            }
            base.setDefaultValue(defaultValue);
        }

        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                // The default offered is a short 0, which verifyValue passes on without widening.
                System.Int16 i = 0;
                verifyValue(i);
                return i;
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
                    // Parsing goes through Int16, so "0xFF" gives 255 and "FFFF" gives -1; each
                    // result reaches verifyValue as a short, not an int.
                    s = System.Int16.Parse(value, ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
                }
                catch (System.FormatException)
                {
                    // try parsing hexa decimal
                    if (value.StartsWith("0x"))
                        value = value.Substring(2);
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
