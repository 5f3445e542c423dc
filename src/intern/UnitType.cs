namespace seldelio.sm3.intern
{
    /// <summary>
    /// Unit of a device input, as 0xC08C reports it; UNKNOWN marks an input that is not there.
    /// EXTERNAL is the 4-20 mA input, whose value range is the aux range.
    /// </summary>
    public enum UnitType
    {
        UNKNOWN = 0,
        EXTERNAL,
        PRESSURE,
        TEMPERATURE,
        FLOW,
        SPEED,
        POWER,
        CODE,
        FREQUENCY,
        VOLTAGE,
        CURRENT,
        CURRENT_HIGH_RES
    }
}
