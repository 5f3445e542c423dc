namespace seldelio.sm3.intern
{
    /// <summary>
    /// Receives a frame read from the device, registered per command id.
    /// </summary>
    internal delegate void CommandCallBack(RemoteCommand response);
}
