/*
 * Exception type with no message and only a parameterless constructor.
 */
using System;

namespace seldelio.sm3 {
    public class RecordingRunningException : Exception {
        public RecordingRunningException() {
        }
    }
}
