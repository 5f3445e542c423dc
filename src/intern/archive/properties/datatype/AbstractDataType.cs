/*
 * Base for data types that stores an id and a parent CustomDataType. Every other operation returns
 * null, does nothing or reports CUSTOM until a subclass overrides it.
 */
using System;

namespace seldelio.sm3.intern.archive.properties.datatype {
    /// <summary>
    /// Handle common functions for all IDataTypes
    /// </summary>
    public abstract class AbstractDataType:IDataType {

        private System.String m_id;

        /// <summary>
        /// Stays null until setParent is called, so getParent returns null before then.
        /// </summary>
        private CustomDataType m_parent;

        public AbstractDataType(System.String id)
        {
            m_id = id;
        }

        /// <seealso cref="IDataType.getID">
        /// </seealso>
        public virtual System.String getID()
        {
            return m_id;
        }

        /// <seealso cref="IDataType.getParent">
        /// </seealso>
        public virtual CustomDataType getParent()
        {
            return m_parent;
        }

        /// <summary>
        /// Only subclasses and code in the same assembly can attach a parent.
        /// </summary>
        protected internal void setParent(CustomDataType parent)
        {
            m_parent = parent;
        }

        public virtual AliasTable getAliasTable()
        {
            return null;
        }

        public virtual System.Object getDefaultValue()
        {
            return null;
        }

        /// <summary>
        /// Returns null for any input unless a subclass overrides it.
        /// </summary>
        public virtual System.Object parse(System.String value)
        {
            return null;
        }

        /// <summary>
        /// Accepts every value without throwing unless overridden.
        /// </summary>
        public virtual void verifyValue(System.Object value)
        {
        }

        public virtual System.String getDelimiter()
        {
            return null;
        }

        public virtual void setDelimiter(System.String delimiter)
        {
        }

        /// <summary>
        /// Reports CUSTOM unless a subclass overrides it.
        /// </summary>
        public virtual DataType getType()
        {
            return DataType.CUSTOM;
        }
    }
}
