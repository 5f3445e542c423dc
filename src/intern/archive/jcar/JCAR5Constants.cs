using seldelio.sm3.intern.archive.properties.datatype;
using System;

namespace seldelio.sm3.intern.archive.jcar
{
    /// <summary>
    /// Nested constants of <tt>Archive</tt>.
    /// </summary>
    public class JCAR5Constants
    {


        /// <summary>
        /// MAGIC contains 'JCAR' = [ 4a, 43, 41, 52 ]. The use of magic bytes in JCAR archive is for
        /// determining the fileformat without the file extension.
        /// </summary>
        public static readonly int JCAR_MAGIC = 1245921618;

        /// <summary>
        /// Magic (4), major (2), minor (2), size (4), complemented size (4), content offset (4) and
        /// CRC (4) add up to 24 bytes.
        /// </summary>
        public static readonly int HEADER_SIZE = 24;
        /// <summary>
        /// The major version.
        /// </summary>
        public static readonly int FORMAT_MAJOR_5 = 5;
        /// <summary>
        /// The minor version.
        /// </summary>
        public static readonly int FORMAT_MINOR = 0;

        /// <summary>
        /// Archive paths always use a forward slash, whatever the host separator is.
        /// </summary>
        public static readonly String PATH_SEPARATOR = "/";
        public static readonly char PATH_SEPARATOR_CHAR = '/';

        /// <summary>
        /// Directory identifier.
        /// </summary>
        public static readonly ushort ENTRY_TYPE_DIRECTORY = 0;
        /// <summary>
        /// File identifier.
        /// </summary>
        public static readonly int ENTRY_TYPE_FILE = 1;
        /// <summary>
        /// Bit flag mask for obtaining the entry type.
        /// </summary>
        public static readonly int ENTRY_ATTRIBUTE_MASK_TYPE = 3;
        /// <summary>
        /// Bit flag mask for reading out whether that entree is compressed or not.
        /// </summary>
        public static readonly int ENTRY_ATTRIBUTE_MASK_COMPRESSED = 4;
        /// <summary>
        /// Block size for compression and encryption depending on various input sizes.
        /// </summary>
        public static readonly int COMPRESSION_BLOCK_SIZE = 512;
        /// <summary>
        /// Should be set if the archiver is set to create archive with no memory alignment
        /// </summary>
        public static readonly int NO_MEMORY_ALIGNMENT = 1;
        /// <summary>
        /// Defines the standard memory alignment.
        /// </summary>
        public static readonly int DEFAULT_MEMORY_ALIGNMENT = 4;
        /// <summary>
        /// Defines the memory alignment required in encrypted archives.
        /// </summary>
        public static readonly int ENCRYPTION_MEMORY_ALIGNMENT = 8;
        /// <summary>
        /// Represents the encryption mode when no encryption is used.
        /// </summary>
        public static readonly int ENCRYPTION_MODE_NONE = 0;
        /// <summary>
        /// Represents the applied static encryption. Currently not supported by sm3100!!
        /// </summary>
        public static readonly int ENCRYPTION_MODE_CBC_XOR = 1;
        /// <summary>
        /// Represents the dynamic encryption featured by JCAR for exchanging a XTEA.
        /// </summary>
        public static readonly int ENCRYPTION_MODE_XTEA = 2;
        /// <summary>
        /// Represents the JCAR native and current unsupported encryption mode of static encryption.
        /// </summary>
        public static readonly int ENCRYPTION_MODE_CBC_XTEA = 3;

        // ####################################################################### list of supported
        // tags
        /// <summary>
        /// TAG 0x001,U_INTEGER, Copyright/copyleft information 
        /// </summary>
        public static readonly int TAG_COPYRIGHT = 1;
        /// <summary>
        /// TAG 0x033,U_SHORT, Indicates the encryption mode
        /// </summary>
        public static readonly int TAG_ENCRYPTION_MODE = 51;
        /// <summary>
        /// TAG 0x101,U_INTEGER, Data offset
        /// </summary>
        public static readonly int TAG_CONTENT = 257;
        /// <summary>
        /// TAG 0x102,STRING, Name string name consists of a single string:
        /// name='test-app', the name without case.
        /// </summary>
        public static readonly int TAG_NAME = 258;
        /// <summary>
        /// TAG 0x103,STRING, Version string version consists of a single string: version="1.0", an
        /// application version may be any format but a dot
        /// separated format is recommended.
        /// </summary>
        public static readonly int TAG_VERSION = 259;
        /// <summary>
        /// TAG 0x104,STRING, Build date string buildDate consists of two strings, the date in ISO
        /// format (yyyymmdd) and the time with optional second fraction (HHmmss.sss), for example:
        /// build-date={"20051009" "120401.3"}.
        /// </summary>
        public static readonly int TAG_BUILD_DATE = 260;

        /// <summary>
        /// TAG 0x105,BYTE, Relative path of the start point This is an implicit property and is auto
        /// generated by the JCAR encoder
        /// </summary>
        public static readonly int TAG_EXECUTABLE = 261;
        /// <summary>
        /// TAG 0x106,STRING, Application type Application types:  exec: choreography user:
        /// graphical toolkit user scomp: PCC scomp with Java bytecode sjilg:
        /// scomp with jIL
        /// </summary>
        public static readonly int TAG_PROFILE = 262;
        /// <summary>
        /// TAG 0x201,STRING, Platform string platform consists of a single platform name: platform="SM3100"
        /// </summary>
        public static readonly int TAG_PLATFORM = 513;
        /// <summary>
        /// TAG 0x202,BYTE, Platform version string platformVersion consists of two platform versions
        /// that are separated by a “.”: platformVersion: "minor.major".
        /// The short is interpreted as little endian:
        /// stream [01 02 03 04] --- getShort(2)=2, getShort(4)=3
        /// </summary>
        public static readonly int TAG_PLATFORM_VERSION = 514;
        /// <summary>
        /// TAG 0x203,STRING, Firmware Name The required firmware name.
        /// </summary>
        public static readonly int TAG_REQUIRED_FIRMWARE = 515;
        /// <summary>
        /// TAG 0x204,BYTE, Firmware Version string platformVersion consists of two firmware versions
        /// that are separated by a “.”: platformVersion: "minor.major".
        /// </summary>
        public static readonly int TAG_REQUIRED_FIRMWARE_VERSION = 516;
        /// <summary>
        /// TAG 0x205,STRING, Profile Junit profile needed This is an application specific tag. As
        /// currently the jcarencoder is only for applications this is an optional parameter required
        /// by the used vm to verify whether the VM is able to deal with a certain app. Note: The JApps
        /// core functionality move its necessary instrumentation form the jca9100 to an separate
        /// profile jcar100, this requires a Junit environment for which this tag is necessary.
        /// </summary>
        public static readonly int TAG_REQUIRED_PROFILE = 517;
        /// <summary>
        /// TAG 0x206,XSTRING, Date string when the dataset was changed
        /// usually this is the modifiaction date of the file
        /// </summary>
        public static readonly int TAG_PLATFORM_PROFILE_DATE = 518;
        /// <summary>
        /// TAG 0x207, Profile revision
        /// </summary>
        public static readonly int TAG_PLATFORM_PROFILE_REVSION = 519;

        //############################ supported JCAR Properties

        public static readonly string STR_JCAR5_PROPERTY_PROFILE_REVISION = "profile-revision";
        /// <summary>
        /// Names that getPropertyDescriptor maps to TLV tags when values come from the "tlv"
        /// property node.
        /// </summary>
        public static readonly string STR_JCAR5_PROPERTY_PROFILE_DATE = "profile-date";
        public static readonly string STR_JCAR5_PROPERTY_REQPROFILE = "reqprofile";
        public static readonly string STR_JCAR5_PROPERTY_REQFIRMVERSION = "reqfirmversion";
        public static readonly string STR_JCAR5_PROPERTY_REQFIRM = "reqfirm";
        public static readonly string STR_JCAR5_PROPERTY_PLATFORMVERSION = "platformversion";
        public static readonly string STR_JCAR5_PROPERTY_PLATFORM = "platform";
        public static readonly string STR_JCAR5_PROPERTY_PROFILE = "profile";
        public static readonly string STR_JCAR5_PROPERTY_EXEC = "exec";
        public static readonly string STR_JCAR5_PROPERTY_VERSION = "version";
        public static readonly string STR_JCAR5_PROPERTY_TYPE = "type";
        public static readonly string STR_JCAR5_PROPERTY_COPYRIGHT = "copyright";
        public static readonly string STR_JCAR5_PROPERTY_BUILD = "build";
        public static readonly string STR_JCAR5_PROPERTY_NAME = "name";

        /// <summary>
        /// Private so that the class holds only constants and cannot be instantiated.
        /// </summary>
        private JCAR5Constants()
        {
        }
    }
}
