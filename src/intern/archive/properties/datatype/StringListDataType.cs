/*
 * Handles properties whose values are lists of strings; when parsing, it splits text on the
 * inherited regular-expression delimiter and verifies the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;
namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class StringListDataType : AbstractPrimitiveListDataType
    {
        private const System.String STR_NOT_A_LIST = "Not a list: ";

        public StringListDataType(System.String id) : base(id)
        {
        }

        public override DataType getType()
        {
            return DataType.STRING_LIST;
        }

        /// <summary>
        /// Returns null when the key is absent; otherwise the stored list is verified and returned
        /// as it is.
        /// </summary>
        public System.Collections.Generic.IList<System.String> getStringList(IProperties properties, System.String key)
        {
            if (!properties.ContainsKey(key))
                return null;
            System.Collections.Generic.IList<string> sl = properties.getList(key, null);
            verifyValue(sl);
            return sl;
        }

        public void setStringList(System.Collections.Generic.IList<System.String> sl, IProperties properties, System.String key)
        {
            verifyValue(sl);
            properties.putList(key, sl);
        }

        /// <summary>
        /// Offers an empty list if verification accepts it, otherwise null.
        /// </summary>
        protected internal override System.Object computeDefaultValue()
        {
            try
            {
                System.Collections.Generic.IList<System.String> sl = new System.Collections.Generic.List<System.String>();
                verifyValue(sl);
                return sl;
            }
            catch (System.ArgumentException)
            {
            }
            return null;
        }

        public override System.Object parse(System.String value)
        {
            // A null text is rejected as ArgumentException before any split.
            if (value == null)
            {
                throw new System.ArgumentException(STR_NOT_A_LIST + value);
            }
            // With the default delimiter, "a,b,c" yields "a", "b" and "c". Spaces next to commas
            // stay in the elements, so "a, b" yields "a" and " b".
            System.String[] split = ILOG.J2CsMapping.Text.RegExUtil.Split(value, getDelimiter());
            IList<string> l = new System.Collections.Generic.List<string>();
            for (int i = 0; i < split.Length; i++)
            {
                l.Add(split[i]);
            }
            verifyValue(l);
            return l;
        }
    }
}
