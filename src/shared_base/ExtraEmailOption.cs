/*
 * Reads a page's extra email settings (address, subject, body, whether to attach screenshots, and
 * up to ten JSON templates) and builds the body text by splicing generated blocks into it. create
 * returns an option only for pages with an email address. applyTemplateToContent then expands the
 * templates in their listed order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace shared_base
{
    public class ExtraEmailOption
    {
        public ExtraEmailOption(PageModel pageModel)
        {
            Address = pageModel.getNode().getNonEmptyAttribute("email_address");
            Subject = pageModel.getNode().getNonEmptyAttribute("email_subject");
            Content = pageModel.getNode().getNonEmptyAttribute("email_content");
            EmailScreenshots = pageModel.getNode().getAttribute("email_screenshots", "0").Equals("1");
            Templates = new List<string>();
            // Reads template0 to template9 and stops at the first missing key, so a gap hides all
            // later templates.
            for (int i = 0; i < 10; i++)
            {
                string key = "template" + i;
                if (!pageModel.getNode().hasNonEmptyAttribute(key))
                {
                    break;
                }
                Templates.Add(pageModel.getNode().getNonEmptyAttribute(key));
            }
        }

        public String Address { get; private set; }

        public String Content { get; private set; }

        public String Subject { get; private set; }

        private List<String> Templates { get; set; }

        public bool EmailScreenshots { get; private set; }

        public static ExtraEmailOption create(PageModel pageModel)
        {
            if (pageModel.getNode().hasNonEmptyAttribute("email_address"))
            {
                return new ExtraEmailOption(pageModel);
            }
            return null;
        }

        // declared values:
        // https://www.json.org/
        // object // Dictionary<string,string> containing 'template' and 'tag'
        // array // ordered list of above objects

        public string applyTemplateToContent(PageModel pageModel)
        {
            string content = Content;

            // just replace in the order that was given
            foreach (string templateString in Templates)
            {
                // Every template needs a "tag" key, and "bookmarks" templates also need "template"
                // and "offset"; a missing key throws KeyNotFoundException. Other tags are skipped.
                Dictionary<string, string> templateParameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(templateString);
                string tag = templateParameters["tag"];
                if (tag.Equals("bookmarks"))
                {
                    // The block starts with a newline, then holds one expanded template per
                    // bookmarked view, each followed by a newline. In the template, "#" plus an
                    // attribute name is replaced by that view's attribute value.
                    string text = Environment.NewLine;
                    List<ViewModel> viewModelsList = BookmarkListViewModel.loadBookmarkViews();
                    foreach (ViewModel viewModel in viewModelsList)
                    {
                        string templateText = templateParameters["template"];
                        foreach (KeyValuePair<string, string> pair in viewModel.getNode().fullAttributeAccess())
                        {
                            templateText = templateText.Replace("#" + pair.Key, pair.Value);
                        }
                        text += templateText;
                        text += Environment.NewLine;
                    }
                    int pos = Convert.ToInt32(templateParameters["offset"]);
                    // Offsets outside the current content leave it unchanged. Example: for content
                    // "Hi", offset 0 puts the block in front, while offset 2 is rejected because
                    // it must be below the length. Earlier insertions shift the text, so later
                    // offsets apply to the already extended content.
                    if (pos >= 0 && pos < content.Length)
                    {
                        content = content.Insert(pos, text);
                    }
                }
                else
                {
                }
            }
            return content;
        }
    }
}
