/*
 * Integer command IDs held as constants. All of them share the high byte 0xC0, so each fits in 16
 * bits.
 */
namespace seldelio.sm3.intern
{
    /// <summary>
    /// Internal to the assembly. The IDs from 0xC081 to 0xC094 run consecutively, so 0xC08A,
    /// decimal 49290, is the tenth.
    /// </summary>
    class RemoteCommandIDs
    {
        public const int COMMAND_RESET = 0xC081;
        public const int COMMAND_START_PRODUCTION_MODE = 0xC082;
        public const int COMMAND_STOP_PRODUCTION_MODE = 0xC083;
        public const int COMMAND_GET_DEVICE_PARAMETER = 0xC084;
        public const int COMMAND_SET_DEVICE_PARAMETER = 0xC085;
        public const int COMMAND_GET_SENSOR_PARAMETER = 0xC086;
        public const int COMMAND_SET_SENSOR_PARAMETER = 0xC087;
        public const int COMMAND_RESET_MINMAX = 0xC088;
        public const int COMMAND_READ_DISPLAY_VALUE = 0xC089;
        public const int COMMAND_READ_PARTITION = 0xC08A;
        public const int COMMAND_WRITE_PARTITION = 0xC08B;
        public const int COMMAND_GET_INPUT_INFO = 0xC08C;
        public const int COMMAND_RELOAD_SETTINGS = 0xC08D;
        public const int COMMAND_START_ONLINE_MODE = 0xC08E;
        public const int COMMAND_STOP_ONLINE_MODE = 0xC08F;
        public const int COMMAND_GET_ONLINE_VALUES = 0xC090;
        public const int COMMAND_READ_MEASUREMENT_DETAIL = 0xC091;
        public const int COMMAND_READ_MEASUREMENTS = 0xC092;
        public const int COMMAND_TEST_USB = 0xC093;
        public const int COMMAND_SET_DATETIME = 0xC094;
        /// <summary>
        /// Stands apart from the consecutive block at 0xC0AA, leaving 0xC095 to 0xC0A9 without a
        /// name here.
        /// </summary>
        public const int COMMAND_HEART_BEAT = 0xC0AA;
    }
}
