using System;

namespace seldelio.sm3.intern {
    class Compatibility {
        /// <summary>
        /// Compared numerically as major.minor, so the leading zeros carry no meaning.
        /// </summary>
        internal const string MINIMAL_DEVICE_SOFTWARE_VERSION = "00.15";

        /// <summary>
        /// Major is compared first, then minor, as integers, so 00.9 counts as older than 00.15.
        /// Missing or non-numeric parts count as 0, and parts after the second are ignored.
        /// deviceVersion must not be null.
        /// </summary>
        public static bool isCompatible(string deviceVersion) {
            int minMajor = 0;
            int minMinor = 0;

            int devMajor = 0;
            int devMinor = 0;

            bool isCompatible = false;

            var minVersion = MINIMAL_DEVICE_SOFTWARE_VERSION;
            var minVersionSplit = minVersion.Split('.');

            if(minVersionSplit.Length > 0) {
                Int32.TryParse(minVersionSplit[0], out minMajor);

                if(minVersionSplit.Length > 1) {
                    Int32.TryParse(minVersionSplit[1], out minMinor);
                }
            }

            var deviceSplit = deviceVersion.Split('.');

            if(deviceSplit.Length > 0) {
                Int32.TryParse(deviceSplit[0], out devMajor);

                if(deviceSplit.Length > 1) {
                    Int32.TryParse(deviceSplit[1], out devMinor);
                }
            }

            // If the device major is higher than the minimum, it is always supported
            // e.g. minimum 00.15, device 01.05 => supported
            if(devMajor > minMajor) {
                isCompatible = true;
            }

            // If the device major matches the minimum, we need to check the minor
            // e.g. device 00.10 => not supported, device 00.15 => supported
            else if(devMajor == minMajor) {
                isCompatible = devMinor >= minMinor;
            }
            // If the device major is lower than the minimum, there's no way
            // e.g. device 00.15, minimum 01.00 => not supported
            else {
                isCompatible = false;
            }
            return isCompatible;
        }
    }
}
