/*
 * Exception type built only with a caller-supplied error message.
 */
using System;

namespace seldelio.sm3 {
    public class DeviceIncompatibleException : Exception {
        public DeviceIncompatibleException(string error)
            : base(error) {
        }
    }
}
