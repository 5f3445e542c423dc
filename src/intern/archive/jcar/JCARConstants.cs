/*
 * Holds the string keys and values that JCAR5Archive.initArchive and initEncryption look up in the
 * caller's nested properties.
 */
using seldelio.sm3.intern.archive.properties.datatype;
using ILOG.J2CsMapping.Text;
using System;

namespace seldelio.sm3.intern.archive.jcar
{
    /// <summary>
    /// Nested constants of <tt>Archive</tt>.
    /// </summary>
    public class JCARConstants
    {
        public static readonly string STR_PROPERTY_KEY_COMMAND = "command";

        public static readonly string STR_PROPERTY_KEY_VERSION = "version";
        public static readonly string STR_PROPERTY_VALUE_VERSION_3 = "3";
        public static readonly string STR_PROPERTY_VALUE_VERSION_4 = "4";
        public static readonly string STR_PROPERTY_VALUE_VERSION_5 = "5";

        // Values for JCARArchiver compression...........................
        public static readonly string STR_PROPERTY_NODE_COMPRESSION = "compression";
        // compression
        public static readonly string STR_PROPERTY_KEY_COMPRESSION_MODE = "mode";
        /// <summary>
        /// With none, entries stay uncompressed; ucl sets the compress flag; any other mode string
        /// makes initArchive throw.
        /// </summary>
        public static readonly string STR_PROPERTY_VALUE_COMPRESSION_MODE_NONE = "none";
        public static readonly string STR_PROPERTY_VALUE_COMPRESSION_MODE_UCL = "ucl";

        // Values for JCARArchiver encryption...........................
        public static readonly string STR_PROPERTY_NODE_ENCRYPTION = "encryption";
        /// <summary>
        /// Same text as the compression mode key; the two are told apart only by the node they are
        /// read from.
        /// </summary>
        public static readonly string STR_PROPERTY_KEY_ENCRYPTION_MODE = "mode";
        public static readonly string STR_PROPERTY_VALUE_ENCRYPTION_MODE_NONE = "none";
        /// <summary>
        /// With xtea-offset, the key list must hold four strings, each 0x-prefixed hex or decimal.
        /// </summary>
        public static readonly string STR_PROPERTY_VALUE_ENCRYPTION_MODE_XTEAOFFSET = "xtea-offset";
        public static readonly string STR_PROPERTY_KEY_ENCRYPTION_KEY = "key";


        // Values for JCARArchiver TLV properties...........................
        public static readonly string STR_PROPERTY_NODE_PROPERTIES = "tlv";
        /// <summary>
        /// Listed with TLV properties, but initArchive reads it from the compression node;
        /// non-DateTime values fall back to the current time.
        /// </summary>
        public static readonly string STR_PROPERTY_KEY_CREATIONDATE = "creationdate";
        // default ignored directories
        public static readonly String[] DEFAULT_DIRECTORY_IGNORE_LIST = new string[] { ".svn", ".cvs" };

        private JCARConstants()
        {
        }
    }
}
