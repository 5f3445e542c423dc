/*
 * Declares a tree-shaped property store that is also a string-keyed dictionary of objects. Beyond
 * that, it offers path lookup of child nodes and getters that take a fallback value. It also has
 * typed setters, bulk copies from other nodes or string maps, and conversion to bytes.
 */
using System;
using System.Collections.Generic;

namespace seldelio.sm3.intern.archive.properties
{
    /// <summary>
    /// A tree of string-keyed values: each node holds its own entries and named child nodes,
    /// reached by a path such as "tlv" or "compression/mode".
    /// </summary>
    public interface IProperties : IDictionary<string, object>
    {
        IProperties getProperties(String path);

        /// <summary>
        /// Differs from the one-argument lookup only by naming the characters that separate path
        /// parts.
        /// </summary>
        IProperties getProperties(String path, String separatorChars);

        String[] getChildrenNames();

        String get(String key, String def);

        bool getBoolean(String key, bool def);

        byte getByte(String key, byte def);

        short getShort(String key, short def);

        int getInt(String key, int def);

        long getLong(String key, long def);

        float getFloat(String key, float def);

        double getDouble(String key, double def);

        IList<string> getList(String key, IList<string> def);

        void put(String key, String value);

        void putBoolean(String key, bool value);

        void putByte(String key, byte value);

        void putShort(String key, short value);

        void putInt(String key, int value);

        void putLong(String key, long value);

        void putFloat(String key, float value);

        void putDouble(String key, double value);

        void putList(String key, IList<string> value);

        void putAll(IProperties properties);

        /// <summary>
        /// Copies plain string pairs, unlike the overloads that take another properties node.
        /// </summary>
        void putAll(Dictionary<string, string> properties);

        /// <summary>
        /// The filter's accept method decides, key by key, which entries are copied.
        /// </summary>
        void putAll(IProperties properties, IKeyFilter keyFilter);

        byte[] toBytes();
    }
}
