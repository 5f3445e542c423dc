/*
 * An exception type with no extra fields, told apart only by its type.
 */
using System;

namespace seldelio.sm3 {
    /// <summary>
    /// Declares no members, so only Exception's default constructor applies.
    /// </summary>
    public class CommandUnknownException : Exception {
    }
}
