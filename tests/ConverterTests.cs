/*
 * Checks the two 1-bit image encoders, the calcCS checksum over a text stream and the assembly
 * properties. Every input image comes from createPng and is white except the listed pixels, so the
 * expected bytes follow from those coordinates alone.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using seldelio.sm3.intern.image;
using seldelio.sm3.parametermode;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// A white PNG of the given size with the given pixels black.
        /// </summary>
        internal static byte[] createPng(int width, int height, params (int x, int y)[] darkPixels)
        {
            // A new Bitmap starts with transparent pixels, so every pixel is painted white before
            // the dark ones are set.
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                        bitmap.SetPixel(x, y, Color.White);
                foreach ((int x, int y) in darkPixels)
                    bitmap.SetPixel(x, y, Color.Black);
                MemoryStream png = new MemoryStream();
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }

        [Fact]
        public void jcif0005_data_holds_rows_of_whole_bytes_with_dark_pixels_set()
        {
            // Rows are padded to whole bytes, most significant bit first, so a 10-pixel row takes
            // 2 bytes and 3 rows take 6. Pixel (0,0) sets 0x80 in byte 0. Pixel (9,2) is in row 2,
            // byte 2·2+1 = 5, at bit 9−8 = 1 from the top, which gives 0x40.
            byte[] data = BitmapTo1BitJcif0005Converter.create1BitJcif0005Data(createPng(10, 3, (0, 0), (9, 2)));

            Assert.Equal(new byte[] { (byte)'J', (byte)'C', (byte)'I', (byte)'F', 0, 5, 0, 6, 0, 10, 0, 3, 0, 0, 0, 0x10 }, data[..16]);
            Assert.Equal(new byte[] { 0x80, 0, 0, 0, 0, 0x40 }, data[16..]);
            Assert.Throws<ArgumentException>(() => BitmapTo1BitJcif0005Converter.create1BitJcif0005Data(createPng(131, 2)));
        }

        [Fact]
        public void jcif_data_holds_bands_of_eight_rows_one_byte_a_column()
        {
            // Each band covers eight rows with one byte per column, the lowest bit for the top
            // row, so 9 rows make 2 bands of 10 bytes. (0,0) sets bit 0 of byte 0, (9,2) sets bit
            // 2 of byte 9 (0x04), and (1,8) sets bit 0 of byte 10 + 1 = 11.
            byte[] data = BitmapTo1BitJcifConverter.create1BitJcifData(createPng(10, 9, (0, 0), (9, 2), (1, 8)));

            Assert.Equal(new byte[] { (byte)'J', (byte)'C', (byte)'I', (byte)'F', 0, 1, 0, 1, 0, 10, 0, 9 }, data[..12]);
            byte[] bands = new byte[20];
            bands[0] = 0x01;
            bands[9] = 0x04;
            bands[11] = 0x01;
            Assert.Equal(bands, data[12..]);
            Assert.Throws<ArgumentException>(() => BitmapTo1BitJcifConverter.create1BitJcifData(createPng(2, 131)));
        }

        [Fact]
        public void calcCS_xors_little_endian_words_before_the_last_cs_tag()
        {
            // Only the 15 bytes before the last "<cs>" count. The last word has three bytes and
            // its missing high byte is zero, and a text with no tag gives 0.
            MemoryStream text = new MemoryStream(Encoding.UTF8.GetBytes("abcde<cs>1</cs><cs>99</cs>"));
            MemoryStream noTag = new MemoryStream(Encoding.UTF8.GetBytes("abcde"));

            // "abcd", "e<cs", ">1</", "cs>" as little-endian words
            Assert.Equal(0x64636261UL ^ 0x73633C65UL ^ 0x2F3C313EUL ^ 0x3E7363UL, ParameterMode.calcCS(text));
            Assert.Equal(0UL, ParameterMode.calcCS(noTag));
        }

        [Fact]
        public void assembly_properties_come_from_the_project_file()
        {
            Assert.Equal("seldelio.sm3", AssemblyProperties.getAssemblyTitle());
            Assert.Equal("1.0.0.0", AssemblyProperties.getVersion());
            Assert.Equal("1.0.0.0", AssemblyProperties.getFileVersion());
        }
    }
}
