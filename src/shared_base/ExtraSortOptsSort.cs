/*
 * Sorts list items by a numeric value read from a per-item attribute, with the attribute chosen by
 * the id half of a "label:id" option string. getExtraSorts builds one sorter for each "esoN"
 * attribute on a list node and sets its reverse flag from matching "_reverse" attributes. For each
 * item, Compare and isSkip read the value through getEsv, which reads it through getEsvAsString.
 * An item whose value is Int32.MaxValue counts as skipped, and reverse is not applied to a
 * comparison that involves one.
 */
using System;
using System.Collections.Generic;

namespace shared_base
{
    /// <summary>
    /// The id field picks the item attributes to read, and label is only what getName reports.
    /// </summary>
    public class ExtraSortOptsSort : TeltatiaSort
    {
        private string label;
        private string id;
        private string rawEso;
        private bool reverse;

        /// <summary>
        /// Create a new ExtraSortOptsSort
        /// </summary>
        /// <param name="rawEso">:-delimited string, labelName:esvNumber</param>
        /// <param name="reverse"></param>
        public ExtraSortOptsSort(string rawEso, bool reverse = false)
        {
            // The raw string must contain a ':' or parts[1] throws. Anything after a second ':' is
            // dropped, so "Price:3:x" gives label "Price" and id "3".
            string[] parts = rawEso.Split(':');
            label = parts[0];
            id = parts[1];
            this.reverse = reverse;
            this.rawEso = rawEso;
        }

        public override int getSkipCount(List<ListItemModel> items)
        {
            int skipCount = 0;
            foreach (ListItemModel item in items)
            {
                if (isSkip(item))
                {
                    skipCount++;
                }
            }
            return skipCount;
        }

        public bool getReverse()
        {
            return reverse;
        }

        public void setReverse(bool reverse)
        {
            this.reverse = reverse;
        }

        public override string getName()
        {
            return label;
        }

        public string getLabel()
        {
            return label;
        }

        public string getID()
        {
            return id;
        }

        public string getRaw()
        {
            return rawEso;
        }

        public override int Compare(ListItemModel lhs, ListItemModel rhs)
        {
            // Both values are read before branching, so each item's attribute is parsed twice here
            // because isSkip calls getEsv again.
            bool skipLhs = isSkip(lhs);
            bool skipRhs = isSkip(rhs);
            int lhsInt = getEsv(lhs);
            int rhsInt = getEsv(rhs);
            // If either side is a skip sentinel, the raw ascending comparison is passed on without
            // being negated. For example, MaxValue against 5 stays positive even when reverse is
            // set.
            if (skipLhs || skipRhs)
            {
                return priorityCompare(lhs, rhs, lhsInt.CompareTo(rhsInt));
            }
            return priorityCompare(lhs, rhs, lhsInt.CompareTo(rhsInt) * (reverse ? -1 : 1));
        }

        private string getEsvAsString(ListItemModel model)
        {
            // The "cattle_esv" attribute wins over the plain "esv" one when both are non-empty.
            string esvKey = "cattle_esv" + id;
            if (model.getNode().hasNonEmptyAttribute(esvKey))
            {
                return model.getNode().getAttribute(esvKey);
            }
            esvKey = "esv" + id;
            if (model.getNode().hasNonEmptyAttribute(esvKey))
            {
                return model.getNode().getAttribute(esvKey);
            }
            return null;
        }

        public int getEsv(ListItemModel model)
        {
            string rawEsv = getEsvAsString(model);
            // An item with neither attribute sorts as 0, and a non-numeric value makes
            // Convert.ToInt32 throw.
            return (rawEsv == null) ? 0 : Convert.ToInt32(rawEsv);
        }

        public bool isSkip(ListItemModel model)
        {
            return getEsv(model) == Int32.MaxValue;
        }

        public static List<ExtraSortOptsSort> getExtraSorts(DynamicListViewModel listModel)
        {
            List<ExtraSortOptsSort> list = new List<ExtraSortOptsSort>();
            // Reads "eso0", "eso1" and so on, and stops at the first missing or empty index, so a
            // gap hides every later option. At most 1000 are read.
            for (int i = 0; i < 1000; i++)
            {
                string rawEso = listModel.getNode().getNonEmptyAttribute("eso" + i);
                if (rawEso == null)
                {
                    break;
                }
                // An entry without ':' is passed over, but the scan continues with the next index.
                if (rawEso.IndexOf(":") >= 0)
                {
                    ExtraSortOptsSort eso = new ExtraSortOptsSort(rawEso);
                    // Reverse is on if either the "esv" or the "cattle_esv" flag equals "1", and a
                    // missing flag counts as "0".
                    bool isReverse = listModel.getNode().getAttribute("esv" + eso.getID() + "_reverse", "0").Equals("1");
                    isReverse |= listModel.getNode().getAttribute("cattle_esv" + eso.getID() + "_reverse", "0").Equals("1");
                    eso.setReverse(isReverse);
                    list.Add(eso);
                }
            }
            return list;
        }
    }
}
