/*
 * Converts encoded image bytes into a JCIF blob whose 1-bit pixels are packed in horizontal bands
 * eight rows high. After decoding and the 130x130 check, each pixel is blended over white and
 * becomes a set bit when any channel is under 127. Each byte holds eight vertically stacked pixels
 * of one column, and the data follows a 12-byte header.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace seldelio.sm3.intern.image {
    public class BitmapTo1BitJcifConverter {
        public static byte[] create1BitJcifData(byte[] sourceData) {
            using var bitmap = new Bitmap(new MemoryStream(sourceData));
            var height = bitmap.Height;
            var width = bitmap.Width;

            if(height > 130 || width > 130) {
                throw new ArgumentException("Image size to big, max allowed size: 130x130, given: " + width + "x" + height);
            }

            // Height is rounded up to whole bands of 8 rows, so a height of 20 gives 3 bands and
            // width*3 bytes.
            var bitmapHeightInBands = height % 8 == 0 ? height/8 : height/8 + 1;
            var bitmapSize = width*bitmapHeightInBands;
            var bitmapData = new byte[bitmapSize];

            for(int y = 0; y < height; y++) {
                for(int x = 0; x < width; x++) {
                    var color = bitmap.GetPixel(x, y);

                    // Transparent pixels blend toward white (255), so they stay unset.
                    var alpha = color.A/255f;

                    var red = color.R*alpha + 255f*(1 - alpha);
                    var green = color.G*alpha + 255f*(1 - alpha);
                    var blue = color.B*alpha + 255f*(1 - alpha);

                    if(red < 127 || green < 127 || blue < 127) {
                        // The top row of each band goes in bit 0. For example, pixel (x=5, y=10)
                        // in a 40-wide image lands in byte 5+40*1 = 45 at bit 10%8 = 2.
                        bitmapData[x + width*(y/8)] |= (byte) (1 << (y%8));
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
            completeData.Add((byte) 0x01);
            completeData.Add((byte) 0x00);
            completeData.Add((byte) 0x01);

            // Width is written big-endian; its high byte is 0 within the 130 limit.
            var widthHighByte = (byte) ((width >> 8) & 0xFF);
            var widthLowByte = (byte) (width & 0xFF);
            completeData.Add(widthHighByte);
            completeData.Add(widthLowByte);

            // The high height position reuses widthHighByte, which is 0 for every accepted size,
            // followed by the height's low byte.
            var heightLowByte = (byte) (height & 0xFF);
            completeData.Add(widthHighByte);
            completeData.Add(heightLowByte); // The latest Jcar PIC cannot handle more than 8 bit here

            // Actual picture data
            completeData.AddRange(bitmapData);

            return completeData.ToArray();
        }
    }
}
