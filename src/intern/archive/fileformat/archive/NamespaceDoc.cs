namespace seldelio.sm3.intern.archive.fileformat.archive {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
