using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.intern;
using ILOG.J2CsMapping.Collections;
using ILOG.J2CsMapping.Text;
using ILOG.J2CsMapping.Util;


namespace seldelio.sm3.intern.archive.properties.intern {

	/// <summary>
	/// A map (hash table) that has keys and corresponding values, where the key is always a  <seealso cref="String" /> 
	/// and the value is either a <seealso cref="Object" /> or a list of <seealso cref="Object" />.
	/// <p />
	/// 
	/// This class additionally provides functionality to organize properties in a hierarchy of nodes,
	/// where each node is represented by an instance of this class.  In this way
	/// it provides a tree structure, that can be used eg. to organize properties for a file structure.
	/// Accordingly, each properties instance has a name and keeps track of its parent and sub property nodes:<br>
	/// The parent property node is accessible by the <seealso cref="#getParent()" /> method.<br>
	/// The sub property nodes are accessible by the <seealso cref="#getProperties(String)" /> method,
	/// and additionally by the <seealso cref="#exists(String)" /> method for check purposes.
	/// 
	/// </summary>
	/// <seealso cref="IProperties" />
	[Serializable]
	public class Properties : System.Collections.Generic.Dictionary<string, object>, IProperties {

		private const long serialVersionUID = 1L;
		private const String HEX_PREFIX = "0x";

		private const String DEFAULT_SEPARATOR_CHARS = @"\/";
		private const String ROOT_NAME = "/";

		/// <summary>
		/// Child nodes of this node. Every access locks the list, including access from a child's
		/// setParent.
		/// </summary>
		private IList<Properties> m_subPropertyList;

		private Properties m_parent;
		private String m_name;

		/// <summary>
		/// Constructs an empty instance with no sub properties nodes.
		/// </summary>
		public Properties() {
			m_subPropertyList = new List<Properties>();
			m_name = ROOT_NAME;
		}

		/// <summary>
		/// Detaches this node from its parent, then clears every child recursively.
		/// </summary>
		public void clear() {
			Clear();
			setParent(null, null);
			IList<Properties> subs = m_subPropertyList;

			var stepperObject4 = subs;
			System.Threading.Monitor.Enter(stepperObject4);
			try {
				// The loop runs backwards because each child's clear removes that child from this
				// list through setParent.
				for (var n = m_subPropertyList.Count - 1; n >= 0; n--) {
					m_subPropertyList[n].clear();
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject4);
			}
		}

		/// <summary>
		/// A Properties argument detaches that child node. Any other key must be a String and
		/// removes a dictionary entry; a key of any other type throws InvalidCastException.
		/// </summary>
		public Object Remove(Object key) {
			if (key is Properties) {
				IList<Properties> subs = m_subPropertyList;

				var stepperObject5 = subs;
				System.Threading.Monitor.Enter(stepperObject5);
				try {
					if (m_subPropertyList.Remove((Properties) key)) {
						return (Properties) key;
					}
					return null;
				}
				finally {
					System.Threading.Monitor.Exit(stepperObject5);
				}
			}
			else {
				return base.Remove((String) key);
			}
		}

		/// <summary>
		/// Returns whether or not the properties node accessible by the specified
		/// path exists.
		/// </summary>
		/// <param name="path"> the path based on this node, treated as absolute,
		///         if it begins with the correct separator char </param>
		/// <returns> <code>true</code> if the node exists,
		///         or <code>false</code> if it doesn't exist or
		///         the node with the specified path doesn't
		///         contain any property at all </returns>
		public virtual bool exists(String path) {
			return exists(path, DEFAULT_SEPARATOR_CHARS);
		}

		/// <summary>
		/// A null separatorChars treats the whole path as a single child name. A null path, or a
		/// path with no tokens, counts as existing.
		/// </summary>
		public virtual bool exists(String path, String separatorChars) {
			if (path == null)
				return true;
			String pathToken;

			StringTokenizer st = null;
			if (separatorChars == null) {
				pathToken = path;
			} else {
				st = new StringTokenizer(path, separatorChars);
				if (!st.HasMoreTokens())
					return true;
				pathToken = st.NextToken();
			}
			
			IList<Properties> subs = m_subPropertyList;

			var stepperObject6 = subs;
			System.Threading.Monitor.Enter(stepperObject6);
			try {
				foreach (var sub in m_subPropertyList) {
					if (sub.getName().Equals(pathToken)) {
						if (st != null && st.HasMoreTokens()) {
							// The remaining path starts just after the first occurrence of the
							// token plus one separator. For "a/b/c", token "a" leaves "b/c".
							int startIdx = path.IndexOf(pathToken) + pathToken.Length + 1;
							return sub.exists(path.Substring(startIdx), separatorChars);
						}
						return true;
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject6);
			}
			return false;
		}

		/// <summary>
		/// Returns whether or not this node is empty, i.e. it and its sub nodes 
		/// doesn't contain any properties at all.
		/// </summary>
		/// <returns> <code>true</code> if this node is empty, otherwise <code>false</code>. </returns>
		public bool IsEmpty() {
			if (Count != 0)
				return false;

			IList<Properties> subs = m_subPropertyList;

			var stepperObject7 = subs;
			System.Threading.Monitor.Enter(stepperObject7);
			try {
				foreach (var sub in m_subPropertyList) {
					if (!sub.IsEmpty())
						return false;
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject7);
			}
			return true;
		}

		/// <summary>
		/// Rewires the node into its new parent's child list. It does nothing when the parent is
		/// unchanged, and a null parent makes this a root named "/".
		/// </summary>
		private void setParent(Properties parent, String name) {
			if (parent == m_parent)
				return;         
			if (m_parent != null)
			{

				var stepperObject8 = m_parent.m_subPropertyList;
				System.Threading.Monitor.Enter(stepperObject8);
				try {
					// The node must be taken out of the old parent's list before it is added to
					// the new one, or it would appear under both parents.
					m_parent.m_subPropertyList.Remove(this);
				}
				finally {
					System.Threading.Monitor.Exit(stepperObject8);
				}
				m_parent = null;
				m_name = ROOT_NAME;
			}
			if (parent != null) {

				var stepperObject9 = parent.m_subPropertyList;
				System.Threading.Monitor.Enter(stepperObject9);
				try {
					parent.m_subPropertyList.Add(this);
				}
				finally {
					System.Threading.Monitor.Exit(stepperObject9);
				}
				m_parent = parent;
				m_name = name;
			}
		}

		/// <summary>
		/// Returns the parent properties node of this instance.
		/// <p />
		/// For root properties nodes <code>null</code> will be returned. 
		/// </summary>
		/// <returns> the parent properties node of this instance. </returns>
		public virtual IProperties getParent() {
			return m_parent;
		}

		/// <summary>
		/// Returns the associated root parent of this instance,
		/// or this instance itself if it refers to itself.
		/// </summary>
		/// <returns> the root parent </returns>
		public virtual IProperties getRootParent() {
			if (m_parent == null)
				return this;
            return m_parent.getRootParent();
		}

		/// <summary>
		/// Returns the name of this properties node.
		/// </summary>
		/// <returns> the name of this properties node. </returns>
		public virtual String getName() {
			return m_name;
		}

		/// <summary>
		/// Returns the properties node accessible by the specified path.<br>
		/// If the requested node doesn't yield yet, it will be created and 
		/// recorded in this instance.
		/// </summary>
		/// <param name="path"> the path based on this node, treated as absolute, 
		///         if it begins with the correct separator char </param>
		/// <returns> the requested node </returns>
		public virtual IProperties getProperties(String path) {
			return getProperties(path, DEFAULT_SEPARATOR_CHARS);
		}

		/// <summary>
		/// Missing nodes along the path are created and attached, so this method never returns null
		/// and it changes the tree.
		/// </summary>
		public virtual IProperties getProperties(String path, String separatorChars) {
			if (path == null)
				return this;
			String pathToken;

			StringTokenizer st = null;
			if (separatorChars == null) {
				pathToken = path;
			} else {
				st = new StringTokenizer(path, separatorChars);
				if (!st.HasMoreTokens())
					return this;
				pathToken = st.NextToken();
			}
			
			IProperties result;

			IList<Properties> subs = m_subPropertyList;

			var stepperObject10 = subs;
			System.Threading.Monitor.Enter(stepperObject10);
			try {
				foreach (var sub in m_subPropertyList) {
					// Only the first child with a matching name is used; names among siblings are
					// expected to be unique.
					if (sub.getName().Equals(pathToken)) {
						if (st != null && st.HasMoreTokens()) {
							int startIdx = path.IndexOf(pathToken) + pathToken.Length + 1;
							result = sub.getProperties(path.Substring(startIdx), separatorChars);
						}
						else
							result = sub;
						return result;
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject10);
			}
			
			// The new node is created after the lock is released, and setParent then takes the
			// same lock itself.
			var node = new Properties();
			node.setParent(this, pathToken);
			if (st != null && st.HasMoreTokens()) {
				int startIdx = path.IndexOf(pathToken) + pathToken.Length + 1;
				return node.getProperties(path.Substring(startIdx), separatorChars);
			}
			return node;
		}

		/// <summary>
		/// Returns an array of names of all immediate sub properties nodes.
		/// </summary>
		/// <returns> the array of sub properties node names. </returns>
		/// <since>6.0</since>
		public virtual String[] getChildrenNames() {
			String[] names;

			IList<Properties> subs = m_subPropertyList;

			var stepperObject11 = subs;
			System.Threading.Monitor.Enter(stepperObject11);
			try {
				int size = m_subPropertyList.Count;
				names = new String[size];
				for (int i = 0; i < size; i++) {
					Properties sub = m_subPropertyList[i];
					names[i] = sub.getName();
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject11);
			}
			return names;
		}
		
		/// <summary>
		/// Returns the property stored under this key, or the passed default
		/// value if the key cannot be resolved.
		/// </summary>
		/// <param name="key"> the key to resolve </param>
		/// <param name="def"> the default value </param>
		/// <returns> the string value of the property, or the passed default value
		///         if the key is unknown </returns>
		public virtual String get(String key, String def) {
			// List values are joined as "a, b, c". A key mapped to null returns def.
			if (ContainsKey(key)) {
				Object value_Renamed = base[key];
				if (value_Renamed is IList) {
					IEnumerator i = ((IList) value_Renamed).GetEnumerator();
					StringBuilder list = new StringBuilder();
					// Despite its name, first is true once one element has been written, and from
					// then on a ", " separator is added before each element.
					bool first = false;
					i.Reset();
					while (i.MoveNext()) {
						if (first) {
							list.Append(", ");
						}
						else {
							first = true;
						}
						list.Append(i.Current);
					}
					return list.ToString();
				}
				if (value_Renamed != null) {
					return value_Renamed.ToString();
				}
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as boolean value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the boolean property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual bool getBoolean(String key, bool def) {
			// For a list value only its first element is considered. Strings other than true/1/yes
			// or false/0/no fall back to def.
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is bool) {
					return (bool) value_Renamed;
				}
				if (value_Renamed != null) {
					if ("true".Equals(value_Renamed) || "1".Equals(value_Renamed) || "yes".Equals(value_Renamed)) {
						return true;
					}
					if ("false".Equals(value_Renamed) || "0".Equals(value_Renamed) || "no".Equals(value_Renamed)) {
						return false;
					}
				}
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as byte value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the byte property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual byte getByte(String key, byte def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Byte) {
					return (byte) value_Renamed;
				}
				// Only a value of exactly the target type is returned directly. Any other value is
				// parsed from its text, and unparsable text throws FormatException instead of
				// returning def.
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					return Byte.Parse(value_Renamed.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as short value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the short property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual Int16 getShort(String key, short def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Int16) {
					return (short) value_Renamed;
				}
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					return Int16.Parse(value_Renamed.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as integer value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the integer property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual int getInt(String key, int def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Int32) {
					return (int) value_Renamed;
				}
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					// Unlike the byte, short and floating-point getters, this parse uses the
					// current culture's number format.
					return Int32.Parse(value_Renamed.ToString());
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as long value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the long property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual long getLong(String key, long def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Int64) {
					return (long) value_Renamed;
				}
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					return Int64.Parse(value_Renamed.ToString());
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as float value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the float property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		///         
		public virtual float getFloat(String key, float def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Single) {
					return (float) value_Renamed;
				}
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					return (float) Single.Parse(value_Renamed.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as double value.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the double property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual double getDouble(String key, double def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					value_Renamed = new IteratorAdapter(((IList) value_Renamed).GetEnumerator()).Next();
				}
				if (value_Renamed is Double) {
					return (double) value_Renamed;
				}
				if (value_Renamed != null && !value_Renamed.ToString().Equals("")) {
					return (Double) Double.Parse(value_Renamed.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
				}
				
			}
			return def;
		}

		/// <summary>
		/// Returns the property value associated with <seealso cref="#key" /> as list of string objects.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="def"> the default value </param>
		/// <returns> the list property value associated with the given key,
		///         or the passed default value if the key is unknown </returns>
		public virtual IList<string> getList(String key, IList<string> def) {
			if (ContainsKey(key)) {
				Object value_Renamed = this[key];
				if (value_Renamed is IList) {
					// This inspects the generic arguments of this class's base Dictionary<string,
					// object>, whose first argument is always string. So stored lists are always
					// cast to IList<string>, which fails for lists of other element types.
					System.Type type = this.GetType().BaseType;
                    System.Type[] genericArguments = type.GetGenericArguments();
                    var genericType = genericArguments[0];
					if (genericType.Equals(typeof(string))) {
						return (IList<string>) value_Renamed;
					}
					else {
						List<string> list = new List<string>();
						IList<Object> l = (IList<Object>) value_Renamed;
						foreach (var e in l) {
							list.Add(e.ToString());
						}
						return list;
					}
				}
				else {
					List<string> list = new List<string>();
					// A non-list value is wrapped as a one-element list of its text.
					list.Add(value_Renamed?.ToString());
					return list;
				}
			}
			return def;
		}

		/// <summary>
		/// Stores the specified value in this properties container under the
		/// specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void put(String key, String value_Renamed) {
			// A null value removes the key rather than storing null.
			if (value_Renamed != null) {
				this[key] = value_Renamed;
			}
			else {
				Remove(key);
			}
		}

		/// <summary>
		/// Stores the specified boolean value in this properties container
		/// under the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putBoolean(String key, bool value_Renamed) {
			this[key] = value_Renamed;
		}

		/// <summary>
		/// Stores the specified byte value in this properties container under the
		/// specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putByte(String key, byte value_Renamed) {
			this[key] = value_Renamed;
		}
		
		/// <summary>
		/// Stores the specified short integer value in this properties container
		/// under the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putShort(String key, short value_Renamed) {
			this[key] = value_Renamed;
		}

		/// <summary>
		/// Stores the specified integer value in this properties container under
		/// the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putInt(String key, int value_Renamed) {
			this[key] = value_Renamed;
		}

		/// <summary>
		/// Stores the specified long value in this properties container
		/// under the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putLong(String key, long value_Renamed) {
			this[key] = value_Renamed;
		}
		
		/// <summary>
		/// Stores the specified float value in this properties container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putFloat(String key, float value_Renamed) {
			this[key] = value_Renamed;
		}		
				
		/// <summary>
		/// Stores the specified double value in this properties container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putDouble(String key, double value_Renamed) {
			this[key] = value_Renamed;
		}

		/// <summary>
		/// Stores the specified list value in this properties container under the
		/// specified key.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putList(String key, IList<string> value_Renamed) {
			if (value_Renamed != null) {
				// The list is copied, so later changes to the caller's list do not affect the
				// stored value.
				this[key] = new List<string>(value_Renamed);
			}
			else {
				Remove(key);
			}
		}
		
		/// <summary>
		/// Copies all mappings from the specified properties container into this
		/// container.
		/// </summary>
		/// <param name="properties"> the properties </param>
		public virtual void putAll(IProperties properties) {
			putAll(properties, null);
		}

		/// <summary>
		/// Copies all mappings from the specified properties container into this
		/// container.
		/// </summary>
		/// <param name="properties"> the properties </param>
		public virtual void putAll(Dictionary<string,string> properties) {
			if (properties != null) {
				foreach (var entry in properties) {
			 		put(entry.Key, entry.Value);
			    }
            }
		}

		/// <summary>
		/// Copies only those mappings from the specified properties container into 
		/// this container, whose keys satisfy the specified filter.
		/// </summary>
		/// <param name="properties"> the properties </param>
		/// <param name="keyFilter"> the key filter or <code>null</code> if no filter
		///        is requested </param>
		public virtual void putAll(IProperties properties, IKeyFilter keyFilter) {
			// Entries are copied first and then the child nodes, recursively, with the same key
			// filter applied at every level.
			if (properties != null) {
				foreach (var entry in properties) {
					String key = entry.Key;
                    if (keyFilter == null || keyFilter.accept(key)) {
                        Object value_Renamed = entry.Value;
						if (value_Renamed is IList) {
							System.Type type = this.GetType().BaseType;
                            var btype = type.GetGenericTypeDefinition();
                            if (btype.Equals(typeof(string))) {
								putList(key, (IList<string>) value_Renamed);
							}
							else {
								var list = new List<string>();
								var l = ((IList) value_Renamed);
								foreach (var e in l) {
									list.Add(e.ToString());
								}
								putList(key, list);
							}
						}
                        else {
							// Every non-list value is stored as its text, so typed values come
							// back as strings; a null value throws.
							put(key, value_Renamed.ToString());
						}
					}
				}
				String[] names = properties.getChildrenNames();
				if(names != null) {
					foreach(var name in names) {
						// A null separator makes each child name a single path segment, even if
						// the name contains a slash.
						var node = getProperties(name, null);
						node.putAll(properties.getProperties(name, null), keyFilter);
					}
				}
			}
		}

		/// <summary>
		/// Converts the stored property values according to the data types of 
		/// their property definitions.
		/// </summary>
		/// <param name="propertyDefinitions"> the pool of known property definitions </param>
		public void convertValues(IList<IPropertyDefinition> propertyDefinitions) {

			// Each value is read as text, then replaced by the result of the definition's data
			// type parse. Values that fail to parse keep their text.
			IList<IPropertyDefinition> pdefs = propertyDefinitions;

			var stepperObject0 = pdefs;
			System.Threading.Monitor.Enter(stepperObject0);
			try {
				foreach (var pdef in propertyDefinitions) {
					var key = pdef.getPropertyKey();
					var value_Renamed = get(key, null);

					if (value_Renamed != null) {
                    	var dt = pdef.getDataType();
					   	if (dt is IPrimitiveDataType) {
						   	var pdt = (IPrimitiveDataType) dt;
						   	if (pdt is IPrimitiveListDataType) {
							   	// List values are rebuilt as string lists; element types are not
							   	// converted.
							   	var list = getList(key, null);
							   	putList(key, list);
						   	}
						   	else {
						   		try
						   		{
								   	this[key] = pdt.parse(value_Renamed);
						   		} catch(ArgumentException) {
						   		}
						   	}
						}
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject0);
			}
		}

		/// <summary>
		/// Converts the properties and all their children into a data array.
		/// </summary>
		/// <returns> a data array with all properties of this instance and all its children </returns>
		public virtual byte[] toBytes() {
			MemoryStream @bos = new MemoryStream();
			try {

				var stepperObject1 = this;
				System.Threading.Monitor.Enter(stepperObject1);
				try {
					int size = Count;
					@bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
					@bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
					@bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
					@bos.WriteByte((byte) (size & 0xff));
					
					foreach (var e in this) {
						String key = e.Key;
						byte[] bytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(key);
						size = bytes.Length;
						@bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
						@bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
						@bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
						@bos.WriteByte((byte) (size & 0xff));
						@bos.Write(bytes, 0, bytes.Length);
						var value_Renamed = e.Value;
						if (value_Renamed is IList) {
							var list = (IList) value_Renamed;

							var stepperObject0 = list;
							System.Threading.Monitor.Enter(stepperObject0);
							try {
								// Encoding a list count as -(n+1) keeps it negative even when
								// empty: 0 elements gives -1, and 3 elements gives -4.
								size = - list.Count - 1;
								@bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
								@bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
								@bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
								@bos.WriteByte((byte) (size & 0xff));
	
								foreach (var ov in list) {
									var valueBytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(ov.ToString());
									size = valueBytes.Length;
									@bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
									@bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
									@bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
									@bos.WriteByte((byte) (size & 0xff));
									@bos.Write(valueBytes, 0, valueBytes.Length);
								}
							}
							finally {
								System.Threading.Monitor.Exit(stepperObject0);
							}
						}
						else {
							var valueBytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(get(key, null));
							size = valueBytes.Length;
							@bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
							@bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
							@bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
							@bos.WriteByte((byte) (size & 0xff));
							@bos.Write(valueBytes, 0, valueBytes.Length);
						}
					}
				}
				finally {
					System.Threading.Monitor.Exit(stepperObject1);
				}
			} catch (IOException) {}
			return @bos.ToArray();
		}

		/// <summary>
		/// Indicates whether some other object is equal to this one.
		/// </summary>
		/// <param name="obj"> the reference object with which to compare.
		/// </param>
		/// <returns> <code>true</code> if this object is the same as the obj
		///          argument; <code>false</code> otherwise. </returns>
		/// <since>4.5.0</since>
		public override bool Equals(Object obj) {
			if (obj == this) {
				return true;
			}
			if (!(obj is Properties)) {
				return false;
			}
			Properties eProps = (Properties) obj;
			if (!eProps.getName().Equals(getName())) {
				return false;
			}
			// Entries are compared by content, lists element by element.
			if (Count != eProps.Count || this.Any(e => !eProps.TryGetValue(e.Key, out var v) || !(Object.Equals(e.Value, v)
					|| e.Value is IList l && v is IList m && l.Cast<Object>().SequenceEqual(m.Cast<Object>())))) {
				return false;
			}
			String name;

			IList<Properties> subs = m_subPropertyList;

			var stepperObject0 = subs;
			System.Threading.Monitor.Enter(stepperObject0);
			try {
				foreach (var sub in m_subPropertyList) {
					name = sub.getName();
					if (!eProps.exists(name)) {
						return false;
					}
					// getProperties would create a missing child, so exists is checked before it.
					if (!eProps.getProperties(name).Equals(sub)) {
						return false;
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject0);
			}

			IList<Properties> subs2 = eProps.m_subPropertyList;
			
			var stepperObject1 = subs2;
			System.Threading.Monitor.Enter(stepperObject1);
			try {
				foreach (var sub in eProps.m_subPropertyList) {
					if (!exists(sub.getName())) {
						return false;
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject1);
			}
			return true;
		}

		/// <summary>
		/// Returns the hash code value for this <code>Object</code>.
		/// </summary>
		/// <returns> the hash code value for this <code>Object</code>.
		/// </returns>
		/// <since>4.5.0</since>
		public override int GetHashCode() {
			// The hash uses only this node's name and its parent's name, so it stays stable while
			// entries change.
			int hash = getName().GetHashCode();
			if (m_parent != null) {
				hash ^= m_parent.getName().GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// Returns a string representation of this properties instance.
		/// </summary>
		/// <returns> the string representation </returns>
		/// <since>4.5.0</since>
		public override String ToString() {
			StringBuilder props = new StringBuilder();
			props.Append(base.ToString());
			props.Append(" ");

			IList<Properties> subs = m_subPropertyList;

			var stepperObject0 = subs;
			System.Threading.Monitor.Enter(stepperObject0);
			try {
				foreach (var sub in m_subPropertyList) {
					props.Append(sub.getName());
					props.Append(" : ");
					props.Append(sub.ToString());
				}
			}
			finally {
				System.Threading.Monitor.Exit(stepperObject0);
			}

			props.Append(" ");
			return props.ToString();
		}
	}
}
