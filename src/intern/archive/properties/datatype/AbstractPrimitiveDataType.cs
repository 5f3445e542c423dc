using System;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    /// <summary>
    /// This is the base for single-value types. It holds an optional default that is validated
    /// before use.
    /// </summary>
    public abstract class AbstractPrimitiveDataType : AbstractDataType, IPrimitiveDataType
    {
        private AliasTable m_aliasTable;
        private System.Object m_defaultValue;

        public AbstractPrimitiveDataType(System.String id) : base(id)
        {
        }

        public void setAliasTable(AliasTable aliasTable)
        {
            m_aliasTable = aliasTable;
        }

        override public AliasTable getAliasTable()
        {
            return m_aliasTable;
        }

        public override void verifyValue(System.Object value)
        {
        }

        /// <summary>
        /// A value that fails verification is accepted only if it is text that parse can convert.
        /// Parse errors propagate to the caller.
        /// </summary>
        virtual public void setDefaultValue(System.Object defaultValue)
        {
            try
            {
                verifyValue(defaultValue);
                m_defaultValue = defaultValue;
            }
            catch (System.ArgumentException ae)
            {
                if (defaultValue is System.String)
                {
                    // try parsing
                    m_defaultValue = parse((System.String)defaultValue);
                }
                else
                {
                    throw ae;
                }
            }
        }

        public override System.Object getDefaultValue()
        {
            // The default is computed lazily. If the computed value fails verification, the field
            // stays null and the computation is retried on each call.
            if (m_defaultValue == null)
            {
                System.Object d = computeDefaultValue();
                try
                {
                    verifyValue(d);
                    m_defaultValue = d;
                }
                catch (System.ArgumentException)
                {
                }
            }
            return m_defaultValue;
        }

        /// <summary>
        /// computes the default value automatically. This should be left for continued use.
        /// It is used whenever no vaild default value could be found set in a type or datatype
        /// </summary>
        /// <returns>
        /// null if no reasonable value can be returned.
        /// </returns>
        protected internal abstract System.Object computeDefaultValue();

        public abstract override System.Object parse(System.String value);
    }
}
