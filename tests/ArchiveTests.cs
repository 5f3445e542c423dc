/*
 * Checks the archive layer end to end: TLVWriter and TLVContainer byte layouts, JCAR5Archive
 * creation, extraction, verification and refusals, JCAREntry content and dates, the properties
 * tree with its byte form, and the key-to-TLV-id mapping file. Each test builds its expected bytes
 * by hand and reads multi-byte fields big-endian through readInt. Files on disk are made in the
 * temp directory and deleted after use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using seldelio.sm3.intern.archive;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.intern.archive.properties;
using seldelio.sm3.intern.archive.properties.datatype;
using seldelio.sm3.intern.archive.properties.intern;
using seldelio.sm3.intern.archive.tlv;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class ArchiveTests
    {
        /// <summary>
        /// Reads four bytes big-endian, most significant first, so 0,0,0,35 gives 35. The top byte
        /// shifted by 24 lands in the sign bit, so a written complement such as ~35 comes back as
        /// the negative int -36.
        /// </summary>
        private static int readInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        [Fact]
        public void createTLV_writes_header_size_crc_and_the_tlv_node_sorted_by_id()
        {
            IProperties properties = PropertiesFactory.createEmpty();
            // The ids go in as hex strings under the "tlv" node and in reverse order, yet the
            // expected section lists them as ascending two-byte big-endian ids.
            properties.getProperties("tlv").put("0x0002", "de");
            properties.getProperties("tlv").put("0x0001", "abc");
            MemoryStream output = new MemoryStream();

            TLVWriter.createTLV(output, properties);

            byte[] tlv = output.ToArray();
            // Each entry is a two-byte id, a two-byte length and the bytes, and 0xFF 0xFF ends the
            // section. This section is 15 bytes, so the file is 20 + 15 = 35 bytes: offset 8 must
            // hold 35 and offset 12 must hold ~35 = -36.
            byte[] section = { 0, 1, 0, 3, (byte)'a', (byte)'b', (byte)'c', 0, 2, 0, 2, (byte)'d', (byte)'e', 0xFF, 0xFF };
            Assert.Equal("JCTF", Encoding.ASCII.GetString(tlv, 0, 4));
            Assert.Equal(new byte[] { 0, 1, 0, 0 }, tlv[4..8]);
            Assert.Equal(tlv.Length, readInt(tlv, 8));
            Assert.Equal(~tlv.Length, readInt(tlv, 12));
            // The CRC-32 covers only the section after the 20-byte header; the cast to int matches
            // the signed value readInt returns.
            Assert.Equal((int)System.IO.Hashing.Crc32.HashToUInt32(section), readInt(tlv, 16));
            Assert.Equal(section, tlv[20..]);
            // The byte-array overload must give the same bytes as the stream overload.
            Assert.Equal(tlv, TLVWriter.createTLV(properties));
        }

        [Fact]
        public void two_byte_tlv_data_reads_back_into_a_default_container()
        {
            // A 300-byte value needs two-byte lengths, since one byte caps a length at 255; 0x0102
            // has no value and 0x0103 holds a string. The container made without a type length
            // must read all of it and write it back byte for byte.
            TLVContainer written = new TLVContainer(TLVTypeLength.TWO_BYTE);
            written.add(0x0101, Enumerable.Range(1, 300).Select(i => (byte)i).ToArray());
            written.add(0x0102);
            written.add(0x0103, "ab");
            TLVContainer read = new TLVContainer();

            read.read(written.toByteData());

            Assert.Equal(written.toByteData(), read.toByteData());
        }

        private static byte[] createArchive(IProperties properties)
        {
            // One entry sits in a subdirectory, so extraction must also produce a directory entry.
            Dictionary<string, Stream> entries = new Dictionary<string, Stream>();
            entries.Add("LanguageResourceSM_0.tlv", new MemoryStream(Encoding.UTF8.GetBytes("first file")));
            entries.Add("dir/second.bin", new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }));
            MemoryStream output = new MemoryStream();
            new JCAR5Archive().createArchive(entries, output, properties);
            return output.ToArray();
        }

        [Fact]
        public void an_archive_extracts_to_its_files_and_verifies()
        {
            IProperties properties = PropertiesFactory.createEmpty();
            properties.getProperties("tlv").put("name", "languages");
            byte[] archive = createArchive(properties);

            // A null second argument is accepted, and every key comes back with a leading slash.
            IDictionary<string, Stream> entries = new JCAR5Archive().extractArchive(new MemoryStream(archive), null);

            // The ordinal SortedSet makes the check independent of the dictionary's order. The
            // root and dir appear as entries of their own, and a directory's stream is null.
            Assert.Equal(new[] { "/", "/LanguageResourceSM_0.tlv", "/dir", "/dir/second.bin" }, new SortedSet<string>(entries.Keys, StringComparer.Ordinal));
            Assert.Equal("first file", new StreamReader(entries["/LanguageResourceSM_0.tlv"]).ReadToEnd());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, ((MemoryStream)entries["/dir/second.bin"]).ToArray());
            Assert.Null(entries["/dir"]);
            // verifyArchive throws ArchiverException on a bad archive, so getting past this line
            // is the check. The date check after it packs 2009-12-31 as (29 << 9) | (12 << 5) | 31
            // = 14848 + 384 + 31 = 15263.
            new JCAR5Archive().verifyArchive(new MemoryStream(archive));
            // entry dates: years since 1980, month 1 to 12, day
            Assert.Equal((29 << 9) | (12 << 5) | 31, new JCAREntry("/", (Stream)null, false).create16BitDate(new DateTime(2009, 12, 31)));
            // The "name" key given under "tlv" is read back from the archive's properties under id
            // 258, which is 0x0102.
            Assert.Equal("languages", new JCAR5Archive().getProperties(new MemoryStream(archive)).get("258", null));
        }

        [Fact]
        public void an_entry_reads_a_file_and_stores_compressed_content_as_raw_blocks()
        {
            // 600 bytes make one full 512-byte block plus 88 bytes, so the compressed layout holds
            // two blocks.
            byte[] data = Enumerable.Range(0, 600).Select(i => (byte)(i * 3 + 1)).ToArray();
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, data);
            MemoryStream expected = new MemoryStream();
            // The expected header is five big-endian ints: 600, 2, the offsets 12 and 524, and the
            // end offset 612. The first offset, 12, equals the size of the three-offset table that
            // starts at byte 8, so block data starts at byte 20 and the two blocks take 512 and 88
            // bytes.
            foreach (int value in new[] { 600, 2, 12, 12 + 512, 12 + 600 })
            {
                expected.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
            }
            expected.Write(data);

            JCAREntry fromFile = new JCAREntry("a.bin", new FileInfo(file), false);
            JCAREntry compressed = new JCAREntry("a.bin", new MemoryStream(data), true);

            // The file is gone before getContent is called, so the entry must hold its bytes from
            // the moment it is built.
            File.Delete(file);
            Assert.Equal(data, ((MemoryStream)fromFile.getContent()).ToArray());
            // uncompressed size, block count, the block offsets (no flag: stored raw), end offset
            Assert.Equal(expected.ToArray(), ((MemoryStream)compressed.getContent()).ToArray());
        }

        [Fact]
        public void an_archive_with_a_wrong_crc_or_size_is_refused()
        {
            byte[] archive = createArchive(PropertiesFactory.createEmpty());
            // Flipping one bit ten bytes from the end keeps the length the same, and verifyArchive
            // must report a CRC failure.
            byte[] wrongContent = (byte[])archive.Clone();
            wrongContent[wrongContent.Length - 10] ^= 0x01;
            // Byte 11 is changed by 4 while every byte is still present, and extractArchive must
            // refuse this with a message naming the size.
            byte[] wrongSize = (byte[])archive.Clone();
            wrongSize[11] ^= 0x04;
            // Dropping the last four bytes must fail verification on size, not on CRC.
            byte[] cut = archive[..(archive.Length - 4)];

            Assert.Contains("CRC", Assert.Throws<ArchiverException>(() => new JCAR5Archive().verifyArchive(new MemoryStream(wrongContent))).Message);
            Assert.Contains("size", Assert.Throws<ArchiverException>(() => new JCAR5Archive().extractArchive(new MemoryStream(wrongSize), null)).Message);
            Assert.Contains("size", Assert.Throws<ArchiverException>(() => new JCAR5Archive().verifyArchive(new MemoryStream(cut))).Message);
        }

        [Fact]
        public void an_unknown_property_or_compression_mode_is_refused()
        {
            // Only known keys and modes are accepted: "colour" under "tlv" and the compression
            // mode "zip" must each fail archive creation, with the offending name in the message.
            IProperties unknownProperty = PropertiesFactory.createEmpty();
            unknownProperty.getProperties("tlv").put("colour", "blue");
            IProperties unknownMode = PropertiesFactory.createEmpty();
            unknownMode.getProperties("compression").put("mode", "zip");

            Assert.Contains("colour", Assert.Throws<ArchiverException>(() => createArchive(unknownProperty)).Message);
            Assert.Contains("zip", Assert.Throws<ArchiverException>(() => createArchive(unknownMode)).Message);
        }

        [Fact]
        public void properties_bytes_load_back_with_values_and_lists()
        {
            // A plain value, an int and a list of strings go through toBytes and createFromData.
            // The first ten bytes alone must throw PropertiesException rather than give a partial
            // tree.
            IProperties properties = PropertiesFactory.createEmpty();
            properties.put("name", "sm3");
            properties.putInt("count", 42);
            properties.putList("languages", new List<string> { "en", "de" });

            IProperties loaded = PropertiesFactory.createFromData(properties.toBytes());

            Assert.Equal("sm3", loaded.get("name", null));
            Assert.Equal(42, loaded.getInt("count", 0));
            Assert.Equal(new[] { "en", "de" }, loaded.getList("languages", null));
            Assert.Throws<PropertiesException>(() => PropertiesFactory.createFromData(properties.toBytes()[..10]));
        }

        [Fact]
        public void property_paths_with_a_custom_separator_reach_the_same_nodes_and_equal_trees_are_equal()
        {
            IProperties first = PropertiesFactory.createEmpty();
            // With "." as separator, this call creates compression, mode and ucl as nested nodes,
            // and the repeated lookup below must return this same instance.
            IProperties node = first.getProperties("compression.mode.ucl", ".");
            node.put("level", "10");
            first.putList("languages", new List<string> { "en", "de" });
            IProperties second = PropertiesFactory.createFromProperties(first);

            Assert.Same(node, first.getProperties("compression.mode.ucl", "."));
            // compression has exactly one child, mode, so the path created no extra nodes.
            Assert.Equal(new[] { "mode" }, first.getProperties("compression", ".").getChildrenNames());
            Assert.True(((Properties)first).exists("compression.mode.ucl", "."));
            Assert.True(first.Equals(second));
            // The copy starts equal to first. Changing level in the copy alone makes the trees
            // unequal, which shows the copy does not share that node with first.
            second.getProperties("compression/mode/ucl").put("level", "9");
            Assert.False(first.Equals(second));
        }

        [Fact]
        public void data_types_give_their_default_for_an_absent_key_and_a_removed_child_can_come_back()
        {
            // With the key absent, here from an empty tree, getShort gives the default 8080.
            UShortDataType port = new UShortDataType("port");
            port.setDefaultValue(8080);
            CustomDataType group = new CustomDataType("group");
            group.addChildDataType(port);

            // After removal and re-adding, port must appear exactly once among the children.
            group.removeChildDataType(port);
            group.addChildDataType(port);

            Assert.Equal(8080, port.getShort(PropertiesFactory.createEmpty(), "port"));
            Assert.Equal(new IDataType[] { port }, group.getChildren());
        }

        [Fact]
        public void the_mapping_file_gives_each_key_a_tlv_id_and_keeps_it_next_time()
        {
            // A fresh Guid path is used instead of GetTempFileName, so the mapping file does not
            // exist before the first call.
            string mappingFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".map");
            try
            {
                // The first call numbers contrast 0x0000 and language 0x0001.
                IDictionary<string, object> first = TLVWriter.generateTLVWithMapping(
                    new Dictionary<string, object> { { "contrast", "50" }, { "language", "1" } }, mappingFile);
                // The second call passes language alone and keeps its 0x0001 from the mapping
                // file. Afterwards the file lists only language.
                IDictionary<string, object> second = TLVWriter.generateTLVWithMapping(new Dictionary<string, object> { { "language", "2" } }, mappingFile);

                Assert.Equal(new Dictionary<string, object> { { "0x0000", "50" }, { "0x0001", "1" } }, first);
                Assert.Equal(new Dictionary<string, object> { { "0x0001", "2" } }, second);
                Assert.Equal("language = 0x0001\n", File.ReadAllText(mappingFile));
            }
            finally
            {
                File.Delete(mappingFile);
            }
        }

        [Fact]
        public void a_properties_file_maps_its_property_lines_and_a_missing_one_throws()
        {
            string propertiesFile = Path.GetTempFileName();
            string mappingFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".map");
            // The comment and the blank line get no id. "url = a=b" splits at its first "=" with
            // the surrounding spaces dropped, so its value is "a=b".
            File.WriteAllText(propertiesFile, "# device texts\n\nurl = a=b\ncontrast = 50\n");
            try
            {
                IDictionary<string, object> tlv = TLVWriter.generateTLVWithMapping(propertiesFile, mappingFile);

                Assert.Equal(new Dictionary<string, object> { { "0x0000", "a=b" }, { "0x0001", "50" } }, tlv);
                // Ids follow line order, url 0x0000 then contrast 0x0001, and the mapping file
                // keeps that order.
                Assert.Equal("url = 0x0000\ncontrast = 0x0001\n", File.ReadAllText(mappingFile));
                // A missing properties file surfaces as FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => TLVWriter.generateTLVWithMapping(propertiesFile + ".missing", mappingFile));
            }
            finally
            {
                File.Delete(propertiesFile);
                File.Delete(mappingFile);
            }
        }
    }
}
