/*
 * Builds one node of a JCAR archive tree in memory and serializes it. A node made from an existing
 * file or a non-null stream becomes a file entry, and its bytes are read fully into memory and, if
 * requested, packed into a block table. A node with no content becomes a directory that collects
 * child entries by name. Each entry keeps a running count of its own serialized bytes as it is
 * built, and getSize adds the children's counts recursively. Calling write on the root emits the
 * whole tree: each header, then each directory's lookup table followed by its children in sorted
 * name order.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;


using seldelio.sm3.intern.archive.io;
namespace seldelio.sm3.intern.archive.jcar
{
    public class JCAREntry
    {

        private const string MSG_EXCEPTION_FILE_NOT_READABLE = "Source file {0} not readable.";

        private const string STR_EXCEPTION_ADDING_CHILD = "Can't add a child to an file entry.";

        /// <summary>
        /// The fixed fields that writeHeader emits before the name take 22 of these bytes: the size
        /// and its complement, three ints, then the index, type and date shorts.
        /// </summary>
        private const int FIXED_HEADER_SIZE = 24;

        /// <summary>
        /// The high bit of a 32-bit lookup slot marks a compressed block, and masking it off with
        /// its complement leaves the plain offset or length.
        /// </summary>
        private const int BLOCKSIZE_COMPRESSION_FLAG = unchecked((int)(0x80000000));

        private const int UCL_COMPRESSION_LEVEL = 10;

        /// <summary>
        /// Width of one lookup slot: the child count and each child offset in a directory, and each
        /// block offset in the packed layout.
        /// </summary>
        private const int SIZEOF_LOOKUPTABLE_OFFSET = 4;

        /// <summary>
        /// Fill byte for every padding run: after the name, after file data and after a directory's
        /// lookup table.
        /// </summary>
        private const byte PADDING_VALUE = unchecked((byte)(0xAA));

        /// <summary>
        /// Padded header length: 24 plus the UTF-8 name length, rounded up to the alignment; a
        /// 3-byte name with alignment 8 gives 27, rounded to 32.
        /// </summary>
        private int m_headerSize;

        private DateTime m_creationDate;

        private System.String m_name;

        /// <summary>
        /// Used both for the header size and for the padding written after the name.
        /// </summary>
        private int m_nameByteSize;

        private bool m_compress;

        /// <summary>
        /// The bytes written as file data: the raw content, or the block table from compressBytes
        /// when compression is on; empty for directories.
        /// </summary>
        private byte[] m_byteContent;

        /// <summary>
        /// A null value when prepareContentData runs marks a directory; for a file it afterwards
        /// holds a MemoryStream over m_byteContent.
        /// </summary>
        private System.IO.Stream m_content;

        private System.UInt16 m_type;

        /// <summary>
        /// This entry's own serialized size without children: the padded header, plus the padded
        /// data for a file, or the lookup table and its current padding for a directory.
        /// </summary>
        private int m_byteSize;

        /// <summary>
        /// Keyed and ordered by child name, which is also the order children are written in; stays
        /// null for file entries.
        /// </summary>
        private SortedList<string, JCAREntry> m_childEntries;

        //PRIVATE stored values

        private int m_parentOffset;

        /// <summary>
        /// Position among the parent's children, set by the parent in writeDirectoryData; stays 0
        /// for a root.
        /// </summary>
        private int m_fileIndex;

        //PADDING

        private int m_lastNumberOfPaddingByte;

        /// <summary>
        /// The constructors compute header and content padding with the default value, so sizes
        /// already in m_byteSize keep that alignment if setMemoryAlignment changes it later.
        /// </summary>
        private int m_memoryAlignment;

        /// <summary>
        /// An existing file becomes a file entry and its bytes are read in here; a path that does
        /// not exist yields a directory entry. An existing file that cannot be opened raises
        /// IOException before the name or any size is set.
        /// </summary>
        public JCAREntry(System.String name, FileInfo file, bool compress)
        {
            m_headerSize = FIXED_HEADER_SIZE;
            m_byteContent = new byte[0];
            m_memoryAlignment = JCAR5Constants.DEFAULT_MEMORY_ALIGNMENT;
            if (file.Exists && !canRead(file))
            {
                throw new System.IO.IOException(ILOG.J2CsMapping.Text.MessageFormat.Format(MSG_EXCEPTION_FILE_NOT_READABLE, new System.Object[]{
				file.Name}));
            }
            m_name = name;
            m_compress = compress;

            // The name's UTF-8 length is added and the header is then padded; with alignment 4, 24
            // + 5 = 29 gets 3 padding bytes to reach 32.
            m_nameByteSize = getUTF8ByteSize(name);
            m_headerSize += m_nameByteSize;

            m_headerSize += calculatePaddingNumberOfBytes(m_headerSize, m_memoryAlignment);
            m_byteSize = m_headerSize;

            m_creationDate = DateTime.Now;

            System.IO.FileStream contentStream = null;
            if (file.Exists)
            {
                contentStream = file.OpenRead();
            }
            m_content = contentStream;
            // This must come after m_byteSize holds the header size, because prepareContentData
            // adds the content part on top of it.
            prepareContentData();
        }

        /// <summary>
        /// A null stream yields a directory entry; any other stream yields a file entry whose
        /// content is read to its end here.
        /// </summary>
        public JCAREntry(System.String name, System.IO.Stream inputStream, bool compress)
        {
            m_headerSize = FIXED_HEADER_SIZE;
            m_byteContent = new byte[0];
            m_memoryAlignment = JCAR5Constants.DEFAULT_MEMORY_ALIGNMENT;

            m_name = name;
            m_compress = compress;

            m_nameByteSize = getUTF8ByteSize(name);
            m_headerSize += m_nameByteSize;

            m_headerSize += calculatePaddingNumberOfBytes(m_headerSize, m_memoryAlignment);
            m_byteSize = m_headerSize;

            m_creationDate = DateTime.Now;

            m_content = inputStream;
            prepareContentData();
        }

        /// <summary>
        /// Readability is probed by opening and closing the file; any exception counts as
        /// unreadable.
        /// </summary>
        private static bool canRead(FileInfo file)
        {
            try
            {
                file.OpenRead().Dispose();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The platform default encoding is used only if the UTF-8 lookup raises IOException.
        /// </summary>
        private int getUTF8ByteSize(System.String s)
        {
            try
            {
                return ILOG.J2CsMapping.Util.StringUtil.GetBytes(s, "UTF-8").Length;
            }
            catch (System.IO.IOException)
            {
                return ILOG.J2CsMapping.Util.StringUtil.GetBytes(s).Length;
            }
        }

        /// <summary>
        /// Sets the entry type from m_content and adds the content part to m_byteSize. For a file,
        /// the input stream is drained fully into memory, so the caller's stream is consumed.
        /// </summary>
        private void prepareContentData()
        {
            if (m_content != null)
            {
                //TYPE = FILE
                m_type = JCARFileTypes.TYPE_FILE;

                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                StreamTools.copyStreams(m_content, stream);
                m_byteContent = stream.ToArray();

                if (m_compress)
                {
                    m_byteContent = compressBytes(m_byteContent, JCAR5Constants.COMPRESSION_BLOCK_SIZE);
                }

                // The original stream is replaced, so getContent returns the stored, possibly
                // packed, bytes from their start.
                m_content = new System.IO.MemoryStream(m_byteContent);
            }
            else
            {
                //TYPE = DIRECTORY
                m_type = JCARFileTypes.TYPE_DIRECTORY;
                m_childEntries = new SortedList<string, JCAREntry>();

                m_byteContent = new byte[0];

                //LOOKUPTABLE-OFFSET=0  for empty directories
                m_byteSize += SIZEOF_LOOKUPTABLE_OFFSET;
            }
            // For a directory both additions are zero, since its content array is empty; a 10-byte
            // file with alignment 4 adds 10 + 2.
            m_byteSize += m_byteContent.Length;
            m_byteSize += calculatePaddingNumberOfBytes(m_byteContent.Length, m_memoryAlignment);
        }

        public System.String getName()
        {
            return m_name;
        }

        /// <summary>
        /// Packs the day into bits 0-4, the month into bits 5-8 and the years since 1980 into bits
        /// 9-15. Day 15, month 3 and year offset 20 give 15 | 96 | 10240 = 10351. A year offset
        /// outside 0-127 loses its high bits to the mask.
        /// </summary>
        public int create16BitDate(DateTime date)
        {
            //bit 0-4: day
            int bits = (date.Day & 0x1F);
            //bit 5-8: month
            bits |= ((date.Month << 5) & 0x1E0);
            //bit 9-15: year - 1980
            bits |= (((date.Year - 1980) << 9) & 0xFE00);
            return bits;
        }

        //You need to pass the input bytearray to be compressed (input) and the blocksize to be used (blocksize).
        //You will receive a complete new bytearray that has the compressed data.

        public byte[] compressBytes(byte[] input, int blockSize)
        {
            /*0x80000000 are the last 32 bits. 
              Because it's an unsigned integer, we only count down to 0x00000000 instead of 
              to -2,147,483,648 (-0x80000000). The missing last bit will be accounted 
              for by adding/substracting 0x80000000 afterwards.*/

            /*The diagram below shows the compressed data structure.
              -> uncompressed_size = total size of uncompressed data
              -> nr_of_blocks = amount of blocks
              -> block offset > 0x80000000 = compressed
              -> block offset < 0x80000000 = uncompressed
              -> blocksize = size of each decompressed block
              
              rule:  a compressed block may never be bigger
                     than the uncompressed block (e.g.
                     compressed block size: 50 bytes,
                     uncompressed size: 48 bytes = bad!
                     if(blocksize>input_size) block
                     stays uncompressed.
             
                      uncompressed_size    nr_of_blocks
              ========================================
              [UUUUUUUU][UUUUUUUU][NNNNNNNN] .....DATA
              ========================================
                  lookup table
              ========================================
              =Offset 1=[ 80 0 0 10 ] = 80000010 => compressed
              =Offset 2=[ 00 0 0 22 ] = 00000022 => uncompressed
              =Offset 3=[ 80 0 0 2B ] = ...
                        [  0 0 x x ]...
                        [  0 0 3 3 ] = 33, end of input
              ======================================== 
             */
            int nrOfBlocks = (input.Length + blockSize - 1) / blockSize;
            // The block count rounds up: 10 bytes with block size 4 give (10 + 3) / 4 = 3 blocks,
            // the last holding 2 bytes; empty input gives 0 blocks and only the two counts and an
            // end slot of 4.
            byte[][] compressedBlocks = (byte[][])ILOG.J2CsMapping.Collections.Arrays.CreateJaggedArray(typeof(byte), nrOfBlocks, blockSize * 2);
            // The stored length of each block; when set, the high flag bit marks the block as
            // compressed.
            int[] compressedBlockSize = new int[nrOfBlocks];
            byte[] decompressedBlock = new byte[blockSize];

            int pos = 0;
            int currentBlockSize;
            for (int i = 0; i < nrOfBlocks; i++)
            {
                /*last block? override preset block size with actual */
                currentBlockSize = blockSize;
                // Only the final block can be shorter; its length is what is left, e.g. 10 - 2 * 4
                // = 2.
                if (input.Length - pos < blockSize)
                {
                    currentBlockSize = input.Length - i * blockSize;
                    for (int j = currentBlockSize; j < blockSize; j++)
                    {
                        decompressedBlock[j] = 0;
                    }
                }

                Array.Copy(input, pos, decompressedBlock, 0, currentBlockSize);
                // A block with no compressed bytes (no UCL compressor is at hand, so every size
                // stays 0) or whose stored size is not below its raw size is copied as raw bytes,
                // without the flag bit, which marks compressed blocks only.
                if (compressedBlockSize[i] == 0 || compressedBlockSize[i] >= currentBlockSize)
                {
                    System.Array.Copy(input, pos, compressedBlocks[i], 0, currentBlockSize);
                    compressedBlockSize[i] = currentBlockSize;
                }
                // pos advances by the full block size, so after the short last block it passes the
                // end of the input, but the loop stops there.
                pos += blockSize;
            }

            //write data to output buffer
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            ILOG.J2CsMapping.IO.DataOutputStream dataOut = new ILOG.J2CsMapping.IO.DataOutputStream(outStream);
            try
            {
                //write uncompressed block size
                dataOut.WriteInt(input.Length);

                //write nr of blocks
                dataOut.WriteInt(nrOfBlocks);

                //data write the offset table
                //the offset is relative
                //compressed:      mask: 0x8zzzzzzz
                //uncompressed:    mask: 0x0zzzzzzz
                //z = bits for block size
                int currOffsetInBuf = SIZEOF_LOOKUPTABLE_OFFSET * (nrOfBlocks + 1);
                // Offsets count from the start of the lookup table, whose nrOfBlocks + 1 slots
                // come first. With blocks of 4, 4 and 2 bytes the slots read 16, 20 and 24, and
                // the end slot reads 26.
                for (int i = 0; i < nrOfBlocks; i++)
                {
                    // The flag bit is carried into the written slot, while the length used to
                    // advance the offset has it masked off.
                    int currBlockSize = compressedBlockSize[i] & ~BLOCKSIZE_COMPRESSION_FLAG;
                    dataOut.WriteInt(currOffsetInBuf | (compressedBlockSize[i] & BLOCKSIZE_COMPRESSION_FLAG));
                    currOffsetInBuf += currBlockSize;
                }

                //write file end offset
                dataOut.WriteInt(currOffsetInBuf);

                //data write the blocks with contents, each individually
                for (int i = 0; i < nrOfBlocks; i++)
                {
                    // Only the used bytes of each double-sized slot are written, so the data area
                    // is exactly the sum of the block lengths.
                    int currSize = compressedBlockSize[i] & ~BLOCKSIZE_COMPRESSION_FLAG;
                    outStream.Write(compressedBlocks[i], 0, currSize);
                }

            }
            catch (System.IO.IOException)
            {
                // An IOException while writing yields null instead of a partial buffer.
                return null;
            }
            finally
            {
                try
                {
                    // The finally block runs before the ToArray below, so any bytes the data
                    // writer still buffers reach the memory stream.
                    dataOut.Flush();
                }
                catch (System.IO.IOException)
                {
                }
            }

            return outStream.ToArray();
        }

        /// <summary>
        /// Adds the child under its name and grows this directory by one lookup slot plus
        /// recomputed padding. A file entry throws JCARException, and a duplicate name returns
        /// false with the size unchanged.
        /// </summary>
        public bool addChild(JCAREntry child)
        {
            if (m_type == JCARFileTypes.TYPE_FILE)
            {
                throw new JCARException(STR_EXCEPTION_ADDING_CHILD);
            }

            if (!m_childEntries.ContainsKey(child.getName()))
            {
                ILOG.J2CsMapping.Collections.Collections.Put(m_childEntries, child.getName(), child);

                m_byteSize += SIZEOF_LOOKUPTABLE_OFFSET;
                m_byteSize -= m_lastNumberOfPaddingByte;
                // Padding is recomputed over the whole table, the count slot plus one slot per
                // child, after the previous padding is removed. With alignment 8, one child gives
                // 8 bytes and no padding; two children give 12 bytes and 4 padding.
                m_lastNumberOfPaddingByte = calculatePaddingNumberOfBytes((m_childEntries.Count + 1) * SIZEOF_LOOKUPTABLE_OFFSET, m_memoryAlignment);
                m_byteSize += m_lastNumberOfPaddingByte;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the live list, or null for a file entry.
        /// </summary>
        public SortedList<string, JCAREntry> getChildren()
        {
            return m_childEntries;
        }

        public System.IO.Stream getContent()
        {
            return m_content;
        }

        public bool hasChildren()
        {
            // False for file entries, whose list is null, and for empty directories.
            return (m_childEntries != null && m_childEntries.Count != 0);
        }

        public bool isDirectory()
        {
            return m_type == JCARFileTypes.TYPE_DIRECTORY;
        }

        public bool isFile()
        {
            return m_type == JCARFileTypes.TYPE_FILE;
        }

        /// <summary>
        /// writeDirectoryData must run before the children are written, because it sets the parent
        /// offset and index that each child puts in its own header.
        /// </summary>
        public void write(System.IO.Stream outStream)
        {
            // HEADER
            writeHeader(outStream);

            if (m_type == JCARFileTypes.TYPE_DIRECTORY)
            {
                writeDirectoryData(outStream);
                // CONTENT : CHILDREN
                foreach (JCAREntry entry in m_childEntries.Values)
                {
                    entry.write(outStream);
                }
            }
            else if (m_type == JCARFileTypes.TYPE_FILE)
            {
                // CONTENT : DATA
                outStream.Write(m_byteContent, 0, m_byteContent.Length);
                // The data is padded to the alignment with the fill byte, matching the padding
                // counted into m_byteSize.
                byte[] padding = new byte[calculatePaddingNumberOfBytes(m_byteContent.Length, m_memoryAlignment)];
                for (int i = 0; i < padding.Length; i++)
                {
                    padding[i] = PADDING_VALUE;
                }
                outStream.Write(padding, 0, padding.Length);
            }
        }

        /// <summary>
        /// Header order: the size complement and the size as shorts, the total size, the content
        /// size, the parent offset, the index, the type bits, the packed date, the name, then fill
        /// bytes.
        /// </summary>
        private void writeHeader(System.IO.Stream os)
        {
            ILOG.J2CsMapping.IO.DataOutputStream dos = new ILOG.J2CsMapping.IO.DataOutputStream(os);

            // HEADER : SIZE (Longitudinal redundancy check 1)
            dos.WriteShort(~m_headerSize);
            // HEADER : SIZE (Longitudinal redundancy check 2)
            dos.WriteShort(m_headerSize);
            // HEADER : CURRENT FILE SIZE (with Padding and content of children)
            int childsize = getSize();
            // The size field is the recursive getSize plus the padding needed to align m_byteSize;
            // that padding is zero whenever m_byteSize is already a multiple of the alignment.
            int numberOfPaddingBytes = calculatePaddingNumberOfBytes(m_byteSize, m_memoryAlignment);
            dos.WriteInt(childsize + numberOfPaddingBytes);
            // HEADER : UNCOMPRESSED CONTENT SIZE
            if (m_type == JCARFileTypes.TYPE_DIRECTORY)
            {
                dos.WriteInt(0);
            }
            else
            {
                // Records the length of the stored bytes, which is the packed length when
                // compression was applied.
                dos.WriteInt(m_byteContent.Length);
            }
            // HEADER : PARENT OFFSET
            dos.WriteInt(m_parentOffset);
            // HEADER : FILE INDEX
            dos.WriteShort(m_fileIndex);
            // HEADER : TYPE + COMPRESSION + CREATION DATE
            System.UInt16 typeAttributes = 0;
            // Type and compression share one short; the compressed bit is set whenever compression
            // was requested at construction.
            typeAttributes |= m_type;
            if (m_compress)
            {
                typeAttributes |= JCARFileTypes.DATA_COMPRESSED;
            }
            dos.WriteShort(typeAttributes);
            // HEADER : 16 Bit date
            dos.WriteShort(create16BitDate(m_creationDate));

            //writing filename
            dos.WriteUTF(m_name);

            //writing padding bytes
            byte[] padding = new byte[calculatePaddingNumberOfBytes(m_nameByteSize, m_memoryAlignment)];
            for (int i = 0; i < padding.Length; i++)
            {
                padding[i] = PADDING_VALUE;
            }
            dos.Write(padding, 0, padding.Length);
        }

        /// <summary>
        /// Writes the child count and one offset per child, each measured from this directory's
        /// header start to that child's header. The first child comes right after the header, table
        /// and padding, and each later child comes after the previous child's full recursive size.
        /// </summary>
        private void writeDirectoryData(System.IO.Stream outStream)
        {
            ILOG.J2CsMapping.IO.DataOutputStream dos = new ILOG.J2CsMapping.IO.DataOutputStream(outStream);

            //write directory lookup table
            int numberOfBytesForLookupTableWithSize = (m_childEntries.Count + 1) * SIZEOF_LOOKUPTABLE_OFFSET;
            int numberOfPaddingBytes = calculatePaddingNumberOfBytes(numberOfBytesForLookupTableWithSize, m_memoryAlignment);
            // With a 32-byte header, two children and alignment 8, the table is 12 bytes plus 4
            // padding, so the first child sits at 48 and the second at 48 plus the first child's
            // getSize.
            int offsetToChild = m_headerSize + numberOfBytesForLookupTableWithSize + numberOfPaddingBytes;

            //Write size of lookup table
            dos.WriteInt(m_childEntries.Count);
            // For Each Child: Write lookup table entry
            int index = 0;
            foreach (JCAREntry entry in m_childEntries.Values)
            {
                // The child records the negated offset so it can step back to this directory; its
                // index is its position in name order.
                entry.setParentOffset(-offsetToChild);
                entry.setIndex(index);
                dos.WriteInt(offsetToChild);
                offsetToChild += entry.getSize();
                index++;
            }

            //Write padding bytes
            byte[] padding = new byte[numberOfPaddingBytes];
            for (int i = 0; i < padding.Length; i++)
            {
                padding[i] = PADDING_VALUE;
            }
            dos.Write(padding, 0, padding.Length);
        }

        /// <summary>
        /// Recursive: this entry's own bytes plus the full size of every descendant.
        /// </summary>
        public int getSize()
        {
            int size = 0;
            if (m_childEntries != null)
            {
                foreach (JCAREntry entry in m_childEntries.Values)
                {
                    size += entry.getSize();
                }
            }

            return m_byteSize + size;
        }

        //PROPERTIES

        public DateTime getCreationDate()
        {
            return m_creationDate;
        }

        public void setCreationDate(DateTime creationDate)
        {
            this.m_creationDate = creationDate;
        }

        public void setMemoryAlignment(int alignment)
        {
            m_memoryAlignment = alignment;
        }

        public void setParentOffset(int offset)
        {
            m_parentOffset = offset;
        }

        public void setIndex(int index)
        {
            m_fileIndex = index;
        }

        //HELPER METHODE
        private int calculatePaddingNumberOfBytes(int offset, int alignment)
        {
            // Returns the count needed to round the offset up to the next multiple of alignment:
            // 30 with alignment 8 needs 2, and 32 needs 0. An alignment of 0 throws
            // DivideByZeroException.
            if (offset % alignment != 0)
            {
                return alignment - (offset % alignment);
            }
            return 0;
        }

        /// <summary>
        /// Shows the name with its child count, which is 0 for file entries.
        /// </summary>
        public System.String toString()
        {
            return m_name + "(childs: " + (m_childEntries == null ? 0 : m_childEntries.Count) + ")";
        }
    }

    /// <summary>
    /// Raised by addChild when a child is added to a file entry.
    /// </summary>
    [System.Serializable]
    public class JCARException : ArchiverException
    {
        private const long serialVersionUID = 2226358355962237849L;

        public JCARException() : base()
        {
        }

        public JCARException(System.String message) : base(message)
        {
        }
    }
}
