/*
 * Turns encoded image bytes into a JCIF blob whose pixels are packed row by row, one bit each. The
 * image is decoded with System.Drawing and rejected above 130x130. Each pixel is blended over
 * white by its alpha and becomes a set bit when any channel falls below 127. A fixed 16-byte
 * header with width and height is placed before the pixel data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace seldelio.sm3.intern.image {

    /// <summary>
    /// Converts any bitmap to a 1-bit-per-pixel Jcar image, data is arranged in rows padded to whole bytes
    /// </summary>
    public class BitmapTo1BitJcif0005Converter {
        public static byte[] create1BitJcif0005Data(byte[] sourceData) {
            // The bitmap is disposed when the method ends. sourceData must be in a format GDI+ can
            // decode, otherwise the constructor throws.
            using var bitmap = new Bitmap(new MemoryStream(sourceData));
            var height = bitmap.Height;
            var width = bitmap.Width;

            if(height > 130 || width > 130) {
                throw new ArgumentException("Image size to big, max allowed size: 130x130, given: " + width + "x" + height);
            }

            // Each row is padded to whole bytes, so a width of 10 gives (10+7)/8 = 2 bytes per
            // row, and a 10x3 image needs 6 bytes.
            var bitmapWidthInBytes = (width + 7) / 8;
            var bitmapSize = bitmapWidthInBytes * height;
            var bitmapData = new byte[bitmapSize];

            for(int y = 0; y < height; y++) {
                for(int x = 0; x < width; x++) {
                    var color = bitmap.GetPixel(x, y);

                    // This blends the pixel over white, so a fully transparent pixel (A=0) becomes
                    // 255 on every channel and stays unset, while an opaque pixel keeps its
                    // colour.
                    var alpha = color.A / 255f;

                    var red = color.R * alpha + 255f * (1 - alpha);
                    var green = color.G * alpha + 255f * (1 - alpha);
                    var blue = color.B * alpha + 255f * (1 - alpha);

                    // A pixel counts as dark if any single channel is below 127, so pure red
                    // (255,0,0) is set as well.
                    if(red < 127 || green < 127 || blue < 127) {
                        // The leftmost pixel takes the most significant bit. For example, x=10 on
                        // row 1 of a 2-byte-wide image goes to index 2*1+1 = 3 with mask 1<<(7-2)
                        // = 0x20.
                        var bitmapIndex = bitmapWidthInBytes * y + x / 8;
                        var bitmapMask = 1 << (7 - (x & 7));
                        bitmapData[bitmapIndex] |= (byte) bitmapMask;
                    }
                }
            }

            var completeData = new List<byte>();

            // JCIF header
            completeData.Add((byte) 'J');
            completeData.Add((byte) 'C');
            completeData.Add((byte) 'I');
            completeData.Add((byte) 'F');
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x05); // 0005
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x06);

            // Width is written big-endian as two bytes; for any width up to 130 the high byte is
            // 0.
            var widthHighByte = (byte) ((width >> 8) & 0xFF);
            var widthLowByte = (byte) (width & 0xFF);
            completeData.Add(widthHighByte);
            completeData.Add(widthLowByte);

            // Height takes two header bytes, a high byte and then its low byte. The high position
            // is filled from widthHighByte, which is 0 for every size that passes the 130 check.
            var heightLowByte = (byte) (height & 0xFF);
            completeData.Add(widthHighByte);
            completeData.Add(heightLowByte); // The latest Jcar PIC cannot handle more than 8 bit here

            // These four bytes complete the 16-byte header that comes before the pixel data.
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x10);

            // Actual picture data
            completeData.AddRange(bitmapData);

            return completeData.ToArray();
        }
    }
}
