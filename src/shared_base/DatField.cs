namespace shared_base
{
    /**
     * this is very similar to the mont properties,
     * except that all items are enumerated so they can be tested as either attribute or tag
     */

    public enum DatField
    {
        /// <summary>
        /// All four kinds of node data use this one enum, so the same test works on tags and on
        /// attributes.
        /// </summary>
        TAG, ATTRIBUTES, TEXT, CHILDREN
    }
}
