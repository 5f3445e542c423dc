/*
 * Exception carrying a native error code, with the inner exception's message on a second line.
 */
using System;

namespace seldelio.sm3 {
    public class NativeException : Exception {
        /// <summary>
        /// innerException must not be null, because its Message is read while the base message is
        /// built.
        /// </summary>
        public NativeException(int lastError, Exception innerException)
            : base("NativeException with error code " + lastError + "\n" + innerException.Message, innerException) {
        }
    }
}
