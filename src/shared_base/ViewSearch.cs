using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Views;
using ZXing;
using ZXing.Mobile;
using Android.Content;
using Android.Graphics;
using System.Threading;
using Android.Speech;
using System;



#if __IOS__
using UIKit;
#endif

namespace shared_base
{
	public class ViewSearch : BaseSearch
	{
		SpecialViewModel specialModel;
		List<ViewModel> results;

		public ViewSearch (SpecialViewModel specialModel)
		{
			this.specialModel = specialModel;
		}
			
		public void begin(string topCategory, float maxRangeInMeters = 0, string optionalSearchString = null)
		{
			bool anyCategory = topCategory == null || topCategory.Equals(Strings.getString("search.category.any"));
			optionalSearchString = optionalSearchString == null ? string.Empty : optionalSearchString.Trim();

			HashSet<string> disabledCategoriesSet = specialModel.getDisabledTopCategories() == null ? null : new HashSet<string> (specialModel.getDisabledTopCategories());

			if(anyCategory && optionalSearchString.Length == 0)
			{
				string[] topToplist;
				if (specialModel.getNode().hasNonEmptyAttribute("toplist"))
				{
					topToplist = specialModel.getNode().getNonEmptyAttribute("toplist").Split(',');
				}
				else
				{
					topToplist = AppModel.CurrentApp.Categories.getTopCategories();
					List<string> topievs = new List<string>(topToplist);
					foreach(string toptop in topToplist)
					{
						CategoryPair cp = AppModel.CurrentApp.Categories.get(toptop, toptop);
						if (!cp.hasSearchableViews () || (disabledCategoriesSet!=null && disabledCategoriesSet.Contains (toptop + ":" + toptop))) {
							topievs.Remove (toptop);
						}
					}
					topToplist = topievs.ToArray ();
				}

				List<string> fins = new List<string>();
				List<string> acts = new List<string>();
				foreach(string topi in topToplist)
				{
					CategoryPair cp = AppModel.CurrentApp.Categories.get(topi, topi);
					fins.Add(topi);
					acts.Add("topcat://" + topi + ":" + specialModel.getID());
				}
				
				ListViewModel mod = AppModel.createListModel(fins.ToArray(), acts.ToArray(), string.Empty, null);
				
				foreach(XmlNode no in mod.getNode())
				{
					foreach(string topi in topToplist)
					{
						if (topi.Equals(no.getText()) && AppModel.CurrentApp.Categories.has(topi, topi) && AppModel.CurrentApp.Categories.get(topi, topi).OtherIcon != null)
						{
                            no.putAttribute("image", AppModel.CurrentApp.Categories.get (topi, topi).OtherIcon);
                        }
					}
				}

				string[] imports = new string[] { "image", "header_line", "subheader_line", "navbar_image", 
					"header_background_color", "header_line_foreground_color", "subheader_line_foreground_color", "background_color" } ;
				foreach(string import in imports)
				{
					mod.getNode().putAttribute(import, specialModel.getNode().getAttribute(import, string.Empty));
				}

				State.getState().Gui.showModel(mod);
				return;
			}
			ProgressDialog.show(Strings.getString("search.active"), false, this);
			new Task(delegate {
				results = new List<ViewModel>();
				PointInSpace loc = State.CurrentLocation;
				string[] BLOCK_SEARCH_TAGS = new string[] { "header_line", "subheader_line" };
				Dictionary<string, PageModel> myMap = AppModel.CurrentApp.getModelMap();
				Dictionary<string, PageModel>.KeyCollection views = myMap.Keys;
				
				int krc = 0;
				foreach(string key in views)
				{
					krc++;
					if(stop)
					{
						break;
					}
					if(krc % 20 == 0)
					{
						Thread.Yield();
					}
					PageModel model = myMap[key];
					float ProgressRaw = ((float)krc / (float)views.Count);
					ProgressRaw *= 100f;
					ProgressDialog.setProgress((int)ProgressRaw);
					if (model.getNode().getTagName().Equals("view") && ( model is ViewModel))
					{
						if (specialModel.findNonPosition() || model.hasPoint())
						{
							ViewModel viewModel = (ViewModel)model;
							if (!anyCategory)
							{
								string viewCats = viewModel.getCategoriesTop();
								if (viewCats == null || !viewCats.Contains(topCategory))
								{
									continue;
								}
							}
							if(disabledCategoriesSet!=null && disabledCategoriesSet.Contains (topCategory + ":" + topCategory)) {
								continue;
							}
							if (!specialModel.findNonPosition() && maxRangeInMeters > 0 && loc != null && loc.getDistanceInMeters(viewModel.getPoint()) > maxRangeInMeters)
							{
								continue;
							}
							List<Token> mustHaves = Token.stringToTokenList(optionalSearchString);
							bool toRes = mustHaves.Count == 0;
							foreach(BlockModel block in viewModel.getBlocks())
							{
								if(toRes)
								{
									break;
								}
								foreach(string tag in BLOCK_SEARCH_TAGS)
								{
									toRes |= match(block.getNode(), tag, mustHaves);
								}
								foreach(ContentModel content in block.getContents())
								{
									foreach(string tag in BLOCK_SEARCH_TAGS)
									{									
										toRes |= match(content.getNode(), tag, mustHaves);
									}
									toRes |= match(content.getNode(), null, mustHaves);
								}
							}
							if(toRes)
							{
								results.Add(viewModel);
							}
						}
					}
				}
				State.getState().Gui.runOnUiThread(complete);
			}).Start();
		}

		void complete()
		{
			if (results.Count > 0)
			{
				ViewCollectionListViewModel model = new ViewCollectionListViewModel(specialModel.getNode(), results);
				model.ReferencePoint = State.CurrentLocation;
				State.getState().Gui.showModel(model);
			}
			ProgressDialog.hide(results.Count == 0 ? Strings.getString("search.noresult") : null, false);
		}

	}
}
