/*
 * Partition kinds numbered 0 to 9; the four recording partitions take values 3 to 6.
 */
namespace seldelio.sm3.productionmode
{
    public enum PartitionType
    {
        FIRMWARE, FACTORY_SETTINGS, USER_SETTINGS,
        RECORDING_0, RECORDING_1, RECORDING_2, RECORDING_3, SETTINGS,
        HARDWIRED_LANGUAGES,
        CUSTOM_LANGUAGE
    }
}
