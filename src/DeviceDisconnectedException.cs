/*
 * Thrown by RemoteCommand.filter when a four-byte reply holds the device-off code -50.
 */
using System;

namespace seldelio.sm3
{
    public class DeviceDisconnectedException : Exception
    {
        public DeviceDisconnectedException() { }
        public DeviceDisconnectedException(String error) : base(error) { }
    }
}
