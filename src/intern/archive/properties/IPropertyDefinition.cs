using seldelio.sm3.intern.archive.properties.datatype;

namespace seldelio.sm3.intern.archive.properties {
	/// <summary>
	/// Entity interface for a property definition in the SM3 file.
	/// </summary>
	public interface IPropertyDefinition {

		/// <summary>
		/// Returns the property key (with path info!) for storage of the property value.
		/// </summary>
		/// <returns>Property key</returns>
		string getPropertyKey();

		/// <summary>
		/// Returns the property name
		/// </summary>
		/// <returns>Property name</returns>
		string getPropertyName();

		/// <summary>
		/// Returns the properties to this property definition.
		/// </summary>
		/// <returns>Properties</returns>
		IProperties getProperties();

		/// <summary>
		/// get icon ID
		/// </summary>
		/// <returns> icon ID</returns>
		string getIconID();

		/// <summary>
		/// Returns <code>true</code> if the property is readable, or
		/// <code>false</code> if the property is write only.
		/// </summary>
		/// <returns>
		/// True if the property is readable, or false if the property is write
		/// only.
		/// </returns>
		bool isReadable();

		/// <summary>
		/// returns <code>true</code> if the property is writable, or
		/// <code>false</code> if the property is read only.
		/// </summary>
		/// <returns>
		/// true if the property is writable, or false if the property is read
		/// only.
		/// </returns>
		bool isWritable();

		/// <summary>
		/// returns <code>true</code> if the property is optional, or
		/// <code>false</code> if the property is compulsory.
		/// </summary>
		/// <returns>
		/// true if the property is optional, or false if the property is
		/// compulsory.
		/// </returns>
		bool isOptional();

		/// <summary>
		/// get property format
		/// </summary>
		/// <returns> property format</returns>
		PropertyFormat getPropertyFormat();

		/// <summary>
		/// returns the Category for the property
		/// </summary>
		string getPropertyCategory();

		/// <summary>
		/// Returns the corresponding data type of
		/// the value of the associated property.
		/// </summary>
		/// <returns>datatype</returns>
		AbstractDataType getDataType();
	}
}
