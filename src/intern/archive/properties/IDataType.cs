namespace seldelio.sm3.intern.archive.properties
{
    /// <summary>
    /// The data type of a property value.
    /// </summary>
    public interface IDataType
    {
        System.String getID();

        System.Object getDefaultValue();

        /// <summary>
        /// Throws ArgumentException when the value does not fit this type.
        /// </summary>
        void verifyValue(System.Object value);
    }

    /// <summary>
    /// A data type of single values that can be parsed from text.
    /// </summary>
    public interface IPrimitiveDataType : IDataType
    {
        AliasTable getAliasTable();

        /// <summary>
        /// Throws ArgumentException when the text does not give a value of this type.
        /// </summary>
        System.Object parse(System.String value);
    }

    /// <summary>
    /// A data type whose values are lists of single values.
    /// </summary>
    public interface IPrimitiveListDataType : IPrimitiveDataType
    {
    }
}
