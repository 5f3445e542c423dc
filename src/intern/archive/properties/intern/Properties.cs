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
			System.Threading.Monitor.Enter(m_subPropertyList);
			try {
				// The loop runs backwards because each child's clear removes that child from this
				// list through setParent.
				for (var n = m_subPropertyList.Count - 1; n >= 0; n--) {
					m_subPropertyList[n].clear();
				}
			}
			finally {
				System.Threading.Monitor.Exit(m_subPropertyList);
			}
		}

		/// <summary>
		/// A Properties argument detaches that child node. Any other key must be a String and
		/// removes a dictionary entry; a key of any other type throws InvalidCastException.
		/// </summary>
		public Object Remove(Object key) {
			if (key is Properties) {
				System.Threading.Monitor.Enter(m_subPropertyList);
				try {
					if (m_subPropertyList.Remove((Properties) key)) {
						return (Properties) key;
					}
					return null;
				}
				finally {
					System.Threading.Monitor.Exit(m_subPropertyList);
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
			
			System.Threading.Monitor.Enter(m_subPropertyList);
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
				System.Threading.Monitor.Exit(m_subPropertyList);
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

			System.Threading.Monitor.Enter(m_subPropertyList);
			try {
				foreach (var sub in m_subPropertyList) {
					if (!sub.IsEmpty())
						return false;
				}
			}
			finally {
				System.Threading.Monitor.Exit(m_subPropertyList);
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

				System.Threading.Monitor.Enter(m_parent.m_subPropertyList);
				try {
					// The node must be taken out of the old parent's list before it is added to
					// the new one, or it would appear under both parents.
					m_parent.m_subPropertyList.Remove(this);
				}
				finally {
					System.Threading.Monitor.Exit(m_parent.m_subPropertyList);
				}
				m_parent = null;
				m_name = ROOT_NAME;
			}
			if (parent != null) {

				System.Threading.Monitor.Enter(parent.m_subPropertyList);
				try {
					parent.m_subPropertyList.Add(this);
				}
				finally {
					System.Threading.Monitor.Exit(parent.m_subPropertyList);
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

			System.Threading.Monitor.Enter(m_subPropertyList);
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
				System.Threading.Monitor.Exit(m_subPropertyList);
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

			System.Threading.Monitor.Enter(m_subPropertyList);
			try {
				int size = m_subPropertyList.Count;
				names = new String[size];
				for (int i = 0; i < size; i++) {
					Properties sub = m_subPropertyList[i];
					names[i] = sub.getName();
				}
			}
			finally {
				System.Threading.Monitor.Exit(m_subPropertyList);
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
				Object value = base[key];
				if (value is IList) {
					IEnumerator i = ((IList) value).GetEnumerator();
					StringBuilder list = new StringBuilder();
					// From the second element on, a ", " separator is added before each element.
					bool written = false;
					i.Reset();
					while (i.MoveNext()) {
						if (written) {
							list.Append(", ");
						}
						else {
							written = true;
						}
						list.Append(i.Current);
					}
					return list.ToString();
				}
				if (value != null) {
					return value.ToString();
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is bool) {
					return (bool) value;
				}
				if (value != null) {
					if ("true".Equals(value) || "1".Equals(value) || "yes".Equals(value)) {
						return true;
					}
					if ("false".Equals(value) || "0".Equals(value) || "no".Equals(value)) {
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Byte) {
					return (byte) value;
				}
				// Only a value of exactly the target type is returned directly. Any other value is
				// parsed from its text, and unparsable text throws FormatException instead of
				// returning def.
				if (value != null && !value.ToString().Equals("")) {
					return Byte.Parse(value.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Int16) {
					return (short) value;
				}
				if (value != null && !value.ToString().Equals("")) {
					return Int16.Parse(value.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Int32) {
					return (int) value;
				}
				if (value != null && !value.ToString().Equals("")) {
					// Unlike the byte, short and floating-point getters, this parse uses the
					// current culture's number format.
					return Int32.Parse(value.ToString());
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Int64) {
					return (long) value;
				}
				if (value != null && !value.ToString().Equals("")) {
					return Int64.Parse(value.ToString());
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Single) {
					return (float) value;
				}
				if (value != null && !value.ToString().Equals("")) {
					return Single.Parse(value.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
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
				Object value = this[key];
				if (value is IList) {
					value = new IteratorAdapter(((IList) value).GetEnumerator()).Next();
				}
				if (value is Double) {
					return (double) value;
				}
				if (value != null && !value.ToString().Equals("")) {
					return Double.Parse(value.ToString(), ILOG.J2CsMapping.Util.NumberFormatProvider.NumberFormat);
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
				Object value = this[key];
				if (value is IList) {
					// This inspects the generic arguments of this class's base Dictionary<string,
					// object>, whose first argument is always string. So stored lists are always
					// cast to IList<string>, which fails for lists of other element types.
					System.Type type = this.GetType().BaseType;
                    System.Type[] genericArguments = type.GetGenericArguments();
                    var genericType = genericArguments[0];
					if (genericType.Equals(typeof(string))) {
						return (IList<string>) value;
					}
					else {
						List<string> list = new List<string>();
						IList<Object> l = (IList<Object>) value;
						foreach (var e in l) {
							list.Add(e.ToString());
						}
						return list;
					}
				}
				else {
					List<string> list = new List<string>();
					// A non-list value is wrapped as a one-element list of its text.
					list.Add(value?.ToString());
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
		public virtual void put(String key, String value) {
			// A null value removes the key rather than storing null.
			if (value != null) {
				this[key] = value;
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
		public virtual void putBoolean(String key, bool value) {
			this[key] = value;
		}

		/// <summary>
		/// Stores the specified byte value in this properties container under the
		/// specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putByte(String key, byte value) {
			this[key] = value;
		}
		
		/// <summary>
		/// Stores the specified short integer value in this properties container
		/// under the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putShort(String key, short value) {
			this[key] = value;
		}

		/// <summary>
		/// Stores the specified integer value in this properties container under
		/// the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putInt(String key, int value) {
			this[key] = value;
		}

		/// <summary>
		/// Stores the specified long value in this properties container
		/// under the specified <seealso cref="#key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putLong(String key, long value) {
			this[key] = value;
		}
		
		/// <summary>
		/// Stores the specified float value in this properties container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putFloat(String key, float value) {
			this[key] = value;
		}		
				
		/// <summary>
		/// Stores the specified double value in this properties container
		/// under the specified <seealso cref="key" />.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putDouble(String key, double value) {
			this[key] = value;
		}

		/// <summary>
		/// Stores the specified list value in this properties container under the
		/// specified key.
		/// </summary>
		/// <param name="key"> the key </param>
		/// <param name="value"> the value </param>
		public virtual void putList(String key, IList<string> value) {
			if (value != null) {
				// The list is copied, so later changes to the caller's list do not affect the
				// stored value.
				this[key] = new List<string>(value);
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
                        Object value = entry.Value;
						if (value is IList) {
							System.Type type = this.GetType().BaseType;
                            var btype = type.GetGenericTypeDefinition();
                            if (btype.Equals(typeof(string))) {
								putList(key, (IList<string>) value);
							}
							else {
								var list = new List<string>();
								var l = ((IList) value);
								foreach (var e in l) {
									list.Add(e.ToString());
								}
								putList(key, list);
							}
						}
                        else {
							// Every non-list value is stored as its text, so typed values come
							// back as strings; a null value throws.
							put(key, value.ToString());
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
			System.Threading.Monitor.Enter(propertyDefinitions);
			try {
				foreach (var pdef in propertyDefinitions) {
					var key = pdef.getPropertyKey();
					var value = get(key, null);

					if (value != null) {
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
								   	this[key] = pdt.parse(value);
						   		} catch(ArgumentException) {
						   		}
						   	}
						}
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(propertyDefinitions);
			}
		}

		/// <summary>
		/// Converts the properties and all their children into a data array.
		/// </summary>
		/// <returns> a data array with all properties of this instance and all its children </returns>
		public virtual byte[] toBytes() {
			MemoryStream bos = new MemoryStream();
			try {

				System.Threading.Monitor.Enter(this);
				try {
					int size = Count;
					bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
					bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
					bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
					bos.WriteByte((byte) (size & 0xff));
					
					foreach (var e in this) {
						String key = e.Key;
						byte[] bytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(key);
						size = bytes.Length;
						bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
						bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
						bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
						bos.WriteByte((byte) (size & 0xff));
						bos.Write(bytes, 0, bytes.Length);
						var value = e.Value;
						if (value is IList) {
							var list = (IList) value;

							System.Threading.Monitor.Enter(list);
							try {
								// Encoding a list count as -(n+1) keeps it negative even when
								// empty: 0 elements gives -1, and 3 elements gives -4.
								size = - list.Count - 1;
								bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
								bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
								bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
								bos.WriteByte((byte) (size & 0xff));
	
								foreach (var ov in list) {
									var valueBytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(ov.ToString());
									size = valueBytes.Length;
									bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
									bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
									bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
									bos.WriteByte((byte) (size & 0xff));
									bos.Write(valueBytes, 0, valueBytes.Length);
								}
							}
							finally {
								System.Threading.Monitor.Exit(list);
							}
						}
						else {
							var valueBytes = ILOG.J2CsMapping.Util.StringUtil.GetBytes(get(key, null));
							size = valueBytes.Length;
							bos.WriteByte((byte) ((int) (((uint) size) >> 24) & 0xff));
							bos.WriteByte((byte) ((int) (((uint) size) >> 16) & 0xff));
							bos.WriteByte((byte) ((int) (((uint) size) >> 8) & 0xff));
							bos.WriteByte((byte) (size & 0xff));
							bos.Write(valueBytes, 0, valueBytes.Length);
						}
					}
				}
				finally {
					System.Threading.Monitor.Exit(this);
				}
			} catch (IOException) {}
			return bos.ToArray();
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

			System.Threading.Monitor.Enter(m_subPropertyList);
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
				System.Threading.Monitor.Exit(m_subPropertyList);
			}

			System.Threading.Monitor.Enter(eProps.m_subPropertyList);
			try {
				foreach (var sub in eProps.m_subPropertyList) {
					if (!exists(sub.getName())) {
						return false;
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(eProps.m_subPropertyList);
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

			System.Threading.Monitor.Enter(m_subPropertyList);
			try {
				foreach (var sub in m_subPropertyList) {
					props.Append(sub.getName());
					props.Append(" : ");
					props.Append(sub.ToString());
				}
			}
			finally {
				System.Threading.Monitor.Exit(m_subPropertyList);
			}

			props.Append(" ");
			return props.ToString();
		}
	}
}
