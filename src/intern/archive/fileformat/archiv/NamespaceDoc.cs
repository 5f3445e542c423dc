namespace seldelio.sm3.intern.archive.fileformat.archiv {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
