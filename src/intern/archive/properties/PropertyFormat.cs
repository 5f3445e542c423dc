namespace seldelio.sm3.intern.archive.properties {
	/// <summary>
	/// Describes how the property value should be visualized.
	/// </summary>
	public enum PropertyFormat {
		/// <summary>
		/// Visualization hint only; BOOLEAN here is separate from DataType.BOOLEAN.
		/// </summary>
		BOOLEAN, DECIMAL, HEXADECIMAL, STRING, PATH, COLOR, VERSION
	}
}
