using System;

namespace seldelio.sm3.intern.archive
{
    /// <summary>
    /// Thrown when an archive can not be created, read or verified.
    /// </summary>
    [Serializable]
    public class ArchiverException : Exception
    {
        public ArchiverException()
        {
        }

        public ArchiverException(String message) : base(message)
        {
        }

        public ArchiverException(Exception cause) : base(cause.Message, cause)
        {
        }
    }
}
