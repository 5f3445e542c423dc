using System;
using System.Collections.Generic;
using seldelio.sm3.intern.archive.properties.intern;
using ILOG.J2CsMapping.Collections;


namespace seldelio.sm3.intern.archive.properties.intern.storage {
    /// <summary>
    /// Holds accumulated application specific settings.
    /// </summary>
    /// <since>7.0.0.0</since>
    /// 
    public class Settings 
    {
        /// <summary>
        /// Specifies the application settings
        /// </summary>
        /// <since>7.0.0.0</since>
        public IProperties workspaceProperties;

        /// <summary>
        /// Specifies the folder specific settings
        /// </summary>
        /// <since>7.0.0.0</since>
        public IDictionary<String, IProperties> folderProperties;

        /// <summary>
        /// Specifies the project specific settings
        /// </summary>
        /// <since>7.0.0.0</since>
        public IDictionary<String, IProperties> projectProperties;

        /// <summary>
        /// The workspace properties start as null; only the two maps are created here.
        /// </summary>
        public Settings() {
            folderProperties = new Dictionary<String, IProperties>();
            projectProperties = new Dictionary<String, IProperties>();
        }
    }
}
