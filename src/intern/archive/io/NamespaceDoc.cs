namespace seldelio.sm3.intern.archive.io {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
