/*
 * Named integer tags for factory-setting entries, held as compile-time constants with no behaviour
 * of their own. The scalar entries take 1 to 8 in sequence. The sixteen intro text lines take one
 * contiguous block, and the intro image sits apart at 50. Numbers 9 to 19 and 36 to 49 carry no
 * tag here.
 */
namespace seldelio.sm3.intern
{
    /// <summary>
    /// Has default internal access, so only code in this assembly can refer to these tags by name.
    /// </summary>
    class FactorySettingTags
    {
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HARDWARE_VERSION = 1;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_SERIAL_NUMBER = 2;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_PRODUCTION_DATE = 3;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_LAST_CALIBRATION_DATE = 4;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_CHARGE_NUMBER = 5;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_NAME = 6;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_HOST_NAME = 7;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_RESERVE = 8;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_0 = 20;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_1 = 21;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_2 = 22;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_3 = 23;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_4 = 24;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_5 = 25;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_6 = 26;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_7 = 27;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_8 = 28;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_9 = 29;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_10 = 30;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_11 = 31;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_12 = 32;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_13 = 33;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_14 = 34;
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_TEXT_15 = 35;       
        public const int SELDELIO_SM3_MODULES_PCC_FACTORY_SETTING_TAG_INTRO_IMAGE = 50;
    }
}
