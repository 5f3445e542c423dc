namespace seldelio.sm3.parametermode
{
    /// <summary>
    /// Enumeration of valid CAN ParameterSet Scales.
    /// </summary>
    public enum Scales : uint
    {
        /// <summary>
        /// Backed by uint; OTHER is zero and so the default scale.
        /// </summary>
        OTHER,
        PRESSURE,
        TEMPERATURE,
        FLOW,
        SPEED,
        POWER
    }
}
