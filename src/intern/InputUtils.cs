/*
 * Reads the description of every device input and turns channel and unit codes into display
 * labels. readInputInfos sends one query per input index and gathers the answers into a 16-element
 * array; getInputType uses that array to choose between channel variants, and getUnitName maps a
 * unit type to its unit text.
 */
namespace seldelio.sm3.intern
{
    using seldelio.sm3.productionmode;

	internal static class InputUtils
	{
		/// <summary>
		/// One command per input index, 0 to 15. The answer fields must be read in this order.
		/// </summary>
		public static InputInfo[] readInputInfos(AbstractSM3Device device)
		{
			// Slot i holds the answer for input i; getInputType later reads slots 2, 3, 6, 7, 10,
			// 11, 14 and 15.
			InputInfo[] inputinfo = new InputInfo[16];
			for (int i = 0; i < 16; ++i)
			{
				// A new command per index, carrying the index as its only int argument.
				RemoteCommand rcInput = new RemoteCommand(RemoteCommandIDs.COMMAND_GET_INPUT_INFO);
				rcInput.writeInt(i);
				RemoteCommand rcInputAnswer = device.writeCommandWaitForReponse(rcInput);

				// The int is cast to UnitType without a range check, so a code with no matching
				// case ends in getUnitName's "unknown" default.
				UnitType unitType = (UnitType)rcInputAnswer.readInt();
				float afValue = rcInputAnswer.readFloat();
				float atValue = rcInputAnswer.readFloat();
				float minValue = rcInputAnswer.readFloat();
				float maxValue = rcInputAnswer.readFloat();
				float scaleValue = rcInputAnswer.readFloat();
				float offsetValue = rcInputAnswer.readFloat();

				// The constructor takes min, max, scale and offset before af and at, so the locals
				// are passed in a different order than they were read.
				inputinfo[i] = new InputInfo(unitType, minValue, maxValue, scaleValue, offsetValue, afValue, atValue);
			}
			return inputinfo;
		}

		/// <summary>
		/// Analog devices name only codes 1, 2, 5 and 6; any other device type uses codes 1 to 16.
		/// Other codes give "unknown". inputInfos is read only for codes 2, 6, 10 and 14, which
		/// need the 16 entries that readInputInfos returns.
		/// </summary>
		public static string getInputType(DeviceType deviceType, int channelType, InputInfo[] inputInfos)
		{
		    if (deviceType == DeviceType.ANALOG)
            {
                switch (channelType)
                {
                    case 1:
                        return "IN1";
                    case 2:
                        return "IN1T";
                    case 5:
                        return "IN2";
                    case 6:
                        return "IN2T";
                    default:
                        return "unknown";
                }
            }
            else
            {
                switch (channelType)
                {
                    case 1:
                        return "CAN1";
                    case 2:
                    {
                        // Code 2 gives A if input 2 or 3 has a known unit, else T: UNKNOWN and
                        // PRESSURE give CAN1A, two UNKNOWNs give CAN1T.
                        if (inputInfos[2].unitType != UnitType.UNKNOWN || inputInfos[3].unitType != UnitType.UNKNOWN)
                        {
                            return "CAN1A";
                        }
                        return "CAN1T";
                    }
                    case 3:
                        return "CAN1B";
                    case 4:
                        return "CAN1C";
                    case 5:
                        return "CAN2";
                    case 6:
                    {
                        // Same test shifted by four inputs per group: code 6 checks inputs 6 and
                        // 7.
                        if (inputInfos[6].unitType != UnitType.UNKNOWN || inputInfos[7].unitType != UnitType.UNKNOWN)
                        {
                            return "CAN2A";
                        }
                        return "CAN2T";
                    }
                    case 7:
                        return "CAN2B";
                    case 8:
                        return "CAN2C";
                    case 9:
                        return "CAN3";
                    case 10:
                    {
                        if (inputInfos[10].unitType != UnitType.UNKNOWN || inputInfos[11].unitType != UnitType.UNKNOWN)
                        {
                            return "CAN3A";
                        }
                        return "CAN3T";
                    }
                    case 11:
                        return "CAN3B";
                    case 12:
                        return "CAN3C";
                    case 13:
                        return "CAN4";
                    case 14:
                    {
                        if (inputInfos[14].unitType != UnitType.UNKNOWN || inputInfos[15].unitType != UnitType.UNKNOWN)
                        {
                            return "CAN4A";
                        }
                        return "CAN4T";
                    }
                    case 15:
                        return "CAN4B";
                    case 16:
                        return "CAN4C";
                    default:
                        return "unknown";
                }
            }
		}

        /// <summary>
        /// Any unit type without its own case gives "unknown".
        /// </summary>
        public static string getUnitName(UnitType unitType, string externalUnitName)
		{
		    switch (unitType)
            {
                case UnitType.EXTERNAL:
                    // A null external name falls back to percent.
                    if (externalUnitName != null)
                    {
                        return externalUnitName;
                    }
                    return "%";

                case UnitType.PRESSURE:
                    return "bar";
                case UnitType.TEMPERATURE:
                    return "°C";
                case UnitType.FLOW:
                    return "L/min";
                case UnitType.SPEED:
                    return "RPM";
                case UnitType.POWER:
                    return "W";
                case UnitType.CODE:
                    return "ISO";
                case UnitType.FREQUENCY:
                    return "Hz";
                case UnitType.VOLTAGE:
                    return "V";
                case UnitType.CURRENT:
                    return "A";
                case UnitType.CURRENT_HIGH_RES:
                    return "mA";
                default:
                    return "unknown";
            }
		}
	}

}
