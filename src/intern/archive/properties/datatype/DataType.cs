using System;

namespace seldelio.sm3.intern.archive.properties.datatype {

	/// <summary>
	/// Enum type describing datatype of property.
	/// </summary>
	public enum DataType {
		/// <summary>
		/// CUSTOM is zero, so an unset DataType reads as CUSTOM.
		/// </summary>
		CUSTOM,
		BOOLEAN,
		BYTE,
		UBYTE,
		SHORT,
		USHORT,
		INTEGER,
		UINTEGER,
		LONG,
		FLOAT,
		DOUBLE,
		STRING,
		STRING_LIST
	}
}
