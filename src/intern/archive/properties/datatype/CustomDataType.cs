/*
 * Describes a composite property type: a node that holds child data types, each known by its ID,
 * and whose values are IProperties with one entry per child. Children are linked both ways: adding
 * a child detaches it from any earlier parent and makes this node its parent. Verification walks
 * the children recursively, and the default value is assembled from the children's defaults and
 * then cached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using seldelio.sm3.intern.archive.properties.type;
using seldelio.sm3.intern.archive.properties;

namespace seldelio.sm3.intern.archive.properties.datatype
{
    public class CustomDataType : AbstractDataType
    {
        private const System.String STR_VALUE_MUST_BE_INSTANCE_OF_IPROPERTIES = "The value must be an instance of IProperties: ";

        private const System.String STR_CHILD_VALUE_NOT_FOUND = "Child value not found: ";

        /// <summary>
        /// Each method that reads or changes it locks on the list itself, except getChildren, which
        /// hands out the live list.
        /// </summary>
        private System.Collections.Generic.List<IDataType> m_children;

        private IProperties m_defaultValue;

        public CustomDataType(System.String id) : base(id)
        {
            m_children = new System.Collections.Generic.List<IDataType>();
        }

        public override DataType getType()
        {
            return DataType.CUSTOM;
        }

        public System.Collections.Generic.IList<IDataType> getChildren()
        {
            return m_children;
        }

        /// <summary>
        /// Re-adding a child of this node does nothing; a child of another node is removed there
        /// first, so after this call it belongs only to this node.
        /// </summary>
        public void addChildDataType(AbstractDataType dataType)
        {
            CustomDataType p = dataType.getParent();
            if (p != null)
            {
                if (p == this)
                {
                    return;
                }
                else
                {
                    p.removeChildDataType(dataType);
                }
            }
            lock (m_children)
            {
                ILOG.J2CsMapping.Collections.Collections.Add(m_children, dataType);
                dataType.setParent(this);
            }
        }

        public void removeChildDataType(AbstractDataType dataType)
        {
            lock (m_children)
            {
                // The parent link is cleared only if the child was actually in this list.
                if (ILOG.J2CsMapping.Collections.Collections.Remove(m_children, dataType))
                {
                    dataType.setParent(null);
                }
            }
        }

        /// <summary>
        /// An invalid value throws ArgumentException and leaves the previous default in place.
        /// </summary>
        public void setDefaultValue(IProperties defaultValue)
        {
            verifyValue(defaultValue);
            m_defaultValue = defaultValue;
        }

        public override System.Object getDefaultValue()
        {
            if (m_defaultValue == null)
            {
                // Built whole before it is published, so another caller never sees it half built.
                IProperties defaultValue = PropertiesFactory.createEmpty();
                lock (m_children)
                {
                    foreach (IDataType child in m_children)
                    {
                        System.Object d = child.getDefaultValue();
                        // A nested custom child's default is copied into a sub-properties entry
                        // under its ID; every other child's default is added directly, even when
                        // it is null.
                        if (child is CustomDataType && d is IProperties)
                        {
                            IProperties nP = defaultValue.getProperties(child.getID());
                            nP.putAll((IProperties)d);
                        }
                        else
                        {
                            defaultValue.Add(child.getID(), d);
                        }
                    }
                }
                // Cached once built, so children added afterwards are not reflected in it.
                m_defaultValue = defaultValue;
            }
            return m_defaultValue;
        }

        /// <summary>
        /// Throws unless the value is IProperties and each child ID maps to a non-null value that
        /// the child itself accepts; extra keys are not checked.
        /// </summary>
        public override void verifyValue(System.Object value)
        {
            if (!(value is IProperties))
            {
                throw new System.ArgumentException(STR_VALUE_MUST_BE_INSTANCE_OF_IPROPERTIES + value);
            }
            IProperties p = (IProperties)value;

            lock (m_children)
            {
                foreach (IDataType child in m_children)
                {
                    System.Object v = p.get(child.getID(), null);
                    if (v == null)
                    {
                        throw new System.ArgumentException(STR_CHILD_VALUE_NOT_FOUND + child.getID());
                    }
                    child.verifyValue(v);
                }
            }
        }
    }
}
