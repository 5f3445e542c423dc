/*
 * Display test patterns numbered 0 to 9, with NO_TEST as the enum's default value.
 */
namespace seldelio.sm3.productionmode
{
    public enum DisplayTestPattern
    {
        NO_TEST,
        VERTICAL_EVEN,
        VERTICAL_ODD,
        HORIZONTAL_EVEN,
        HORIZONTAL_ODD,
        ALL_ON,
        ALL_ON_BOX,
        ALL_OFF,
        ALL_OFF_BOX,
        BOUNDARY
    }
}
