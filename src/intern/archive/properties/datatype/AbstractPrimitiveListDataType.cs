/*
 * Adds a split delimiter and element-by-element checking to a primitive data type whose values are
 * lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public abstract class AbstractPrimitiveListDataType : AbstractPrimitiveDataType, IPrimitiveListDataType
    {
        private System.String m_delimiter;

        public AbstractPrimitiveListDataType(System.String id) : base(id)
        {
            // The default is a regular-expression character class that matches a single comma.
            m_delimiter = "[,]";
        }

        override public void setDelimiter(System.String delimiter)
        {
            this.m_delimiter = delimiter;
        }

        override public System.String getDelimiter()
        {
            return m_delimiter;
        }

        /// <summary>
        /// A list is checked as a whole and then element by element through the primitive base
        /// check, with the list locked while it is walked.
        /// </summary>
        public override void verifyValue(System.Object value)
        {
            base.verifyValue(value);
            if (value is IList)
            {
                IList l = (IList)value;
                lock (l)
                {
                    foreach (System.Object o in l)
                    {
                        base.verifyValue(o);
                    }
                }
            }
        }
    }
}
