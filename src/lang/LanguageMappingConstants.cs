using System.Collections.Generic;

namespace seldelio.sm3.lang
{
    /// <summary>
    /// Maps the string names of a language file to the TLV ids under which the device keeps its
    /// texts: one id per setting that the parameter mode XML names, in that order.
    /// </summary>
    internal static class LanguageMappingConstants
    {
        public static readonly Dictionary<string, string> mapping = new Dictionary<string, string>
        {
            { "disp", "0x0001" },
            { "autopowerTime", "0x0002" },
            { "contrast", "0x0003" },
            { "illuminationTime", "0x0004" },
            { "dispLine1", "0x0005" },
            { "dispLine2", "0x0006" },
            { "dispLine3", "0x0007" },
            { "dispLine4", "0x0008" },
            { "calc", "0x0009" },
            { "unitPressure", "0x000A" },
            { "unitTemp", "0x000B" },
            { "unitFlow", "0x000C" },
            { "unitSpeed", "0x000D" },
            { "unitPower", "0x000E" },
            { "unitCode", "0x000F" },
            { "language", "0x0010" }
        };
    }
}
