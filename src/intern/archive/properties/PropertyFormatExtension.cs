namespace seldelio.sm3.intern.archive.properties {
	/// <summary>
    /// Extended property key format helper.
    /// 
    /// <since>7.0.0.0</since>
    /// </summary>
    public class PropertyFormatExtension {
        public PropertyFormatExtension() { }
        
    }
}
