/*
 * Reads metadata of the assembly that contains this code through reflection. Each getter takes the
 * first matching custom attribute and returns null when it is absent, except getVersion, which
 * falls back to the assembly name's version.
 */
using System.Linq;
using System.Reflection;

namespace seldelio.sm3 {
    public static class AssemblyProperties {
        public static string getFileVersion() {
            // GetExecutingAssembly is the assembly holding this class, so the result describes
            // this library and not the calling application.
            var fileVersion =
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true).
                    FirstOrDefault() as AssemblyFileVersionAttribute;
            return fileVersion == null ? null : fileVersion.Version;
        }

        public static string getVersion() {
            var versionAttribute =
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyVersionAttribute), true).
                    FirstOrDefault() as AssemblyVersionAttribute;
            // The compiler keeps AssemblyVersion in the assembly name, not as an attribute.
            return versionAttribute == null ? Assembly.GetExecutingAssembly().GetName().Version.ToString() : versionAttribute.Version;
        }

        public static string getAssemblyTitle() {
            var assemblyTitle =
                Assembly.GetExecutingAssembly().GetCustomAttributes(typeof (AssemblyTitleAttribute), true).
                    FirstOrDefault() as AssemblyTitleAttribute;
            return assemblyTitle == null ? null : assemblyTitle.Title;
        }
    }
}
