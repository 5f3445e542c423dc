/*
 * Holds one device input's description: a unit type and six float values, all set once by the
 * constructor and read-only from outside.
 */
namespace seldelio.sm3.intern
{
	public class InputInfo
	{
	    public UnitType unitType { get; private set; }
	    public float minValue { get; private set; }
	    public float maxValue { get; private set; }
	    public float scaleValue { get; private set; }
	    public float offsetValue { get; private set; }
	    public float afValue { get; private set; }
	    public float atValue { get; private set; }

	    /// <summary>
	    /// Parameters are positional, with af and at last here, unlike their place in the device
	    /// answer.
	    /// </summary>
	    public InputInfo( UnitType unitType, float minValue, float maxValue, float scaleValue, float offsetValue, float afValue, float atValue )
	    {
	        this.unitType = unitType;
	        this.minValue = minValue;
	        this.maxValue = maxValue;
	        this.scaleValue = scaleValue;
	        this.offsetValue = offsetValue;
	        this.afValue = afValue;
	        this.atValue = atValue;
	    }
	}
}
