namespace seldelio.sm3.intern.image {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
