using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace shared_base
{
    /// <summary>
    /// Wraps a pair of Category names and a bit of additional categorization
    /// information.
    /// </summary>
    public class CategoryPair
    {
        /// <summary>
        /// raw is "Top:Sub". Without a ':' this throws.
        /// </summary>
        public CategoryPair(string raw)
        {
            Views = new List<ViewModel>();
            ViewIDs = new HashSet<string>();
            string[] parts = raw.Split(':');
            Top = parts[0];
            Sub = parts[1];
        }

        public CategoryPair(string topcat, string subcat)
        {
            Views = new List<ViewModel>();
            ViewIDs = new HashSet<string>();
            Top = topcat;
            Sub = subcat;
        }

        public string Top { get; private set; }
        public string Sub { get; private set; }
        public string OtherIcon { get; set; }
        public string MapIcon { get; set; }

        public List<ViewModel> Views { get; private set; }
        public HashSet<string> ViewIDs { get; private set; }

        /// <summary>
        /// Identity is Top and Sub only, matching Equals. Views and icons play no part, and both
        /// names must be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 27;
            hash = (13 * hash) + Top.GetHashCode();
            hash = (13 * hash) + Sub.GetHashCode();
            return hash;
        }

        public override bool Equals(Object obj)
        {
            if (obj != null && obj is CategoryPair)
            {
                return ((CategoryPair)obj).Top.Equals(Top) && ((CategoryPair)obj).Sub.Equals(Sub);
            }
            return false;
        }

        /// <summary>
        /// Add a ViewModel to this CategoryPair unless a model with the same ID
        /// is already present.
        /// </summary>
        /// <param name="model"></param>
        public virtual void addModel(ViewModel model)
        {
            // ViewIDs keeps Views free of duplicate IDs, but only while models arrive through this
            // method.
            if (!ViewIDs.Contains(model.getID()))
            {
                Views.Add(model);
                ViewIDs.Add(model.getID());
            }
        }

        /// <summary>
        /// Counts the searchable views.
        /// </summary>
        /// <returns></returns>
        public int searchableViewCount()
        {
            int searchableViewCount = 0;
            if (Views != null)
            {
                foreach (ViewModel view in Views)
                {
                    if (view.isSearchable())
                        searchableViewCount++;
                }
            }
            return searchableViewCount;
        }

        public bool hasSearchableViews()
        {
            if (Views != null)
            {
                foreach (var view in Views)
                {
                    if (view.hasPoint())
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Increases the semantic of CategoryPair such that ViewModels added to
    /// it are also added to the Member category.
    /// </summary>
    public class VirtualCategoryPair : CategoryPair
    {
        /// <summary>
        /// Member pairs are new objects built here, separate from any pair registered in
        /// ViewCategories, so models added through the virtual pair land only in these member
        /// objects.
        /// </summary>
        public VirtualCategoryPair(string topcat, string subcat, JArray members) : base(topcat, subcat)
        {
            initMembers(members);
        }

        public VirtualCategoryPair(string rawCat, JArray members) : base(rawCat)
        {
            initMembers(members);
        }

        public CategoryPair[] Members { get; private set; }

        private void initMembers(JArray members)
        {
            Members = new CategoryPair[members.Count];
            for (int i = 0; i < members.Count; i++)
            {
                // Each member entry is parsed as "Top:Sub".
                Members[i] = new CategoryPair(members[i].ToString());
            }
        }

        /// <summary>
        /// Models go straight into each member's Views list. The virtual pair's own Views stays
        /// empty, members' ViewIDs are not updated, and repeated calls add the model again.
        /// </summary>
        public override void addModel(ViewModel model)
        {
            foreach (CategoryPair pair in Members)
            {
                pair.Views.Add(model);
            }
        }
    }

    /// <summary>
    /// Maintains a Top level -> Sub level category database.
    /// </summary>
    public class ViewCategories
    {
        private List<CategoryPair> categories;
        private HashSet<string> topCategories;
        /// <summary>
        /// Create a new ViewCategories instance, possibly customized by the
        /// AppModel configurations categoryinfos.
        /// 
        /// The expected JSON format is:
        /// 
        /// 'categoryinfos' = {
        ///   "virtualMap" = {
        ///     "Top Cat":["SubCat1","SubCat2",...,"SubCat_n"],
        ///     ...,
        ///     "Top Cat M":["X1","X2",..."Xn"]},
        ///   "mapIconMap" = {"Top Cat":"/path_to_icon.png"},
        ///   "otherIconMap" = {"Top Cat":"/path_to_icon.png"}}
        /// }
        /// 
        /// </summary>
        /// <param name="node"></param>
        public ViewCategories(XmlNode node)
        {
            categories = new List<CategoryPair>();
            topCategories = new HashSet<string>();
            if (node.hasNonEmptyAttribute("categoryinfos"))
            {
                string raw = node.getNonEmptyAttribute("categoryinfos");
                // All three keys must be present or the lookup throws. Nested JSON objects come
                // back as JObject, which is why they are cast.
                var info = JsonConvert.DeserializeObject<Dictionary<string, object>>(raw);
                var vmap = (JObject)info["virtualMap"];
                foreach (var kvp in vmap)
                {
                    // Virtual pairs are registered before the icon maps are read, so icon entries
                    // with the same "Top:Sub" key attach to the virtual pair instead of creating a
                    // plain one.
                    VirtualCategoryPair pair = new VirtualCategoryPair(kvp.Key, (JArray)kvp.Value);
                    get(pair);
                }
                var mmap = (JObject)info["mapIconMap"];
                foreach (var kvp in mmap)
                {
                    // Icon map keys are "Top:Sub" strings, and an unknown key creates a new empty
                    // pair.
                    CategoryPair pair = get(kvp.Key);
                    pair.MapIcon = kvp.Value.ToString();
                }
                var omap = (JObject)info["otherIconMap"];
                foreach (var kvp in omap)
                {
                    CategoryPair pair = get(kvp.Key);
                    pair.OtherIcon = kvp.Value.ToString();
                }
            }
        }

        public CategoryPair get(string raw)
        {
            return get(new CategoryPair(raw));
        }

        /// <summary>
        /// Retrieve or create a CategoryPair.  As a side effect, successfully adding
        /// a pair to this ViewCategories instance will ensure consistency of the
        /// related Top and Sub Categories.
        /// </summary>
        /// <param name="topCat"></param>
        /// <param name="subCat"></param>
        /// <returns></returns>
        public CategoryPair get(string topCat, string subCat)
        {
            // Linear search over every pair on each call.
            foreach (CategoryPair pair in categories)
            {
                if (pair.Top.Equals(topCat) && pair.Sub.Equals(subCat))
                {
                    return pair;
                }
            }
            CategoryPair newPair = new CategoryPair(topCat, subCat);
            categories.Add(newPair);
            // topCategories is updated on every insert, so it always lists the Top of every known
            // pair.
            topCategories.Add(newPair.Top);
            return newPair;
        }

        public CategoryPair get(CategoryPair cat)
        {
            foreach (CategoryPair knownPair in categories)
            {
                if (knownPair.Equals(cat))
                {
                    return knownPair;
                }
            }
            categories.Add(cat);
            topCategories.Add(cat.Top);
            return cat;
        }

        public bool has(string topCat, string subCat)
        {
            foreach (CategoryPair pair in categories)
            {
                if (pair.Top.Equals(topCat) && pair.Sub.Equals(subCat))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Retrieve list of known Top Category Names.
        /// </summary>
        /// <returns></returns>
        public string[] getTopCategories()
        {
            AppModel.log("topCategories count: " + topCategories.Count);
            string[] topNames = new string[topCategories.Count];
            topCategories.CopyTo(topNames, 0);
            var sortedTopCats = new List<string>(topNames);
            // HashSet order is undefined, so names are sorted ordinally ignoring case.
            sortedTopCats.Sort(StringComparer.OrdinalIgnoreCase);
            return sortedTopCats.ToArray();
        }

        /// <summary>
        /// Retrieve list of known Sub Category names for the given Top.
        /// </summary>
        /// <param name="topCat"></param>
        /// <returns></returns>
        public string[] getSubCategories(string topCat)
        {
            if (topCategories.Contains(topCat))
            {
                HashSet<string> subcats = new HashSet<string>();
                foreach (CategoryPair pair in categories)
                {
                    // The "Top:Top" pair is left out because put files every model of the top
                    // category there as its aggregate bin. The result is unordered, and an unknown
                    // top gives null.
                    if (pair.Top.Equals(topCat) && !pair.Sub.Equals(topCat))
                    {
                        subcats.Add(pair.Sub);
                    }
                }
                string[] subNames = new string[subcats.Count];
                subcats.CopyTo(subNames, 0);
                return subNames;
            }
            return null;
        }

        /// <summary>
        /// Retrieve "other" icon graphic for given Top Category.
        /// </summary>
        /// <param name="topCategory"></param>
        /// <returns></returns>
        public string lookupOtherGraphic(string topCategory)
        {
            // The one-argument form reads the icon configured on the "Top:Top" pair.
            return lookupOtherGraphic(topCategory, topCategory);
        }

        public string lookupOtherGraphic(string topCategory, string subCategory)
        {
            foreach (CategoryPair pair in categories)
            {
                if (pair.Top.Equals(topCategory) && pair.Sub.Equals(subCategory))
                {
                    return pair.OtherIcon;
                }
            }
            return null;
        }

        /// <summary>
        /// Retrieve "map" icon graphic for the given Top Category.
        /// </summary>
        /// <param name="topCategory"></param>
        /// <returns></returns>
        public string lookupMapGraphic(string topCategory)
        {
            return lookupMapGraphic(topCategory, topCategory);
        }

        public string lookupMapGraphic(string topCategory, string subCategory)
        {
            foreach (CategoryPair pair in categories)
            {
                if (pair.Top.Equals(topCategory) && pair.Sub.Equals(subCategory))
                {
                    return pair.MapIcon;
                }
            }
            return null;
        }

        /// <summary>
        /// Put a ViewModel into this instance's bins.
        /// </summary>
        /// <param name="model"></param>
        public void put(ViewModel model, string raw)
        {
            CategoryPair pair = get(raw);
            pair.addModel(model);
            // The model is also filed into the "Top:Top" aggregate bin. When Top equals Sub that
            // bin is the pair itself, so it is not added twice.
            if (!pair.Top.Equals(pair.Sub))
            {
                get(pair.Top, pair.Top).addModel(model);
            }
        }

        /// <summary>
        /// Put a ViewModel into this instance's bins.
        /// </summary>
        /// <param name="model"></param>
        public void put(ViewModel model, string topcat, string subcat)
        {
            get(topcat, subcat).addModel(model);
            if (!topcat.Equals(subcat))
            {
                get(topcat, topcat).addModel(model);
            }
        }

        private void put(ViewModel model, CategoryPair catPair)
        {
            get(catPair).addModel(model);
            if (!catPair.Top.Equals(catPair.Sub))
            {
                get(catPair.Top, catPair.Top).addModel(model);
            }
        }

        /// <summary>
        /// Retrieve a collection of View Models known to have the given category.
        /// </summary>
        /// <param name="raw"></param>
        /// <returns></returns>
        public List<ViewModel> lookup(string raw)
        {
            // Returns the pair's own Views list, not a copy, or null for an unknown pair. Changing
            // the result changes the bin.
            return lookup(new CategoryPair(raw));
        }

        private List<ViewModel> lookup(CategoryPair catPair)
        {
            foreach (CategoryPair pair in categories)
            {
                if (pair.Equals(catPair))
                {
                    return pair.Views;
                }
            }
            return null;
        }
    }
}
