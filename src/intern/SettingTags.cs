/*
 * Integer tags naming settings-storage entries, grouped by purpose into numeric ranges with unused
 * gaps between the groups. The class holds only constants.
 */
namespace seldelio.sm3.intern
{
    /// <summary>
    /// Internal to the assembly. Nothing here checks that a tag is unique, so a new constant needs
    /// a number outside the ranges already used.
    /// </summary>
    class SettingTags
    {
        /// <summary>
        /// General device settings take tags 1 to 5 in sequence.
        /// </summary>
        public const int SETTINGS_STORAGE_TAG_VALUE_TYPE = 1;
        public const int SETTINGS_STORAGE_TAG_AUTOPOWER_OFF_TIME = 2;
        public const int SETTINGS_STORAGE_TAG_DISPLAY_CONTRAST = 3;
        public const int SETTINGS_STORAGE_TAG_BACKLIGHT_BRIGHTNESS = 4;
        public const int SETTINGS_STORAGE_TAG_BACKLIGHT_TIME = 5;
        /// <summary>
        /// The two external groups use the same suffix order, so an EXTERNAL2 tag is the matching
        /// EXTERNAL1 tag plus 10. For example, UNIT is 14 for the first group and 24 for the
        /// second.
        /// </summary>
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_SF = 10;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_AF = 11;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_ST = 12;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_AT = 13;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_UNIT = 14;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_FACTOR = 15;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_OFFSET = 16;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL1_SCALE = 17;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_SF = 20;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_AF = 21;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_ST = 22;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_AT = 23;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_UNIT = 24;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_FACTOR = 25;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_OFFSET = 26;
        public const int SETTINGS_STORAGE_TAG_EXTERNAL2_SCALE = 27;
        public const int SETTINGS_STORAGE_TAG_CHANNEL_LINE_0 = 30;
        public const int SETTINGS_STORAGE_TAG_CHANNEL_LINE_1 = 31;
        public const int SETTINGS_STORAGE_TAG_CHANNEL_LINE_2 = 32;
        public const int SETTINGS_STORAGE_TAG_CHANNEL_LINE_3 = 33;
        /// <summary>
        /// This is a single tag at 40. The tags after the unit block also start new tens: 60, 70,
        /// 80 and 100 each stand alone, while 90 to 92 and 110 to 111 are consecutive.
        /// </summary>
        public const int SETTINGS_STORAGE_TAG_CALCULATION_TYPE = 40;
        /// <summary>
        /// The unit tags run consecutively from 50 to 55.
        /// </summary>
        public const int SETTINGS_STORAGE_TAG_PRESSURE_UNIT = 50;
        public const int SETTINGS_STORAGE_TAG_TEMPERATURE_UNIT = 51;
        public const int SETTINGS_STORAGE_TAG_FLOW_UNIT = 52;
        public const int SETTINGS_STORAGE_TAG_SPEED_UNIT = 53;
        public const int SETTINGS_STORAGE_TAG_POWER_UNIT = 54;
        public const int SETTINGS_STORAGE_TAG_CODE_UNIT = 55;
        public const int SETTINGS_STORAGE_TAG_DRIVER_CONFIGURATION_DATA = 60;
        public const int SETTINGS_STORAGE_TAG_LANGUAGE = 70;
        public const int SETTINGS_STORAGE_TAG_BLINK_INTERVAL = 80;
        public const int SETTINGS_STORAGE_TAG_MAX_SENSORS = 90;
        public const int SETTINGS_STORAGE_TAG_MAX_CHANNELS = 91;
        public const int SETTINGS_STORAGE_TAG_DEVICE_VERSION = 92;
        public const int SETTINGS_STORAGE_TAG_DATE_FORMAT = 100;
        public const int SETTINGS_STORAGE_TAG_MASS_STORAGE_INDEX = 110;
        public const int SETTINGS_STORAGE_TAG_MEASUREMENT_FILE_COUNTER = 111;
    }
}
