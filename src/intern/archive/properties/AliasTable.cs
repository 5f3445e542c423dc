/*
 * Maps alias names to values, with every access locked on the one dictionary so concurrent callers
 * see whole updates. setAlias stores or replaces a mapping, getValue looks one up by name, and
 * getAliases scans for all names whose value equals the one given.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace seldelio.sm3.intern.archive.properties
{
    public class AliasTable
    {
        private IDictionary m_aliases;

        public AliasTable()
        {
            m_aliases = new Dictionary<string, System.Object>();
        }

        public void setAlias(System.String alias, System.Object value)
        {
            lock (m_aliases)
            {
                ILOG.J2CsMapping.Collections.Collections.Put(m_aliases, alias, value);
            }
        }

        public System.Object getValue(System.String alias)
        {
            System.Object val;
            lock (m_aliases)
            {
                val = ILOG.J2CsMapping.Collections.Collections.Get(m_aliases, alias);
            }
            return val;
        }

        /// <summary>
        /// The scan is linear in the number of aliases and calls Equals on the argument, so a null
        /// value throws.
        /// </summary>
        public IList getAliases(System.Object value)
        {
            IList retVal = new ArrayList();
            lock (m_aliases)
            {
                foreach (System.String currentAlias in new ILOG.J2CsMapping.Collections.ListSet(m_aliases.Keys))
                {
                    if (value.Equals(ILOG.J2CsMapping.Collections.Collections.Get(m_aliases, currentAlias)))
                    {
                        ILOG.J2CsMapping.Collections.Collections.Add(retVal, currentAlias);
                    }
                }
            }
            return retVal;
        }
    }
}
