namespace shared_base
{
    /// <summary>
    /// For tokenizer checking to see if a token is required, optional, or excluded.
    /// </summary>
    public enum TokenAttribute
    {
        /// <summary>
        /// These values start at 0 in declaration order, so reordering them changes their stored
        /// numbers.
        /// </summary>
        Required,
        Optional,
        Excluded
    }
}
