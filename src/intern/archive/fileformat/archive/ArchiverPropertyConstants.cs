using System;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.intern.archive.properties.datatype;

namespace seldelio.sm3.intern.archive.fileformat.archive
{
    public enum JCARVersion
    {
        JCAR_5
    }

    public enum TLVVersion
    {
        TLV_1
    }

    /// <summary>
    /// A header property of an archive format: its name, TLV tag and data type.
    /// </summary>
    public class ArchiverPropertyDescriptor
    {
        private readonly String m_name;
        private readonly int m_tag;
        private readonly DataType m_datatype;

        public ArchiverPropertyDescriptor(String name, int tag, DataType datatype)
        {
            m_name = name;
            m_tag = tag;
            m_datatype = datatype;
        }

        public String getName()
        {
            return m_name;
        }

        public int getTag()
        {
            return m_tag;
        }

        public DataType getDatatype()
        {
            return m_datatype;
        }
    }

    /// <summary>
    /// The header properties that JCAR 5 knows, with the tags and data types that JCAR5Constants
    /// documents. Other formats have none.
    /// </summary>
    public class ArchiverPropertyConstants
    {
        private static readonly ArchiverPropertyDescriptor[] JCAR5_PROPERTIES = new ArchiverPropertyDescriptor[]
        {
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_COPYRIGHT, JCAR5Constants.TAG_COPYRIGHT, DataType.UINTEGER),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_NAME, JCAR5Constants.TAG_NAME, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_VERSION, JCAR5Constants.TAG_VERSION, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_BUILD, JCAR5Constants.TAG_BUILD_DATE, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_EXEC, JCAR5Constants.TAG_EXECUTABLE, DataType.UBYTE),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_PROFILE, JCAR5Constants.TAG_PROFILE, DataType.STRING),
            // TAG_PROFILE is the application type, so "type" names the same tag.
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_TYPE, JCAR5Constants.TAG_PROFILE, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_PLATFORM, JCAR5Constants.TAG_PLATFORM, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_PLATFORMVERSION, JCAR5Constants.TAG_PLATFORM_VERSION, DataType.UBYTE),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_REQFIRM, JCAR5Constants.TAG_REQUIRED_FIRMWARE, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_REQFIRMVERSION, JCAR5Constants.TAG_REQUIRED_FIRMWARE_VERSION, DataType.UBYTE),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_REQPROFILE, JCAR5Constants.TAG_REQUIRED_PROFILE, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_PROFILE_DATE, JCAR5Constants.TAG_PLATFORM_PROFILE_DATE, DataType.STRING),
            new ArchiverPropertyDescriptor(JCAR5Constants.STR_JCAR5_PROPERTY_PROFILE_REVISION, JCAR5Constants.TAG_PLATFORM_PROFILE_REVSION, DataType.STRING)
        };

        /// <summary>
        /// The first descriptor of the format that matches, or null.
        /// </summary>
        private static ArchiverPropertyDescriptor find(FileFormat format, Predicate<ArchiverPropertyDescriptor> match)
        {
            if (format.getFileType() != FileType.JCAR || !JCARVersion.JCAR_5.Equals(format.getVersion()))
            {
                return null;
            }
            return Array.Find(JCAR5_PROPERTIES, match);
        }

        /// <summary>
        /// Returns null for a tag that the format does not know.
        /// </summary>
        public static ArchiverPropertyDescriptor getPropertyDescriptor(FileFormat format, int tag)
        {
            return find(format, descriptor => descriptor.getTag() == tag);
        }

        /// <summary>
        /// Returns null for a name that the format does not know.
        /// </summary>
        public static ArchiverPropertyDescriptor getPropertyDescriptor(FileFormat format, String name)
        {
            return find(format, descriptor => descriptor.getName().Equals(name));
        }
    }
}
