/*
 * Declares an empty class with only a public parameterless constructor.
 */
namespace seldelio.sm3.intern.archive.properties.datatype
{

    public class DataTypeExtension
    {
        public DataTypeExtension()
        {
        }
    }
}
