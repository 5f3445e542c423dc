/*
 * Error codes delivered with the XML to the online-mode callback.
 */
namespace seldelio.sm3.onlinemode
{
    /// <summary>
    /// Error codes for onlinemode
    /// </summary>
    public enum OnlineModeErrorCode
    {
        /// <summary>
        /// Set to zero; the later members count up from it, so SENSOR_LOST is 7.
        /// </summary>
        NO_PROBLEM = 0,
        BATTERY_LOW,
        BUFFER_OVERFLOW,
        DEVICE_DISCONNECTED,
        READ_ERROR,
        PARSE_ERROR,
        ONLINE_MODE_EXITED,
        SENSOR_LOST
    }
}
