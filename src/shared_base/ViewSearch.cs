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
				string[] topCategories;
				if (specialModel.getNode().hasNonEmptyAttribute("toplist"))
				{
					topCategories = specialModel.getNode().getNonEmptyAttribute("toplist").Split(',');
				}
				else
				{
					topCategories = AppModel.CurrentApp.Categories.getTopCategories();
					List<string> searchableTops = new List<string>(topCategories);
					foreach(string top in topCategories)
					{
						CategoryPair cp = AppModel.CurrentApp.Categories.get(top, top);
						if (!cp.hasSearchableViews () || (disabledCategoriesSet!=null && disabledCategoriesSet.Contains (top + ":" + top))) {
							searchableTops.Remove (top);
						}
					}
					topCategories = searchableTops.ToArray ();
				}

				List<string> titles = new List<string>();
				List<string> actions = new List<string>();
				foreach(string top in topCategories)
				{
					CategoryPair cp = AppModel.CurrentApp.Categories.get(top, top);
					titles.Add(top);
					actions.Add("topcat://" + top + ":" + specialModel.getID());
				}
				
				ListViewModel listModel = AppModel.createListModel(titles.ToArray(), actions.ToArray(), string.Empty, null);
				
				foreach(XmlNode itemNode in listModel.getNode())
				{
					foreach(string top in topCategories)
					{
						if (top.Equals(itemNode.getText()) && AppModel.CurrentApp.Categories.has(top, top) && AppModel.CurrentApp.Categories.get(top, top).OtherIcon != null)
						{
                            itemNode.putAttribute("image", AppModel.CurrentApp.Categories.get (top, top).OtherIcon);
                        }
					}
				}

				string[] imports = new string[] { "image", "header_line", "subheader_line", "navbar_image", 
					"header_background_color", "header_line_foreground_color", "subheader_line_foreground_color", "background_color" } ;
				foreach(string import in imports)
				{
					listModel.getNode().putAttribute(import, specialModel.getNode().getAttribute(import, string.Empty));
				}

				State.getState().Gui.showModel(listModel);
				return;
			}
			ProgressDialog.show(Strings.getString("search.active"), false, this);
			new Task(delegate {
				results = new List<ViewModel>();
				PointInSpace loc = State.CurrentLocation;
				string[] BLOCK_SEARCH_TAGS = new string[] { "header_line", "subheader_line" };
				Dictionary<string, PageModel> modelMap = AppModel.CurrentApp.getModelMap();
				Dictionary<string, PageModel>.KeyCollection views = modelMap.Keys;
				
				int visited = 0;
				foreach(string key in views)
				{
					visited++;
					if(stop)
					{
						break;
					}
					if(visited % 20 == 0)
					{
						Thread.Yield();
					}
					PageModel model = modelMap[key];
					float progress = (float)visited / views.Count;
					progress *= 100f;
					ProgressDialog.setProgress((int)progress);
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
							bool found = mustHaves.Count == 0;
							foreach(BlockModel block in viewModel.getBlocks())
							{
								if(found)
								{
									break;
								}
								foreach(string tag in BLOCK_SEARCH_TAGS)
								{
									found |= match(block.getNode(), tag, mustHaves);
								}
								foreach(ContentModel content in block.getContents())
								{
									foreach(string tag in BLOCK_SEARCH_TAGS)
									{									
										found |= match(content.getNode(), tag, mustHaves);
									}
									found |= match(content.getNode(), null, mustHaves);
								}
							}
							if(found)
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
