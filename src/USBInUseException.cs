/*
 * Exception type that adds no members to Exception.
 */
using System;

namespace seldelio.sm3 {
    public class USBInUseException : Exception {
    }
}
