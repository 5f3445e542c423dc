namespace seldelio.sm3.onlinemode
{
    /// <summary>
    /// Callback for online-mode.
    /// </summary>
    /// <param name="xml">xml string in online-mode</param>
    /// <param name="errorCode">error code</param>
    public delegate void OnlineModeCallback(string xml, OnlineModeErrorCode errorCode);
}
