namespace shared_base
{
    using System.Collections.Generic;

    /// <summary>
    /// Any code wishing to convert xml nodes into new nodes, will implement this interface,
   /// and return it. Then other code will expand the templates into blocks inside 
   /// the xml node.   
    /// </summary>
    public interface ContentTemplateProcessor
    {
        /// <summary>
        /// identify a node from another 
        /// </summary>
        /// <param name="node">the input XML node</param>
        /// <returns><code>true</code> if the node is a template</returns>
        bool isTemplate(XmlNode node);

        /// <summary> build new nodes
        /// </summary>
        /// <param name="node">the input XML node</param>
        List<XmlNode> replace(XmlNode node);


    }
}
