using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using seldelio.sm3.intern.archive.io;
using seldelio.sm3.intern.archive.tlv;
using System.IO;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.fileformat;
using seldelio.sm3.intern.archive.fileformat.archive;
using ILOG.J2CsMapping.Text;
using ILOG.J2CsMapping.Util;
using ILOG.J2CsMapping.Collections;
using ILOG.J2CsMapping.IO;

namespace seldelio.sm3.intern.archive.jcar
{

    /// <summary>
    /// Reads and writes JCAR version 5 archives: a 24-byte header, a section of TLV tags, fill
    /// bytes up to the memory alignment, then the serialized entry tree. One instance keeps state
    /// between calls (header values, properties, padding), so a single instance should not be
    /// shared between concurrent operations.
    /// </summary>
    public class JCAR5Archive
    {
        /// <summary>
        /// Message templates are filled in with MessageFormat, where {0} and {1} are positional
        /// arguments.
        /// </summary>
        private static readonly string MSG_UNSUPPORTED_ENCRYPTION_MODE = "Unsupported encryption mode '{0}'";
        private static readonly string MSG_UNKNOWN_PROPERTY = "Unknown property '{0}'";
        private static readonly string MSG_UNKNOWN_COMPRESSION_MODE = "Unknown compression mode '{0}'";
        private static readonly string STR_DECOMPRESSION_NOT_SUPPORTED = "Decompression not supported.";
        private static readonly string STR_INPUT_NULL = "Archive input must not be null.";
        private static readonly string MSG_WRONG_INPUT_SIZE = "Wrong input size. Expected {0} but was {1}.";
        private static readonly string MSG_ARCHIVE_MISMATCH_HEADER_SIZE = "Archive mismatch: Header size check failed {0} != {1}.";
        private static readonly string MSG_INVALID_CRC = "Invalid CRC: Read({0}) != Calculated({1}).";
        private static readonly string MSG_INVALID_ARCHIVE_SIZE = "Invalid archive size: {0} != {1}.";
        private static readonly string STR_NOT_A_JCAR_ARCHIVE = "This is not a jcar-archive.";
        private static readonly string STR_EXCEPTION_CONTENT_LENGTH = "Content length must be divisible by eigth.";
        private static readonly string MSG_EXCEPTION_ERROR_PARSING = "Error parsing archive input parent {0} not found.";
        /// <summary>file format of jcar version 5</summary>
        private static readonly FileFormat FILE_FORMAT = new FileFormat(FileType.JCAR, JCARVersion.JCAR_5);
        /// <summary>
        /// The type identifiers in this archive are coded using two bytes.
        /// </summary>
        private static readonly TLVTypeLength TYPE_ID_LENGTH = TLVTypeLength.TWO_BYTE;
        /// <summary>Number of rounds used in the 128 bit symmetrical cipher.</summary>
        private static readonly int XTEA_ROUNDS = 32;
        /// <summary>Number of integers forming the encryption key.</summary>
        private static readonly int ENCRYPTION_KEY_INTCOUNT = 4;
        /// <summary>In yzy file format must the block size be a multiple of 4 Bytes.</summary>
        private int m_memoryAlignment = JCAR5Constants.DEFAULT_MEMORY_ALIGNMENT;
        /// <summary>
        /// Root of the entry tree; buildJCARTree or extractArchive replace it, and createContent
        /// serializes it.
        /// </summary>
        private JCAREntry m_rootEntry;
        /// <summary>
        /// Fill value for the header padding bytes; these bytes are written out and also counted in
        /// the CRC, so a change here changes every archive's checksum.
        /// </summary>
        private static readonly int DATA_PADDING_FILLBYTE = 170;
        private bool m_encryptionEnabled;
        /// <summary>key for encypting the data with</summary>
        private int[] m_encryptionKey = new int[JCAR5Archive.ENCRYPTION_KEY_INTCOUNT];
        /// <summary>
        /// Additional properties for this archive format. These are currently put into the
        /// header.
        /// </summary>
        private IProperties m_properties = PropertiesFactory.createEmpty();
        /// <summary>
        /// Serialized entry tree, set by createContent and read by write.
        /// </summary>
        private byte[] m_content;
        private bool m_compress;
        /// <summary>read or calculated</summary>
        private int m_archiveSize;
        /// <summary>
        /// Fill bytes needed after the header and TLV section so the content starts on an
        /// m_memoryAlignment boundary.
        /// </summary>
        private int m_numberOfPaddingBytesHeader;
        /// <summary>
        /// Expanded path list from the last createArchive call, including the directories that were
        /// created implicitly.
        /// </summary>
        private IDictionary<String, Stream> m_parsedInputList;
        /// <summary>
        /// The constructor.
        /// </summary>
        /// <returns> a new JCAR v5 easy to use</returns>
        public JCAR5Archive()
        {
        }

        /// <summary>
        /// The file format of this archiver. It is JCAR 5.
        /// </summary>
        /// <returns> the file format as implementation of FileFormat</returns>
        public virtual FileFormat getFileFormat()
        {
            // Shared static instance, so every archiver reports the same FileFormat object.
            return JCAR5Archive.FILE_FORMAT;
        }

        /// <summary>
        /// Only replaces the tree; createArchive rebuilds the root from its input and overwrites
        /// it.
        /// </summary>
        public void setRootEntry(JCAREntry rootEntry)
        {
            this.m_rootEntry = rootEntry;
        }

        /// <summary>
        /// Holds the bitwise complement of the stored CRC field, so it can be compared directly
        /// with the complemented calculated value in checkContent.
        /// </summary>
        private int m_readCrc;
        private TLVContainer m_tlvContainer;
        private byte[] m_tlvSection;

        /// <summary>
        /// Packs any data stream into an archive given with the data and the parent file names by
        /// iteratively adding files to the root directory. Missing parent directory entries are
        /// implicitly created.
        /// </summary>
        /// <param name="archiveInput">
        /// data to be archived a hashmap containing names of the files to be added as key
        /// Strings and values as InputStream
        /// </param>
        /// <param name="toStream">
        /// the stream to write to or null if no stram is set
        /// </param>
        /// <param name="properties">
        /// any additioanl properties required
        /// </param>
        /// <seealso cref="seldelio.sm3.intern.archive.IArchiveEncoder.createArchive(System.IO.Stream, System.IO.Stream, seldelio.sm3.intern.archive.properties.IProperties)"/>
        /// <returns>
        /// the archive data as stream if no toStream was sent otherwise null
        /// </returns>
        /// <exception cref="seldelio.sm3.intern.archive.ArchiverException">
        /// if create operation fails
        /// </exception>
        public virtual Stream createArchive(IDictionary<String, Stream> archiveInput, Stream toStream, IProperties properties)
        {

            // A null map and an empty map are rejected with different messages; both throw
            // ArgumentException, not ArchiverException.
            if (archiveInput == null)
            {
                throw new ArgumentException(JCAR5Archive.STR_INPUT_NULL);
            }

            if (archiveInput.Count == 0)
            {
                throw new ArgumentException(MessageFormat.Format(JCAR5Archive.MSG_WRONG_INPUT_SIZE, new Object[]{"> 0", archiveInput.Count}));
            }
            // Properties must be applied before the tree is built, because the compression flag
            // and creation date are copied into each new entry.
            initArchive(properties);
            buildJCARTree(archiveInput);
            // The TLV section must exist before writing, since its length decides the padding and
            // the content offset in the header.
            createContent();
            if(toStream!=null)
            {
                write(toStream);
            }
            else
            {
                // With no target stream, the archive is built in memory and returned as a new
                // stream positioned at 0, because ToArray still works after Close.
                MemoryStream os = new MemoryStream();
                write(os);
                os.Close();

                return new MemoryStream(os.ToArray());
            }

            // When a target stream is supplied, the data goes there and the caller gets null.
            return null;

        }

        /// <summary>
        /// Turns sorted full paths into JCAREntry nodes. The sorted order places every parent
        /// before its children, so the parent lookup finds entries that were added earlier in the
        /// loop.
        /// </summary>
        private void buildJCARTree(IDictionary<string, Stream> archiveInput)
        {
            // Extend path
            SortedList<String, Stream> treeList = buildTreeList(archiveInput);

            // save list for quick build process
            this.m_parsedInputList = treeList;

            // Maps each full path, written with a leading separator, to its entry so later
            // children can locate their parent.
            IDictionary<String, JCAREntry> fileNameJCAREntryMap = new Dictionary<String, JCAREntry>();
            m_rootEntry = new JCAREntry("/", (Stream)null, m_compress);
            m_rootEntry.setCreationDate(m_creationDate);

            fileNameJCAREntryMap.Add("/", m_rootEntry);

            JCAREntry parentEntry = null;

            foreach (KeyValuePair<string, Stream> fileNameInputStream in treeList)
            {//foreach file from tree list
                String fileName = fileNameInputStream.Key;

                // The root key "/" is skipped because the root entry is created above.
                if (!fileName.Equals(JCAR5Constants.PATH_SEPARATOR))
                {//no root

                    int lastIndexOf = fileName.LastIndexOf(JCAR5Constants.PATH_SEPARATOR);

                    // With no separator present, lastIndexOf is -1, so the whole name becomes the
                    // leaf and the parent stays "/".
                    String leafEntryName = fileName.Substring(lastIndexOf + 1, fileName.Length - (lastIndexOf + 1));//entryname
                    // replace issues
                    leafEntryName = leafEntryName.Replace(Path.DirectorySeparatorChar, JCAR5Constants.PATH_SEPARATOR_CHAR);

                    String parentPath = JCAR5Constants.PATH_SEPARATOR;
                    if (lastIndexOf != -1)
                    {
                        parentPath = fileName.Substring(0, lastIndexOf);//rest path
                    }
                    // A top-level path such as "/a" gives an empty parent string, which is treated
                    // as the root.
                    if ("".Equals(parentPath))
                    {
                        parentPath = JCAR5Constants.PATH_SEPARATOR;
                    }

                    // A null stream marks a directory; buildTreeList also uses null for every
                    // implicit parent directory.
                    if (fileNameInputStream.Value == null)
                    {//is null ==> file is dir

                        JCAREntry childDirEntry = new JCAREntry(leafEntryName, (Stream)null, m_compress);
                        childDirEntry.setCreationDate(m_creationDate);

                        // The dictionary indexer throws KeyNotFoundException for an unknown
                        // parent, so the null check below never sees a missing key.
                        parentEntry = fileNameJCAREntryMap[parentPath];

                        // Clearing the root parent avoids a doubled separator, so the key becomes
                        // "/name" rather than "//name".
                        if (parentPath.Equals(JCAR5Constants.PATH_SEPARATOR))
                        {
                            parentPath = "";
                        }

                        // Dictionary.Add throws on a duplicate key, so two inputs that normalize
                        // to the same directory path fail here.
                        fileNameJCAREntryMap.Add(parentPath + JCAR5Constants.PATH_SEPARATOR + leafEntryName, childDirEntry);

                        if (parentEntry != null)
                        {

                            // A JCARException from addChild is swallowed, so a child that is
                            // rejected is silently left out of the archive.
                            try
                            {
                                parentEntry.addChild(childDirEntry);
                            }
                            catch (JCARException)
                            {
                            }
                        } else
                        {

                            throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_EXCEPTION_ERROR_PARSING, new Object[]{parentPath}));
                        }

                    } else
                    {//file

                        JCAREntry childEntry = new JCAREntry(leafEntryName, fileNameInputStream.Value, m_compress);
                        childEntry.setCreationDate(m_creationDate);


                        // File entries are not registered in the map, so a path below a file has
                        // no parent to find.
                        parentEntry = fileNameJCAREntryMap[parentPath];
                        if (parentEntry != null)
                        {

                            try
                            {
                                parentEntry.addChild(childEntry);
                            }
                            catch (JCARException)
                            {
                            }
                        } else
                        {
                            throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_EXCEPTION_ERROR_PARSING, new Object[]{parentPath}));
                        }
                    }
                } //if fileName is root
            }
        }


        /// <summary>
        /// Builds &amp; Extends a SortedList&lt;String,Stream&gt; where the key is the file's
        /// fullpath and the value is the Stream.
        /// </summary>
        /// <param name="inputList">
        /// the map with fullpath(key) to Stream(value)
        /// </param>
        /// <returns>
        /// extended SortedList structure
        /// </returns>
        private SortedList<String, Stream> buildTreeList(IDictionary<string, Stream> inputList)
        {

            // Copying into a SortedList orders the keys by ordinal string comparison, which places
            // "/a" before "/a/b".
            SortedList<String, Stream> jcarData = new SortedList<String, Stream>(inputList);
            SortedList<String, Stream> extendedJcarData = new SortedList<String, Stream>();

            // Extend path
            foreach (KeyValuePair<string, Stream> fileNameInputStream in jcarData)
            {

                // A key that is only "/" is dropped here; buildJCARTree creates the root
                // separately.
                if (!fileNameInputStream.Key.Equals(JCAR5Constants.PATH_SEPARATOR))
                { //line that doesn't only contain "/"

                    //request file part
                    String[] dirPath = RegExUtil.Split(fileNameInputStream.Key,JCAR5Constants.PATH_SEPARATOR);

                    //buildPath
                    String fullPath = "";
                    for (int i = 0; i < dirPath.Length; i++)
                    {

                        // Empty segments from leading, trailing or repeated separators are
                        // skipped, so "a//b" and "/a/b" both become "/a/b".
                        if (!"".Equals(dirPath[i]))
                        {

                            fullPath = fullPath + JCAR5Constants.PATH_SEPARATOR + dirPath[i];

                            // if not in jcarData then implicitly recreate it
                            if (!extendedJcarData.ContainsKey(fullPath))
                            {

                                // Only the last segment can carry a stream; every earlier segment
                                // becomes a directory.
                                bool isAFile = i == dirPath.Length - 1;
                                bool inputHasStream = fileNameInputStream.Value != null;

                                if (isAFile && inputHasStream)
                                {
                                    Collections.Put(extendedJcarData, fullPath, fileNameInputStream.Value);
                                } else
                                {
                                    // if File has no stream implicitly make directory
                                    Collections.Put(extendedJcarData, fullPath, null);
                                    
                                }
                            }
                        }
                    }
                } //if fileName is root
            }

            return extendedJcarData;
        }

        /// <summary>
        /// Writes the header, TLV section, padding and content. The size and CRC fields depend on
        /// all three sections, so they are computed before anything is written.
        /// </summary>
        private void write(Stream outStream)
        {


            // write padding
            byte[] tmpPadding = new byte[m_numberOfPaddingBytesHeader];
            // Padding bytes are filled with DATA_PADDING_FILLBYTE rather than left as zero.
            for (int i = 0; i < tmpPadding.Length; i++)
            {
                tmpPadding[i] = (byte)JCAR5Archive.DATA_PADDING_FILLBYTE;
            }

            Crc32 crc32 = new Crc32();

            // Content to process 
            byte[] crcProcessContent = new byte[m_tlvSection.Length + m_numberOfPaddingBytesHeader + m_content.Length];
            Array.Copy(m_tlvSection, 0, crcProcessContent, 0, m_tlvSection.Length);
            Array.Copy(tmpPadding, 0, crcProcessContent, m_tlvSection.Length, m_numberOfPaddingBytesHeader);
            Array.Copy(m_content, 0, crcProcessContent, m_tlvSection.Length + m_numberOfPaddingBytesHeader, m_content.Length);


            crc32.ComputeHash(crcProcessContent);

            // Total size of the archive. For example, a 24-byte header, 10 bytes of TLV, 2 bytes
            // of padding and 100 bytes of content give 136.
            m_archiveSize = JCAR5Constants.HEADER_SIZE
                    + m_tlvSection.Length +  m_numberOfPaddingBytesHeader + m_content.Length;

            DataOutputStream os = new DataOutputStream(outStream);

            // write out header
            os.WriteInt(JCAR5Constants.JCAR_MAGIC);
            os.WriteShort(JCAR5Constants.FORMAT_MAJOR_5);
            os.WriteShort(JCAR5Constants.FORMAT_MINOR);
            os.WriteInt(m_archiveSize);
            // The complemented size is written as a check value; readArchiveHeader rejects the
            // archive unless the two fields are exact complements.
            os.WriteInt(~m_archiveSize);
            // Content offset: header plus TLV section plus padding. Readers skip this field and
            // recompute the padding themselves.
            os.WriteInt(JCAR5Constants.HEADER_SIZE
                    + m_tlvSection.Length + m_numberOfPaddingBytesHeader);
            // This stores CrcValue as written; the reader complements the field and compares it
            // with the complemented CRC it calculates, so both sides have to use the same Crc32
            // convention.
            os.WriteInt((int)crc32.CrcValue);

            // write out tlv
            os.Write(m_tlvSection, 0, m_tlvSection.Length);

            // write out padding
            os.Write(tmpPadding, 0, m_numberOfPaddingBytesHeader);

            // write out content
            os.Write(m_content, 0, m_content.Length);
            // Only flushes; the caller's stream is left open.
            os.Flush();
        }

        /// <summary>
        /// Collects all required content of the file from the jcar root entry and the TLV properties.
        /// This makes it possible to determine the necessary padding in the file header after adding
        /// all TLV entries.
        /// </summary>
        private void createContent()
        {

            // read out TLV entries
            m_tlvSection = createTLVSection(JCAR5Archive.TYPE_ID_LENGTH, m_jcarProperties);

            // cluclate right padding
            m_numberOfPaddingBytesHeader = calculateNumberOfPaddingBytes(JCAR5Constants.HEADER_SIZE
                    + m_tlvSection.Length, m_memoryAlignment);


            // read out content
            MemoryStream os = new MemoryStream();
            // m_rootEntry must be set before this point; createArchive sets it through
            // buildJCARTree.
            m_rootEntry.write(os);
            os.Close();
            m_content = os.ToArray();
        }

        /// <summary>
        /// Calculate the necessary padding in the jcar file header to make the actual content aligned
        /// to f.e. 8 byte boundaries.
        /// </summary>
        /// <param name="offset">
        /// the offset to the actual content ( sizeof(jcar header) + sizeof(TLV entries)
        /// )
        /// </param>
        /// <param name="alignment">
        /// the byte boundary frame for the offset
        /// </param>
        /// <returns> the size of the padding in byte</returns>
        private static int calculateNumberOfPaddingBytes(int offset, int alignment)
        {
            // Alignment must be non-zero, otherwise the modulo throws DivideByZeroException. An
            // alignment of 1 always gives 0.
            if (offset % alignment != 0)
            {
                // For example, offset 37 with alignment 8 gives 8 - 5 = 3 bytes of padding.
                return alignment - (offset % alignment);
            } else
            {
                return 0;
            }
        }

        /// <summary>
        /// Adds a TLV entry from outside to be added to the header of the file. This may be used to add
        /// own headers not covered by the standard JCAR specification. Additional headers are also
        /// number coded in the range 0x800-0xffff.
        /// </summary>
        /// <param name="typeId">numeric typeId of the field</param>
        /// <param name="value">the value string</param>
        public void setJCARProperty(int typeId, String value)
        {
            // The decimal form of the type id is the property key; an existing value for the same
            // id is replaced.
            this.m_jcarProperties.put(IlNumber.ToString(typeId), value);
        }

        /// <summary>
        /// Gets all jcar property written in the file.
        /// </summary>
        /// <returns>a IProperties representation of the jcar header.</returns>
        public IProperties getJCARProperties()
        {
            return m_jcarProperties;
        }

        /// <summary>
        /// Creates a byte array containing the TLV entries, as required to add to the JCAR file header
        /// section.
        /// </summary>
        /// <param name="typeIdSize">byte size of the type section in the TLV</param>
        /// <param name="properties">the properties to output in the TLV</param>
        /// <returns>byte array to write right away</returns>
        private byte[] createTLVSection(TLVTypeLength typeIdSize, IProperties properties)
        {

            // The encryption tag is added after the user properties, so it appears last among the
            // tags.
            TLVContainer tlvContainer = new TLVContainer(typeIdSize);
            tlvContainer.addAll(properties);

            if (m_encryptionEnabled)
            {
                tlvContainer.add(JCAR5Constants.TAG_ENCRYPTION_MODE, JCAR5Constants.ENCRYPTION_MODE_XTEA);
            }

            return tlvContainer.toByteData();
        }

        private DateTime m_creationDate;




        /// <summary>
        /// Initializes the archive with the given properties.
        /// </summary>
        /// <param name="properties"></param>
        protected internal void initArchive(IProperties properties)
        {

            // With null properties the method returns at once; compression, creation date and
            // encryption keep their current values, and the creation date stays at DateTime's
            // default on a new instance.
            if (properties == null)
            {
                return;
            }

            // The creation date is read from the compression node, so without that node the
            // current time is always used.
            IProperties compression = properties.getProperties(JCARConstants.STR_PROPERTY_NODE_COMPRESSION);
            if (compression != null)
            {

                Object mode = compression.get(JCARConstants.STR_PROPERTY_KEY_COMPRESSION_MODE, null);
                if (mode != null)
                {
                    // A mode value that is not a string throws InvalidCastException instead of the
                    // unknown-mode error.
                    String o_mode = (String)mode;
                    if (JCARConstants.STR_PROPERTY_VALUE_COMPRESSION_MODE_NONE.Equals(o_mode))
                    {
                        m_compress = false;
                    }
                    else if (JCARConstants.STR_PROPERTY_VALUE_COMPRESSION_MODE_UCL.Equals(o_mode))
                    {
                        m_compress = true;
                    } else
                    {
                        throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_UNKNOWN_COMPRESSION_MODE, new Object[]{o_mode}));
                    }
                }

            }

            Object creationDate = compression != null ? compression.get(JCARConstants.STR_PROPERTY_KEY_CREATIONDATE, null) : null;
            if (creationDate is DateTime)
            {
                m_creationDate = ((DateTime)creationDate);
            } else
            {
                m_creationDate = DateTime.Now;
            }

            IProperties tlvProperties = properties.getProperties(JCARConstants.STR_PROPERTY_NODE_PROPERTIES);
            if (tlvProperties != null)
            {

                // A property name that is not known throws ArchiverException; only FormatException
                // is caught and ignored for an entry.
                foreach (KeyValuePair<string, object> key in tlvProperties)
                {
                    try
                    {
                        ArchiverPropertyDescriptor prop = ArchiverPropertyConstants.getPropertyDescriptor(JCAR5Archive.FILE_FORMAT, key.Key);
                        if (prop == null)
                        {
                            throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_UNKNOWN_PROPERTY, new Object[]{key.Key}));
                        }

                        // Values are stored as strings using the tag that belongs to the
                        // descriptor.
                        setJCARProperty(prop.getTag(), key.Value.ToString());
                    }
                    catch (FormatException)
                    {

                    } ;
                };
            }

            // Encryption is read last; its tag is added later in createTLVSection and is not part
            // of m_jcarProperties.
            initEncryption(properties);
        }


        /// <summary>
        /// Initializes encryption settings.
        /// </summary>
        /// <param name="properties"></param>
        private void initEncryption(IProperties properties)
        {

            IProperties encryption = properties.getProperties(JCARConstants.STR_PROPERTY_NODE_ENCRYPTION);
            if (encryption != null)
            {

                Object mode = encryption.get(JCARConstants.STR_PROPERTY_KEY_ENCRYPTION_MODE, null);
                if (mode != null)
                {
                    // Any mode other than "none" or "xtea-offset" throws; a missing mode leaves
                    // encryption unchanged.
                    String o_mode = (String)mode;
                    if (JCARConstants.STR_PROPERTY_VALUE_ENCRYPTION_MODE_NONE.Equals(o_mode))
                    {
                        m_encryptionEnabled = false;
                        return;
                    }

                    if (JCARConstants.STR_PROPERTY_VALUE_ENCRYPTION_MODE_XTEAOFFSET.Equals(o_mode))
                    {
                        m_encryptionEnabled = true;

                        // The key list must hold at least four items; a shorter list throws, and a
                        // null list throws NullReferenceException.
                        IList<String> key = encryption.getList(JCARConstants.STR_PROPERTY_KEY_ENCRYPTION_KEY, null);
                        for (int i = 0; i < m_encryptionKey.Length; i++)
                        {
                            // Each item is either hex with a "0x" prefix, which may use the full
                            // 32-bit range, or a signed decimal int.
                            String value = key[i].ToLower();
                            //check if the value is a hex value or an int value
                            if (value.StartsWith("0x"))
                            {
                                m_encryptionKey[i] = Convert.ToInt32(value.Substring(2), 16);
                            }
                            else
                            {
                                m_encryptionKey[i] = int.Parse(value);
                            }
                        }
                        return;
                    }
                    throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_UNSUPPORTED_ENCRYPTION_MODE, new Object[]{o_mode}));
                }
            }
        }


        /// <summary>
        /// Unpacks an given archive and store the content into a hashmap of contained filenames and
        /// their inputstreams.
        /// </summary>
        /// <param name="inputData">the archive</param>
        /// <seealso cref="seldelio.sm3.intern.archive.IArchiveDecoder.extractArchive(System.IO.Stream, seldelio.sm3.intern.archive.properties.IProperties)"/>
        /// <returns>
        /// extracted data of the archive as hasmap with filenames as key and input
        /// streams as values
        /// </returns>
        /// <exception cref="seldelio.sm3.intern.archive.ArchiverException">if extract operation fails</exception>
        public virtual IDictionary<string, Stream> extractArchive(Stream inputData, IProperties properties)
        {


            // Calls run in a fixed order: the header moves the stream to the start of content,
            // properties are applied, then the content is checked against the size and CRC.
            if (inputData == null)
            {
                throw new ArgumentException(JCAR5Archive.STR_INPUT_NULL);
            }
            // Read the header
            Stream archive = readArchiveHeader(inputData);
            // init any properties
            initArchive(properties);
            // The content is fully buffered and checked before any entry is parsed.
            byte[] content = checkContent(archive);
            // rebuild tree structures from entries
            m_rootEntry = readJCAREntry(new MemoryStream(content));
            SortedList<String, Stream> entries = new SortedList<String, Stream>();

            if (m_rootEntry != null)
            {
                if (m_rootEntry.isFile())
                {
                    // A single-file root is returned under "/" plus its name, with "/" as a
                    // directory.
                    Collections.Put(entries, "/", (Stream)null);
                    Collections.Put(entries, "/" + m_rootEntry.getName(), m_rootEntry.getContent());
                } else
                {
                    if (m_rootEntry.isDirectory())
                    {

                        String name = m_rootEntry.getName();
                        // A directory root with a name other than "/" is listed as "/name", but
                        // its children are still built from "/", so they appear as "/child" and
                        // not under "/name/".
                        if (!JCAR5Constants.PATH_SEPARATOR.Equals(name))
                        {
                            Collections.Put(entries,JCAR5Constants.PATH_SEPARATOR , (Stream)null);
                            Collections.Put(entries, JCAR5Constants.PATH_SEPARATOR + m_rootEntry.getName() , (Stream)null);
                            if (m_rootEntry.hasChildren())
                            {
                                buildChildren(JCAR5Constants.PATH_SEPARATOR, m_rootEntry, entries);
                            }

                        } else
                        {
                            Collections.Put(entries,JCAR5Constants.PATH_SEPARATOR , (Stream)null);
                            if (m_rootEntry.hasChildren())
                            {
                                buildChildren(JCAR5Constants.PATH_SEPARATOR, m_rootEntry, entries);
                            }
                        }
                    }
                }
            }
            // Keys are full paths and directories map to null; an unknown root entry type gives
            // only an empty list.
            return entries;
        }

        private Crc32 m_crc32;

        /// <summary>
        /// The check content method. Takes the content of the archive calculates and compares the CRC.
        /// </summary>
        /// <param name="inputStream">a Stream to the content of the archive where it is positioned before the memory padding.</param>
        /// <returns>byte[]</returns>
        private byte[] checkContent(Stream inputStream)
        {
            // Content length is the archive size minus the header, padding and TLV section; a
            // negative result means the header and the TLV section disagree.
            int size = m_archiveSize - JCAR5Constants.HEADER_SIZE - m_numberOfPaddingBytesHeader - m_tlvContainer.getLength();
            if (size < 0)
            {
                throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_ARCHIVE_SIZE, new Object[]
                    { m_archiveSize, JCAR5Constants.HEADER_SIZE + m_numberOfPaddingBytesHeader + m_tlvContainer.getLength() }));
            }
            // read in chunks so that only data actually present is buffered
            MemoryStream contentBuffer = new MemoryStream();
            // Reading in 4 KB chunks means a size field larger than the data cannot force one
            // large buffer up front.
            byte[] chunk = new byte[4096];
            int remaining = size;
            while (remaining > 0)
            {
                int read = inputStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                if (read <= 0)
                {
                    break;
                }
                contentBuffer.Write(chunk, 0, read);
                remaining -= read;
            }
            // A stream that ends early leaves fewer bytes than expected, which the size check
            // below reports.
            byte[] content = contentBuffer.ToArray();


            // check size
            if (content.Length != (m_archiveSize - JCAR5Constants.HEADER_SIZE - m_numberOfPaddingBytesHeader - m_tlvContainer.getLength()))
            {
                throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_ARCHIVE_SIZE, new Object[]
                    { content.Length, m_archiveSize - JCAR5Constants.HEADER_SIZE - m_numberOfPaddingBytesHeader - m_tlvContainer.getLength() }));
            }

            // compare with crc read while reading the file header
            m_crc32.ComputeHash(content);
            // CRC is 32 bit int
            int calcCrc = ~(int)m_crc32.CrcValue;
            if (calcCrc != m_readCrc)
            {
                throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_CRC, 
                    new Object[] { IlNumber.ToString(m_readCrc,16), IlNumber.ToString(calcCrc,16) }));
            }

            return content;
        }

        private IProperties m_jcarProperties = PropertiesFactory.createEmpty();

        /// <summary>
        /// Rearchiver Method reading the file header information
        /// </summary>
        /// <param name="inputData"></param>
        /// <returns>Stream containing the file content of the archive</returns>
        private Stream readArchiveHeader(Stream inputData)
        {

            // isArchive consumes the magic and version fields; after this the stream is positioned
            // at the size field.
            if (!isArchive(inputData))
            {
                throw new ArchiverException(JCAR5Archive.STR_NOT_A_JCAR_ARCHIVE);
            }

            DataInputStream dataInputStream = new DataInputStream(inputData);

            // read archive length
            m_archiveSize = dataInputStream.ReadInt();
            // The stored complement of the size must match, which catches a corrupted size field.
            int integrityArchiveSize = dataInputStream.ReadInt();
            if (m_archiveSize != ~integrityArchiveSize)
            {
                throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_ARCHIVE_SIZE, new Object[]{m_archiveSize, ~integrityArchiveSize}));
            }
            ((IDictionary<string, object>)m_properties)["archive.size"] = m_archiveSize;


            // read data offset position, ignore
            dataInputStream.ReadInt();

            // read CRC
            m_readCrc = ~dataInputStream.ReadInt();

            // read TLV entries
            m_tlvContainer = new TLVContainer(TLVTypeLength.TWO_BYTE);
            // Reads from the raw input, not from dataInputStream; both wrap the same stream, so
            // the position continues from the CRC field.
            m_tlvContainer.read(inputData);

            foreach (TLVEntry entry in m_tlvContainer.getEntries())
            {
                int tag = entry.getId();

                // Tags with no descriptor for this format are skipped and are not kept as
                // properties.
                ArchiverPropertyDescriptor prop = ArchiverPropertyConstants.getPropertyDescriptor(JCAR5Archive.FILE_FORMAT, tag);
                if (prop != null)
                {
                    switch (prop.getDatatype())
                    {
                        case seldelio.sm3.intern.archive.properties.datatype.DataType.UINTEGER :

                            try
                            {
                                setJCARProperty(tag, IlNumber.ToString(entry.getInt()));
                            }
                            catch (Exception e)
                            {
                                throw new ArchiverException(e);
                            }
                            break;
                        case seldelio.sm3.intern.archive.properties.datatype.DataType.UBYTE :

                            try
                            {
                                setJCARProperty(tag, IlNumber.ToString((int)entry.getByte()));
                            }
                            catch (Exception e)
                            {
                                throw new ArchiverException(e);
                            }
                            break;
                        case seldelio.sm3.intern.archive.properties.datatype.DataType.STRING :
                        // Any unlisted datatype is read as a string.
                        default :
                            setJCARProperty(tag, entry.getString());
                            break;
                    }//switch
                }
            }//foreach

            // init crc32
            int tlvLength = m_tlvContainer.getLength();
            // The TLV section is serialized again to feed the CRC, so the result must be
            // byte-for-byte the same as the original tag bytes for the CRC to match.
            this.m_tlvSection = m_tlvContainer.toByteData();
            m_crc32 = new Crc32();
            m_crc32.ComputeHash(m_tlvSection);

            // calculate padding in order for the entries to be aligned
            m_numberOfPaddingBytesHeader = calculateNumberOfPaddingBytes(
                        JCAR5Constants.HEADER_SIZE + tlvLength,
                        m_memoryAlignment);


            // readOut padding and update crc
            byte[] memoryPadding = new byte[m_numberOfPaddingBytesHeader];
            // Padding bytes are read and added to the CRC but their values are not checked.
            StreamTools.readBytes(dataInputStream, memoryPadding, 0, m_numberOfPaddingBytesHeader);
            m_crc32.ComputeHash(memoryPadding);
            return inputData;
        }

        /// <summary>
        /// Calls the recursive build process to build the entry tree.
        /// </summary>
        /// <param name="inputStream"></param>
        /// <returns></returns>
        private JCAREntry readJCAREntry(Stream inputStream)
        {
            // Parses one entry and its subtree in depth-first order; directories call this
            // recursively once for each child.
            DataInputStream dataReader = new DataInputStream(inputStream);
            short complementedHeaderSize = dataReader.ReadShort();
            short headerSize = dataReader.ReadShort();
            // The first short must be the bitwise complement of the second.
            if (~complementedHeaderSize != headerSize)
            {

                // check the offset read with the expected value
                throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_ARCHIVE_MISMATCH_HEADER_SIZE, new Object[]
                    {~complementedHeaderSize, headerSize}));
            }

            // Entry header size, which is not used.
            dataReader.ReadInt();
            // entryHeaderSize
            int actualFileLength = dataReader.ReadInt();
            dataReader.ReadInt();
            dataReader.ReadUnsignedShort();
            // entryTypeAttributes
            int entryTypeAttributes = dataReader.ReadUnsignedShort();

            // The date is packed into 16 bits; the result is discarded, but an invalid month or
            // day still throws from DateTime.
            int creationDate = dataReader.ReadUnsignedShort();

            convertCreationDate(creationDate);


            String fileName = dataReader.ReadUTF();
            // Names are padded to a 4-byte boundary; for example, a 5-byte name is followed by 3
            // fill bytes. This uses StringUtil's byte length and does not include ReadUTF's length
            // prefix.
            if (StringUtil.GetBytes(fileName).Length % 4 != 0)
            {
                int paddingBytes = 4
                        - (StringUtil.GetBytes(fileName).Length % 4);
                byte[] padding = new byte[paddingBytes];
                StreamTools.readBytes(dataReader, padding, 0, paddingBytes);

            }
            // check type and build corresponding entry object
            if (JCAR5Constants.ENTRY_TYPE_FILE == (entryTypeAttributes & JCAR5Constants.ENTRY_ATTRIBUTE_MASK_TYPE))
            {// ENTRY_TYPE_FILE

                // The length is checked against the remaining data before allocating, so a
                // corrupted length cannot request a huge array.
                if (actualFileLength < 0
                        || (inputStream.CanSeek && actualFileLength > inputStream.Length - inputStream.Position))
                {
                    throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_ARCHIVE_SIZE, new Object[]
                        { actualFileLength, inputStream.CanSeek ? inputStream.Length - inputStream.Position : 0 }));
                }

                byte[] fileContent = new byte[actualFileLength];
                if (StreamTools.readBytes(dataReader, fileContent, 0, actualFileLength) != actualFileLength)
                {
                    throw new InvalidOperationException();
                }


                bool fileCompressed = false;
                // file is compressed
                if (JCAR5Constants.ENTRY_ATTRIBUTE_MASK_COMPRESSED == (entryTypeAttributes & JCAR5Constants.ENTRY_ATTRIBUTE_MASK_COMPRESSED))
                {// ENTRY_TYPE_MASK_COMPRESSED
                    fileCompressed = true;

                    // Compressed entries always fail here, so a compressed file entry is never
                    // returned.
                    throw new ArchiverException(JCAR5Archive.STR_DECOMPRESSION_NOT_SUPPORTED);

                }

                JCAREntry fileEntry = new JCAREntry(fileName, new MemoryStream(fileContent), fileCompressed);

                // File data is padded to 4 bytes as well; for example, a length of 10 is followed
                // by 2 skipped bytes.
                if ((actualFileLength % 4) != 0)
                {

                    int padding = 4 - (actualFileLength % 4);
                    byte[] fileAlignment = new byte[padding];
                    StreamTools.readBytes(dataReader, fileAlignment, 0, padding);
                }
                return fileEntry;
            } else
            {
                if ((entryTypeAttributes & JCAR5Constants.ENTRY_ATTRIBUTE_MASK_TYPE) == JCAR5Constants.ENTRY_TYPE_DIRECTORY)
                {
                    // ENTRY_TYPE_DIRECTORY

                    JCAREntry dirEntry = new JCAREntry(fileName, (Stream)null, false);

                    int numberOfChilds = dataReader.ReadInt();

                    // Each child has at least a 4-byte offset, so a count larger than a quarter of
                    // the remaining bytes cannot be valid.
                    if (inputStream.CanSeek && numberOfChilds > (inputStream.Length - inputStream.Position) / 4)
                    {
                        throw new ArchiverException(MessageFormat.Format(JCAR5Archive.MSG_INVALID_ARCHIVE_SIZE, new Object[]
                            { numberOfChilds, (inputStream.Length - inputStream.Position) / 4 }));
                    }

                    // Child offsets are skipped; children are read in order, directly after the
                    // list.
                    for (int i = 0; i < numberOfChilds; i++)
                    {
                        dataReader.ReadInt();
                        // childOffset

                    }
                    for (int i = 0; i < numberOfChilds; i++)
                    {
                        dirEntry.addChild(readJCAREntry(inputStream));
                    }
                    return dirEntry;
                }
            }
            // Entry types other than file and directory give null; inside a directory, that null
            // is passed to addChild.
            return null;
        }

        /// <summary>
        /// Recursive method to create the jcar entry structure while reading from input stream.
        /// </summary>
        /// <param name="parentPath">the currently processed parentpath</param>
        /// <param name="dirEntry">the currently processed dir entry</param>
        /// <param name="entries">the databasew where to add the new entry</param>
        private void buildChildren(String parentPath, JCAREntry dirEntry, SortedList<String, Stream> entries)
        {
            // Children are visited in SortedList order, so the output is ordered by name at each
            // level.
            SortedList<String, JCAREntry> childs = dirEntry.getChildren();

            foreach (JCAREntry child in childs.Values)
            {
                Collections.Put(entries, parentPath + child.getName(), child.getContent());
                // Non-short-circuit "&" evaluates hasChildren even for files.
                if (child.isDirectory() & child.hasChildren())
                {
                    buildChildren(parentPath + child.getName() + JCAR5Constants.PATH_SEPARATOR, child, entries);
                }

            }
        }

        /// <summary>
        /// Converts the date info from the TLV header into a readable date
        /// </summary>
        /// <param name="creationDate">the datefield</param>
        /// <returns>readable date</returns>
        private static DateTime convertCreationDate(int creationDate)
        {
            // Bits 15 to 9 are years since 1980, bits 8 to 5 are the month, and bits 4 to 0 are
            // the day. For example, 0x3A21 gives 29 + 1980 = 2009, month 1, day 1.
            int year = ((creationDate & 0xfe00) >> 9) + 1980;
            int month = ((creationDate & 0x1e0) >> 5);
            int day = (creationDate & 0x1f);

            DateTime date = new DateTime(year, month, day);
            return date;

        }

        /// <summary>
        /// Returns null until createArchive has been called.
        /// </summary>
        public IDictionary<String, Stream> getParsedInputList()
        {
            return m_parsedInputList;
        }

        #region IArchiveDecoder Members

        /// <summary>
        /// Returns the properties of this archive.
        /// </summary>
        /// <param name="input">stream with the data </param>
        /// <returns>the properties</returns>
        public virtual IProperties getProperties(Stream input)
        {
            // A null stream gives empty properties instead of throwing.
            if (input == null)
            {
                return PropertiesFactory.createEmpty();
            }
            // This reads and moves past the header, and adds TLV properties to this instance, so
            // repeated calls with the same instance pile them up.
            readArchiveHeader(input);
            IProperties properties = PropertiesFactory.createFromProperties(m_jcarProperties);
            properties.putAll(m_properties);
            return properties;
        }

        /// <summary>
        /// Verifies whether the input stream is a valid archive.
        /// </summary>
        /// <param name="input"> the input stream</param>
        /// <exception cref="ArchiverException"> if the verify operation fails</exception>
        public virtual void verifyArchive(Stream input)
        {

            // Verification throws ArchiverException on any mismatch and returns normally only when
            // size and CRC both match.
            if (input == null)
            {
                throw new ArgumentException(JCAR5Archive.STR_INPUT_NULL);
            }

            readArchiveHeader(input);
            // The CRC running value from readArchiveHeader must still be intact, so checkContent
            // has to follow directly on the same instance.
            checkContent(input);

            return;
        }

        /// <summary>
        /// Determines whether the file of the given file format is an archive.
        /// </summary>
        /// <param name="input">the input stream</param>
        /// <returns> a boolean</returns>
        public virtual bool isArchive(Stream input)
        {
            // Reads 8 bytes and does not rewind, so callers must not expect the stream to be at
            // its start afterwards.
            if (input == null)
            {
                return false;
            }

            DataInputStream dataInputStream = new DataInputStream(input);

            // check magic
            int magic = dataInputStream.ReadInt();
            if (JCAR5Constants.JCAR_MAGIC != magic)
            {
                return false;
            }

            // check major version
            int formatMajorVersion = dataInputStream.ReadShort();
            if (JCAR5Constants.FORMAT_MAJOR_5 != formatMajorVersion)
            {
                return false;
            }

            // check minor version
            int formatMinorVersion = dataInputStream.ReadShort();
            if (formatMinorVersion != JCAR5Constants.FORMAT_MINOR)
            {
                return false;
            }

            // Only the magic and exact version 5.0 are checked; the size and CRC are not.
            return true;
        }

        #endregion

    }// class archive

}
