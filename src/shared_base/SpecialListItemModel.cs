/*
 * Wraps an XML view node as a list item that always reports an action and reads its priority,
 * action target, title and subtitle from the node's attributes.
 */
using System;
using System.Xml;

namespace shared_base
{
    public class SpecialListItemModel : ListItemModel
    {
        public SpecialListItemModel(XmlNode viewNode, ListViewModel parentModel) : base(viewNode, parentModel)
        {
        }

        public override int getPriority()
        {
            // A missing or empty priority attribute gives 0; otherwise the attribute text is
            // converted, so "5" yields 5.
            return node.hasNonEmptyAttribute("priority") ? Convert.ToInt32(node.getAttribute("priority")) : 0;
        }

        public override bool hasAction()
        {
            return true;
        }

        public override string getActionTarget()
        {
            // The action target is the node's id attribute.
            return node.getNonEmptyAttribute("id");
        }

        public override string Title
        {
            get { return node.getAttribute("list_title", string.Empty); }

        }

        public override string SubTitle
        {
            get { return node.getAttribute("list_subtitle", string.Empty); }

        }
    }
}
