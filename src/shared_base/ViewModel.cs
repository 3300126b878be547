/*
 * Page model for a view made of block children. getBlocks turns them into BlockModels, passes on
 * the ContentTemplateProcessor and drops disabled or filtered blocks. When the indexed attribute
 * is "1", getBlocks also records, for each first letter of a block header, the position of the
 * first such block in the returned list. Block lists are cached when the constructor is asked to.
 * The remaining getters read category, index and Apotheken attributes, with defaults where given.
 */
using System;
using System.Collections.Generic;

namespace shared_base
{
    public class ViewModel : PageModel
    {
        private bool cacheChildModels;
        private List<BlockModel> cachedChildBlocks;
        /// <summary>
        /// Letter-to-position pairs in first-seen order. It is null unless the view is indexed,
        /// which is decided once in the constructor.
        /// </summary>
        private List<Tuple<string, int>> blockIndex;

        public ViewModel(XmlNode node, bool cacheChildModels = false)
            : base(node)
        {
            this.cacheChildModels = cacheChildModels;
            if (isIndexed())
            {
                this.blockIndex = new List<Tuple<string, int>>();
            }
        }

        public ContentTemplateProcessor ContentTemplateProcessor
        {
            get;
            set;
        }

        public ListItemModel asListItemModel(ListViewModel parentModel)
        {
            return new SpecialListItemModel(this.getNode(), parentModel);
        }

        /// <summary>
        /// Drops the cached blocks, so the next getBlocks builds them again with the current
        /// processor and filter.
        /// </summary>
        public void clearCachedChildModels()
        {
            cachedChildBlocks = null;
        }

        public List<BlockModel> getBlocks()
        {
            // Cached blocks keep the processor and filter that were in effect when they were
            // built.
            if (cacheChildModels && cachedChildBlocks != null)
            {
                return cachedChildBlocks;
            }

            List<BlockModel> blocks = new List<BlockModel>();
            // cnt counts only blocks that were added, so the stored positions match indexes in the
            // returned list.
            int cnt = 0;
            foreach (XmlNode child in this.node)
            {
                if (child.getTagName().Equals("block"))
                {
                    BlockModel model = new BlockModel(child, this);
                    model.ContentTemplateProcessor = this.ContentTemplateProcessor;
                    if (!model.isEnabled())
                    {
                        continue;
                    }

                    if (ItemFilter != null && !ItemFilter.include(model))
                    {
                        continue;
                    }

                    blocks.Add(model);
                    if (blockIndex != null)
                    {
                        string header = model.getHeader();
                        if (header != null && header.Length > 0)
                        {
                            // The key is the header's first character and is case-sensitive.
                            // Example: headers "Apple", "Avocado" and "Banana" give ("A", 0) and
                            // ("B", 2). Keys already present are not added again, so repeated
                            // getBlocks calls keep the first position recorded for each letter.
                            string key = header.Substring(0, 1);
                            bool contained = false;
                            foreach (var tuple in blockIndex)
                            {
                                if (tuple.Item1.Equals(key))
                                {
                                    contained = true;
                                    break;
                                }
                            }
                            if (!contained)
                            {
                                blockIndex.Add(new Tuple<string, int>(key, cnt));
                            }
                        }
                    }
                    cnt++;
                }
            }

            if (cacheChildModels)
            {
                cachedChildBlocks = blocks;
            }

            return blocks;
        }

        public bool isIndexed()
        {
            return this.node.getAttribute("indexed", "0").Equals("1");
        }

        public List<Tuple<string, int>> getBlockIndex()
        {
            return this.blockIndex;
        }

        public bool hasCategoriesTop()
        {
            return this.node.hasNonEmptyAttribute("categories_top");
        }

        public string getCategoriesTop()
        {
            return this.node.getNonEmptyAttribute("categories_top");
        }

        public bool hasCategoriesSub()
        {
            return this.node.hasNonEmptyAttribute("categories");
        }


        public string getCategoriesSub()
        {
            return this.node.getNonEmptyAttribute("categories");
        }

        public string getApothekenOrt()
        {
            return this.node.getNonEmptyAttribute("apo_ort");
        }

        public string getApothekenPlz()
        {
            return this.node.getNonEmptyAttribute("apo_plz");
        }

        public string getApothekenUrl()
        {
            return this.node.getNonEmptyAttribute("apo_url");
        }

        public string getApothekenCount()
        {
            return this.node.getAttribute("apo_count");
        }

        public string getApothekenZeitraum()
        {
            return this.node.getNonEmptyAttribute("apo_zeitraum");
        }

        public bool getApothekenNearme()
        {
            return this.node.getAttribute("apo_nearme", "0").Equals("1");
        }

        public bool isActivityIndex()
        {
            return this.node.getAttribute("activity_index", "0").Equals("1");
        }

        public bool isStaticIndex()
        {
            return this.node.getAttribute("static_index", "0").Equals("1");
        }


        /// <summary>
        /// Falls back to the view ID; indexIcon likewise falls back to the list icon.
        /// </summary>
        public string indexTitle()
        {
            return this.node.getAttribute("index_title", getID());
        }

        public string indexSummary()
        {
            return this.node.getAttribute("index_summary", "");
        }

        public string indexKeywords()
        {
            return this.node.getAttribute("index_keywords", "");
        }

        public string indexIcon()
        {
            return this.node.getAttribute("index_icon", this.getListIcon());
        }

        /// <summary>
        /// True when apo_ort or apo_plz is non-empty or apo_nearme is "1".
        /// </summary>
        public bool isApothekenView()
        {
            return this.getApothekenOrt() != null  || this.getApothekenPlz() != null || this.getApothekenNearme();
        }
    }
}
