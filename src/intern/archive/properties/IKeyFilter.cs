namespace seldelio.sm3.intern.archive.properties
{
    /// <summary>
    /// Selects the keys that are copied from one properties node to another.
    /// </summary>
    public interface IKeyFilter
    {
        bool accept(string key);
    }
}
