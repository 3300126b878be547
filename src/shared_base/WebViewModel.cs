/*
 * View model for a web page whose URL is its auto action. A URL ending in ".pdf" is URL-encoded
 * and rewritten to open through an external document viewer.
 */
using System;


namespace shared_base
{
    using Net = System.Net;

    public class WebViewModel : ViewModel
    {
        private String url;
        public WebViewModel(XmlNode node, String url)
            : base(node)
        {
            this.url = url;
            // The suffix check is case-sensitive, and url must not be null.
            if (url.EndsWith(".pdf"))
            {
                string googlePdfViewer = "https://docs.google.com/viewer?&url=";
                string encodedUrl = Java.Net.URLEncoder.Encode(url, "utf-8");
                this.url = googlePdfViewer + encodedUrl;
            }
        }

        public override bool isWetter()
        {
            return false;
        }

        /// <summary>
        /// The toolbar is shown for "1", which is the default, or for "2".
        /// </summary>
        public bool hasToolbar()
        {
            return this.node.getAttribute("toolbar", "1").Equals("1") || this.node.getAttribute("toolbar", "1").Equals("2");
        }

        public override bool hasAutoAction()
        {
            return true;
        }

        public override string getAutoAction()
        {
            return url;
        }

        public string getUrl()
        {
            return getAutoAction();
        }
    }
}
