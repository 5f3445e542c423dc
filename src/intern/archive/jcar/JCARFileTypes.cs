namespace seldelio.sm3.intern.archive.jcar
{
    /// <summary>
    /// Entry type and attribute bits of a JCAR entry header, as JCAR5Constants gives them.
    /// </summary>
    public class JCARFileTypes
    {
        public static readonly ushort TYPE_DIRECTORY = JCAR5Constants.ENTRY_TYPE_DIRECTORY;
        public static readonly ushort TYPE_FILE = (ushort)JCAR5Constants.ENTRY_TYPE_FILE;
        public static readonly ushort DATA_COMPRESSED = (ushort)JCAR5Constants.ENTRY_ATTRIBUTE_MASK_COMPRESSED;
    }
}
