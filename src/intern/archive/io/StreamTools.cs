using System.IO;

namespace seldelio.sm3.intern.archive.io
{
    public class StreamTools
    {
        /// <summary>
        /// Reads until count bytes are in the buffer or the stream ends, and returns how many were
        /// read.
        /// </summary>
        public static int readBytes(Stream input, byte[] buffer, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = input.Read(buffer, offset + done, count - done);
                if (read <= 0)
                {
                    break;
                }
                done += read;
            }
            return done;
        }

        /// <summary>
        /// Copies the rest of the input to the output.
        /// </summary>
        public static void copyStreams(Stream input, Stream output)
        {
            input.CopyTo(output);
        }
    }
}
