using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace shared_base
{
    /// <summary>
    /// One span of a content's "markup2" attribute. markup2 is a JSON array of spans over the
    /// content text, e.g. [{"tag":"b","begin":0,"end":4},{"tag":"font","begin":5,"end":9,
    /// "attributes":{"color":"#FF0000"}},{"tag":"url","begin":10,"end":14,"attributes":{"data":"http://x.de"}}].
    /// Begin is inclusive and End exclusive (character offsets); attributes are strings.
    /// </summary>
    public class Markup
    {
        public string Tag { get; set; }
        public int Begin { get; set; }
        public int End { get; set; }
        public Dictionary<string, string> Attributes { get; set; }

        /// <summary>
        /// A span that covers no character.
        /// </summary>
        [JsonIgnore]
        public bool Empty
        {
            get { return End <= Begin; }
        }

        /// <summary>
        /// The nesting level of a list item ("lip"), from its "indent" attribute; 0 when absent.
        /// </summary>
        public int getListItemIndent()
        {
            return Attributes != null && Attributes.ContainsKey("indent") ? Convert.ToInt32(Attributes["indent"]) : 0;
        }

        /// <summary>
        /// No markup2 gives an empty list.
        /// </summary>
        public static List<Markup> parse(string markup2)
        {
            if (markup2 == null)
            {
                return new List<Markup>();
            }
            return JsonConvert.DeserializeObject<List<Markup>>(markup2);
        }
    }
}
