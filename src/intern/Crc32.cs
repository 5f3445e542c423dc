namespace seldelio.sm3.intern
{
    /// <summary>
    /// The standard CRC-32 (polynomial 0xEDB88320, as zlib and Java compute it). Each ComputeHash
    /// call continues the same running CRC, so data fed in parts gives the CRC of the whole.
    /// </summary>
    internal class Crc32
    {
        private static readonly uint[] TABLE = createTable();

        private uint m_crc = 0xFFFFFFFF;

        private static uint[] createTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        /// <summary>
        /// The CRC of all the data fed in so far.
        /// </summary>
        public uint CrcValue
        {
            get { return m_crc ^ 0xFFFFFFFF; }
        }

        public uint ComputeHash(byte[] data)
        {
            return ComputeHash(data, 0, data.Length);
        }

        public uint ComputeHash(byte[] data, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                m_crc = TABLE[(m_crc ^ data[i]) & 0xFF] ^ (m_crc >> 8);
            }
            return CrcValue;
        }
    }
}
