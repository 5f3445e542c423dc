/*
 * Pairs a file type, JCAR or TLV, with a version given as any Enum value. Nothing checks that the
 * version enum belongs to the file type.
 */
namespace seldelio.sm3.intern.archive.fileformat
{
    public enum FileType
    {
        JCAR,
        TLV
    }

    /// <summary>
    /// A file type with its format version, for example JCAR 5.
    /// </summary>
    public class FileFormat
    {
        private readonly FileType m_fileType;
        /// <summary>
        /// ArchiverPropertyConstants compares this value with JCARVersion.JCAR_5 through Equals.
        /// </summary>
        private readonly System.Enum m_version;

        public FileFormat(FileType fileType, System.Enum version)
        {
            m_fileType = fileType;
            m_version = version;
        }

        public FileType getFileType()
        {
            return m_fileType;
        }

        public System.Enum getVersion()
        {
            return m_version;
        }
    }
}
