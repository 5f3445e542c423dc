namespace seldelio.sm3.intern {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
