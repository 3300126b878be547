/*
 * Holds one editable form field of an email, read from a content model's node: the form ID, the
 * label, whether input is multiline ("1" means yes) and the current text. That text starts as the
 * content's text and can be replaced later.
 */
using System;

namespace shared_base
{
    public class EmailFormModel
    {
        public EmailFormModel(ContentModel contentModel, EmailInfoModel emailInfoModel)
        {
            this.EmailInfoModel = emailInfoModel;
            this.Content = contentModel.getText();
            this.Multiline = contentModel.getNode().getAttribute("multiline", "0").Equals("1");
            this.FormID = contentModel.getNode().getAttribute("form");
            this.Label = contentModel.getNode().getAttribute("label");
        }

        public string FormID { get; private set; }

        public bool Multiline { get; private set; }

        public string Label { get; private set; }

        public string Content { get; set; }

        public EmailInfoModel EmailInfoModel { get; private set; }

        public static bool hasForm(ContentModel contentModel)
        {
            XmlNode xmlNode = contentModel.getNode();
            // A "multiline" value of "0" still passes, since only non-emptiness of all three
            // attributes is checked.
            return xmlNode.hasNonEmptyAttribute("form") && xmlNode.hasNonEmptyAttribute("multiline") && xmlNode.hasNonEmptyAttribute("label");
        }

        public static string getFormID(ContentModel contentModel)
        {
            return contentModel.getNode().getNonEmptyAttribute("form");
        }
    }
}
