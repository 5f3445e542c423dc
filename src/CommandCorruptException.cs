/*
 * An exception type with no members of its own; callers recognise it by its type.
 */
using System;

namespace seldelio.sm3 {
    /// <summary>
    /// Adds nothing to Exception; only its type tells it apart.
    /// </summary>
    public class CommandCorruptException : Exception {
    }
}
