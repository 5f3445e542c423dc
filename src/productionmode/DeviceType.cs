/*
 * Names the two device kinds, analog or CAN, with ANALOG as 0.
 */
namespace seldelio.sm3.productionmode
{
    public enum DeviceType
    {
        ANALOG,
        CAN
    }
}
