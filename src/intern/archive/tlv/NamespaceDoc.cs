namespace seldelio.sm3.intern.archive.tlv {
    /// <summary>
    /// Only needed for ndoc as namespace summary.
    /// </summary>
    class NamespaceDoc
    {
    }
}
