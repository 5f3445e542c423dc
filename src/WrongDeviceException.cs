/*
 * Exception type that can be raised with or without an explanatory message.
 */
using System;

namespace seldelio.sm3 {
    public class WrongDeviceException : Exception {
        public WrongDeviceException() {
        }

        public WrongDeviceException(string error)
            :base(error) {
        }
    }
}
