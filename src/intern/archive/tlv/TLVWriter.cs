using ILOG.J2CsMapping.IO;
using ILOG.J2CsMapping.Util;

namespace seldelio.sm3.intern.archive.tlv
{

	using System.IO;
    using System.Collections.Generic;
	using System.Text;
	using seldelio.sm3.intern.archive.fileformat.archive;
	using IProperties = seldelio.sm3.intern.archive.properties.IProperties;
    using System;
    using seldelio.sm3.intern.archive.fileformat;

    /// <summary>
    /// TLVWriter creates a TLV - File similar to the JCTF - format.
    /// The TLV-File will consist of a file header, TLV_SECTION and CHECKSUM_SECTION. 
    /// </summary>
    public class TLVWriter
    {
        /// <summary>
        /// Only returned by getFileFormat; createTLV writes its own magic and version constants.
        /// </summary>
        private static readonly FileFormat FILE_FORMAT = new FileFormat(FileType.TLV, TLVVersion.TLV_1);

		/// <summary>
		/// Properties path of the tlv type length. Possible values are {oneByte | twoByte}
		/// </summary>
		public const string TLV_TYPE_LENGTH_PROPERTY = "tlvTypeLength";
		/// <summary>
		/// Properties path of the tlv. 
		/// </summary>
		public const string TLV_PROPERTY_NODE = "tlv";
		/// <summary>
		/// Magic number of jctf.
		/// </summary>
		public const int JCTF_MAGIC = 0x4a435446;
		/// <summary>
		/// File format major number, currently 1.
		/// </summary>
		public const short FORMAT_MAJOR = 1;
		/// <summary>
		/// File format minor number, currently 0.
		/// </summary>
		public const short FORMAT_MINOR = 0;

		/// <summary>
		/// New line delimiter.
		/// </summary>
		private const string NEW_LINE = "\n";
		/// <summary>
		/// Four zero-padded hex digits after "0x"; TLVContainer.addAll parses this prefix back as
		/// hex.
		/// </summary>
		private const string FORMAT_HEX_4 = "0x%04x";
		private const char KEY_VALUE_DELIMITER = '=';

		/// <summary>
		/// withMapping methods only use UTF-8 encoding.
		/// </summary>
		private const string ENCODING = "UTF-8";
		

        private const int MAGIC_ENTRY_LENGTH = 4;
		private const int VERSION_FORMAT_ENTRY_LENGTH = 2;
		private const int SIZE_ENTRY_LENGTH = 4;
		private const int CRC_ENTRY_LENGTH = 4;
        /// <summary>
        /// 4 + 2 + 2 + 4 + 4 + 4 = 20 bytes: magic, major, minor, size, inverted size and CRC.
        /// </summary>
        private const int HEADER_FILE_SIZE = MAGIC_ENTRY_LENGTH + VERSION_FORMAT_ENTRY_LENGTH + VERSION_FORMAT_ENTRY_LENGTH + 
                                                SIZE_ENTRY_LENGTH + SIZE_ENTRY_LENGTH + CRC_ENTRY_LENGTH;

		/// <summary>
		/// Creates a TLV-File like in the JCTF based on the given properties and the write it to the output stream.
		/// </summary>
		/// <param name="outStream"> the output stream. </param>
		/// <param name="properties"> the properties. </param>
		/// <exception cref="IOException"> if an IO exception occurs. </exception>
        public static void createTLV(Stream outStream, IProperties properties)
        {
            DataOutputStream dos = new DataOutputStream(outStream);
            byte[] tlvSection = createTLVSection(properties);
            // The size includes the header: a 12-byte section gives 32.
            int fileSize = HEADER_FILE_SIZE + tlvSection.Length;
            Crc32 crc = new Crc32();
            // The CRC covers the TLV section only, not the header.
            crc.ComputeHash(tlvSection);
			dos.WriteInt(JCTF_MAGIC);
            dos.WriteShort(FORMAT_MAJOR);
            dos.WriteShort(FORMAT_MINOR);
            dos.WriteInt(fileSize);
            // The bitwise complement of the size, stored next to it; for example, 32 gives -33.
            dos.WriteInt(fileSize ^ -1);
            int crcValue = (int)crc.CrcValue;
            dos.WriteInt(crcValue);
			dos.Write(tlvSection, 0, tlvSection.Length);
            // Flushed but not closed, so outStream stays open for the caller.
            dos.Flush();
        }
		/// <summary>
		/// Creates a TLV-File like in the JCTF based on the given properties and saves it in a byte[].
		/// </summary>
		/// <param name="properties"> the properties. </param>
		/// <returns> byte the JCTF like byte array. </returns>
		/// <exception cref="IOException"> if an IO exception occurs. </exception>
        public static byte[] createTLV(IProperties properties)
        {
            // The stream overload writes the header, so both overloads give the same bytes.
            MemoryStream jctf = new MemoryStream();
            createTLV(jctf, properties);
            return jctf.ToArray();
        }

		/// <summary>
		/// Creates the tlv section including the section end.
		/// </summary>
		/// <param name="properties"> the properties to be converted into tlv </param>
		/// <returns> tlv section </returns>
		private static byte[] createTLVSection(IProperties properties)
		{
			// Defaults to two-byte type ids when the property is absent.
			string tlvLengthStr = properties.get(TLV_TYPE_LENGTH_PROPERTY, TLVTypeLength.TWO_BYTE.getName());
			// An unrecognised name parses to null, and the container constructor then fails.
			TLVTypeLength tlvLength = TLVTypeLength.parse(tlvLengthStr);
			TLVContainer tlvContainer = new TLVContainer(tlvLength);
			IProperties tlv = properties.getProperties(TLV_PROPERTY_NODE);
			// Without a tlv node, the section holds only the terminator.
			if(tlv != null)
			{
				tlvContainer.addAll(tlv);
			}
			return tlvContainer.toByteData();
		}
		
		/// <summary>
		/// Converts properties into a TLV. 
		/// The properties keys will be substituted by numbers specified in the mapping file, 
		/// while the TLV stores the number instead.
		/// 
		/// </summary>
		/// <param name="properties"> the properties to be tlv'ed. </param>
		/// <param name="mappingFile"> maps a String to a number, whereas the mapped 
		/// numbers will be used for creation of the TLV properties instead of the properties' keys. </param>
		/// <returns> the converted tlv properties. </returns>
		public static IDictionary<string, object> generateTLVWithMapping(IDictionary<string, object> properties, string mappingFile)
		{
			return generateTLVWithMapping(properties, new FileInfo(mappingFile));
		}
		/// <summary>
		/// Converts properties into a TLV. 
		/// The properties keys will be substituted by numbers specified in the mapping file, 
		/// while the TLV stores the number instead.
		/// 
		/// The mapping file needs to consist of pairs. 
		/// Each line has a key only apear once. 
		/// The key and value of the pair is seperated by a space followed by a '=' and another space.
		/// 
		/// Example:
		/// Key = value
		/// 
		/// The key represents the String of the propertie's key, 
		/// while the value has to a unique hex number written as a String,
		/// and specifies the key to be placed in the TLV. If a generation takes place and the mapping file don't not apear,
		/// a new one will be created. To prevent overriding of mappings between properties keys and tlv keys, set the
		/// mapping file to read only mode.
		/// 
		/// </summary>
		/// <param name="properties"> the properties to be tlv'ed. </param>
		/// <param name="mappingFile"> maps a String to a number, whereas the mapped 
		/// numbers will be used for creation of the TLV properties instead of the properties' keys. </param>
		/// <returns> the converted tlv properties. </returns>
		public static IDictionary<string, object> generateTLVWithMapping(IDictionary<string, object> properties, FileInfo mappingFile)
		{
			// Counter for new TLV keys; numbers already used as values in the mapping file are
			// skipped.
			int tlvKey = 0;
			Properties mappingProperties = new Properties();
			if (mappingFile.Exists)
			{
				try
				{
					// The mapping is read in full before Create below truncates the same file.
					using (Stream mappingStream = mappingFile.OpenRead()) mappingProperties.Load(mappingStream);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e.StackTrace);
					throw;
				}
			}

			StreamWriter sw = null;
            IDictionary<string, object> tlv = new Dictionary<string, object>();
			try
			{
				// Rewrites the mapping file from the current properties only, so keys loaded above
				// but absent from properties are not written back. If a later step throws, the
				// file keeps only the lines written so far.
				sw = new StreamWriter(mappingFile.Create(), System.Text.Encoding.GetEncoding(ENCODING));
                foreach(KeyValuePair<string, object> e in properties)
                {
                    string keyString = e.Key;
                    string hexValue = null;
                    if (mappingProperties.Count != 0 && mappingProperties.ContainsKey(keyString))
                    {
                        hexValue = (string) mappingProperties[keyString];
                    }
                    string tlvKeyString;
                    if (hexValue != null)
                    {
                        tlvKeyString = hexValue;
                    }
                    else
                    {
                        // Numbers held by any loaded mapping, even for a key not in properties,
                        // are skipped, so existing assignments stay unique.
                        tlvKeyString = StringUtil.Format(FORMAT_HEX_4, tlvKey++);
                        while(isInUse(tlvKeyString, mappingProperties))
                        {
                            tlvKeyString = StringUtil.Format(FORMAT_HEX_4, tlvKey++);
                        }
                    }
                    // Written as key = value, the form that is read back from this file on the
                    // next run.
                    sw.Write(keyString + " = " + tlvKeyString + NEW_LINE);
                    object value = e.Value;
                    // Add throws ArgumentException if two keys resolve to the same TLV key through
                    // the mapping file.
                    tlv.Add(tlvKeyString, value);
                }
			}
			catch (Exception e)
			{
				// throw; rethrows with the original stack trace.
				Console.Error.WriteLine(e.StackTrace);
				throw;
			}
			finally
			{
				try
				{
					if (sw != null)
					{
						// Closing writes out the mapping lines. An IOException on close is
						// ignored, so any exception from the try block still propagates.
						sw.Close();
					}
				}
				catch (IOException)
				{
				}
			}
			return tlv;
		}

		/// <summary>
		/// Creates conversation table between a properties entry number according to the properties
		/// and the according tlv number.
		/// </summary>
		/// <param name="propertiesFile"> the file of the properties </param>
		/// <param name="mappingFile"> the conversation table file </param>
		/// <returns> the conversation table, using the tlv number as key and the property as value. </returns>
		public static IDictionary<string, object> generateTLVWithMapping(string propertiesFile, string mappingFile)
		{
			return generateTLVWithMapping(new FileInfo(propertiesFile), new FileInfo(mappingFile));
		}
		/// <summary>
		/// Creates conversation table between a properties entry number according to the properties
		/// and the according tlv number.
		/// </summary>
		/// <param name="propertiesFile"> the file of the properties </param>
		/// <param name="mappingFile"> the conversation table file </param>
		/// <returns> the conversation table, using the tlv number as key and the property as value. </returns>
		public static IDictionary<string, object> generateTLVWithMapping(FileInfo propertiesFile, FileInfo mappingFile)
		{
			int tlvKey = 0;
			Properties mappingProperties = new Properties();
            if(mappingFile.Exists)
            {
                try
                {
                    using (Stream mappingStream = mappingFile.OpenRead()) mappingProperties.Load(mappingStream);
                }
                catch(Exception e)
                {
                    Console.Error.WriteLine(e.StackTrace);
                    throw;
                }
            }

            StreamWriter sw = null;
			IDictionary<string, object> tlv = new Dictionary<string, object>();
			try
			{
				using StreamReader properties = new StreamReader(propertiesFile.OpenRead(), System.Text.Encoding.GetEncoding(ENCODING));
				sw = new StreamWriter(mappingFile.Create(), System.Text.Encoding.GetEncoding(ENCODING));
				while (!properties.EndOfStream)
				{
					string propertyAndValue = properties.ReadLine();
					// Only the first delimiter splits, so a value may hold '=' itself; a line
					// without one (blank or comment) holds no property.
					string[] propertyAndValueArray = propertyAndValue.Split(KEY_VALUE_DELIMITER, 2);
					if (propertyAndValueArray.Length < 2)
					{
						continue;
					}
					// Key and value are trimmed. Values stay strings, so addAll stores them as
					// UTF-8 string entries.
					string keyString = propertyAndValueArray[0].Trim();

					string hexValue = null;
					if(mappingProperties.Count != 0 && mappingProperties.ContainsKey(keyString))
					{
						hexValue = (string) mappingProperties[keyString];
					}
					string tlvKeyString;
                    if(hexValue != null)
                    {
                        tlvKeyString = hexValue;
                    }
                    else
                    {
                        // Same key assignment as in the dictionary overload above.
                        tlvKeyString = StringUtil.Format(FORMAT_HEX_4, tlvKey++);
                        while (isInUse(tlvKeyString, mappingProperties))
                        {
                            tlvKeyString = StringUtil.Format(FORMAT_HEX_4, tlvKey++);
                        }
                    }
                       
                    sw.Write(keyString + " = " + tlvKeyString + NEW_LINE);
					tlv.Add(tlvKeyString, propertyAndValueArray[1].Trim());
				}
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e.StackTrace);
				throw;
			}
			finally
			{
				try
				{
					if(sw != null)
					{
						sw.Close();
					}
				}
				catch(IOException)
				{
				}
			}
			return tlv;
		}

		/// <summary>
		/// Checks if a tlv Key is mapped to a properties's key.
		/// </summary>
		/// <param name="tlvKey"> the tlv key </param>
		/// <param name="properties"> the tlv key to properties key mapping </param>
		/// <returns> true, tlv key exists. false, otherwise. </returns>
		private static bool isInUse(string tlvKey, Properties properties)
		{
			// A linear scan over the mapping values; every value is expected to be a string.
			if (properties.Count != 0)
			{
                foreach(object o in properties.Values)
                {
                    string val = (string) o;
                    if(val.Equals(tlvKey))
                    {
                        return true;
                    }
                }
			}
			return false;
		}

        public static FileFormat getFileFormat()
        {
            return FILE_FORMAT;
        }
    }

}
