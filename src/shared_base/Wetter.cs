/*
 * Fetches a weather forecast for the place named by the page's wetter_ort attribute and shows the
 * page with its weather placeholders filled in. The constructor prepares a POST download and begin
 * starts it. downloadComplete parses a JSON array into parallel lists of keywords, image names and
 * values for four slots, each split into an early and a late entry. It then rebuilds the page
 * model from its node, rewrites block and content attributes through replace, and shows the result
 * in the stored tab.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace shared_base
{
  public class Wetter : DownloadCallback
  {
    /// <summary>
    /// Replaced in downloadComplete by the rebuilt model that is then shown.
    /// </summary>
    private ViewModel pageModel;
    private int tab;
    private Download download;
    private MemoryStream stream;

    /// <summary>
    /// Each list holds one value per slot, at indexes 0 to 3, filled in downloadComplete; replace
    /// reads them by slot index.
    /// </summary>
    private List<string> wetter_temp_frueh = new List<string>();
    private List<string> wetter_temp_spaet = new List<string>();
    private List<string> wetter_bild_frueh = new List<string>();
    private List<string> wetter_bild_spaet = new List<string>();
    private List<string> wetter_bild_frueh_wide = new List<string>();
    private List<string> wetter_bild_spaet_wide = new List<string>();
    private List<string> wetter_keyword_frueh = new List<string>();
    private List<string> wetter_keyword_spaet = new List<string>();
    private List<string> wetter_wind_frueh = new List<string>();
    private List<string> wetter_wind_spaet = new List<string>();
    private List<string> wetter_wind_bild_frueh = new List<string>();
    private List<string> wetter_wind_bild_spaet = new List<string>();
    private List<string> wetter_wind_keyword_frueh = new List<string>();
    private List<string> wetter_wind_keyword_spaet = new List<string>();

    public Wetter(ViewModel pageModel, int tab)
    {
      this.pageModel = pageModel;
      this.tab = tab;

      stream = new MemoryStream();
      download = new Download(this, stream);
      download.setPost(true, null);
      // The place name is URL-escaped; a missing wetter_ort attribute sends an empty value.
      download.setPath("appserv.xml?appid=" + AppModel.CurrentApp.getID() + "&type=wetter&wetter_ort=" + Uri.EscapeDataString(pageModel.getNode().getAttribute("wetter_ort", string.Empty)));
    }

    public void begin()
    {
      download.begin(true, true);
    }
    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      // On failure only a toast appears, and the page is not shown.
      if (errorMessage != null)
      {
        AppModel.log("err " + errorMessage);
        Toast.toast(errorMessage, true);
        return;
      }

      string content = Encoding.UTF8.GetString(stream.ToArray());
      AppModel.log("content " + content);

      List<object> entries = JsonConvert.DeserializeObject<List<object>>(content);
      // Indexes 0 to 7 form four pairs, even for frueh and odd for spaet. Each entry is read as
      // [unused, keyword, [image, wide image], value]. Example: with i = 2 the pair is entries 2
      // and 3, which fill slot 1 of each list.
      for (int i = 0; i <= 7; i += 2)
      {
        JArray entry = (JArray)entries[i];

        wetter_keyword_frueh.Add(entry[1].ToString());

        JArray images = (JArray)entry[2];
        // An image name X becomes internal:X_sm.png.
        wetter_bild_frueh.Add("internal:" + images[0].ToString() + "_sm.png");
        wetter_bild_frueh_wide.Add("internal:" + images[1].ToString() + "_sm.png");
        wetter_temp_frueh.Add(entry[3].ToString());

        entry = (JArray)entries[i + 1];
        wetter_keyword_spaet.Add(entry[1].ToString());
        images = (JArray)entry[2];
        wetter_bild_spaet.Add("internal:" + images[0].ToString() + "_sm.png");
        wetter_bild_spaet_wide.Add("internal:" + images[1].ToString() + "_sm.png");
        wetter_temp_spaet.Add(entry[3].ToString());
      }

      // Wind data is read only when the array has at least 15 entries, yet the loop reads up to
      // index 15, so exactly 15 entries throws at entries[15].
      if (entries.Count >= 15)
      {
        // Wind pairs sit at indexes 8 to 15 with the same layout, but only the first image is
        // used.
        for (int i = 8; i <= 15; i += 2)
        {
          JArray entry = (JArray)entries[i];

          wetter_wind_keyword_frueh.Add(entry[1].ToString());

          JArray images = (JArray)entry[2];
          wetter_wind_bild_frueh.Add("internal:" + images[0].ToString() + "_sm.png");
          wetter_wind_frueh.Add(entry[3].ToString());

          entry = (JArray)entries[i + 1];
          wetter_wind_keyword_spaet.Add(entry[1].ToString());
          images = (JArray)entry[2];
          wetter_wind_bild_spaet.Add("internal:" + images[0].ToString() + "_sm.png");
          wetter_wind_spaet.Add(entry[3].ToString());
        }
      }

      // Blocks get the wide images and contents the narrow ones.
      pageModel = new ViewModel(new XmlNode(pageModel.getNode()), true);
      foreach (BlockModel bm in pageModel.getBlocks())
      {
        bm.getNode().putAttribute("image", replace(bm.getNode().getAttribute("image"), true));
        bm.getNode().putAttribute("header_line", replace(bm.getNode().getAttribute("header_line"), true));
        bm.getNode().putAttribute("subheader_line", replace(bm.getNode().getAttribute("subheader_line"), true));
        foreach (ContentModel cm in bm.getContents())
        {
          cm.getNode().putAttribute("image", replace(cm.getNode().getAttribute("image"), false));
          cm.getNode().putAttribute("header_line", replace(cm.getNode().getAttribute("header_line"), false));
          // Content body text goes through setReplacementText rather than an attribute.
          cm.getNode().setReplacementText(replace(cm.getNode().getText(), false));
        }
      }

      State.getState().Gui.showModel(pageModel, tab);
    }

    private string replace(string content, bool wide)
    {
      // Null or empty input yields an empty string, so absent attributes are written back as
      // empty.
      if (content == null || content.Length == 0)
      {
        return string.Empty;
      }

      // Jetzt placeholders take the frueh value before noon local time and the spaet value from
      // noon on; at 09:00, #wetter_temp_jetzt_0 becomes wetter_temp_frueh[0].
      bool isMorning = DateTime.Now.Hour < 12;

      // Slots 0 to 3 are replaced, so each list must hold at least four entries, which the parse
      // loop provides.
      for (int i = 0; i < 4; i++)
      {
        if (wide)
        {
          content = content.Replace("#wetter_bild_frueh_" + i, wetter_bild_frueh_wide[i]);
          content = content.Replace("#wetter_bild_spaet_" + i, wetter_bild_spaet_wide[i]);
          content = content.Replace("#wetter_bild_jetzt_" + i, isMorning ? wetter_bild_frueh_wide[i] : wetter_bild_spaet_wide[i]);
        }
        else
        {
          content = content.Replace("#wetter_bild_frueh_" + i, wetter_bild_frueh[i]);
          content = content.Replace("#wetter_bild_spaet_" + i, wetter_bild_spaet[i]);
          content = content.Replace("#wetter_bild_jetzt_" + i, isMorning ? wetter_bild_frueh[i] : wetter_bild_spaet[i]);
        }

        content = content.Replace("#wetter_temp_frueh_" + i, wetter_temp_frueh[i]);
        content = content.Replace("#wetter_temp_spaet_" + i, wetter_temp_spaet[i]);
        content = content.Replace("#wetter_temp_jetzt_" + i, isMorning ? wetter_temp_frueh[i] : wetter_temp_spaet[i]);

        content = content.Replace("#wetter_keyword_frueh_" + i, wetter_keyword_frueh[i]);
        content = content.Replace("#wetter_keyword_spaet_" + i, wetter_keyword_spaet[i]);
        content = content.Replace("#wetter_keyword_jetzt_" + i, isMorning ? wetter_keyword_frueh[i] : wetter_keyword_spaet[i]);

        // Wind placeholders are replaced only when wind data was parsed; otherwise they stay in
        // the text unchanged.
        if (wetter_wind_bild_frueh.Count > 0)
        {
          content = content.Replace("#wetter_wind_bild_frueh_" + i, wetter_wind_bild_frueh[i]);
          content = content.Replace("#wetter_wind_bild_spaet_" + i, wetter_wind_bild_spaet[i]);
          content = content.Replace("#wetter_wind_bild_jetzt_" + i, isMorning ? wetter_wind_bild_frueh[i] : wetter_wind_bild_spaet[i]);

          content = content.Replace("#wetter_wind_frueh_" + i, wetter_wind_frueh[i]);
          content = content.Replace("#wetter_wind_spaet_" + i, wetter_wind_spaet[i]);
          content = content.Replace("#wetter_wind_jetzt_" + i, isMorning ? wetter_wind_frueh[i] : wetter_wind_spaet[i]);

          content = content.Replace("#wetter_wind_keyword_frueh_" + i, wetter_wind_keyword_frueh[i]);
          content = content.Replace("#wetter_wind_keyword_spaet_" + i, wetter_wind_keyword_spaet[i]);
          content = content.Replace("#wetter_wind_keyword_jetzt_" + i, isMorning ? wetter_wind_keyword_frueh[i] : wetter_wind_keyword_spaet[i]);
        }
      }

      return content;
    }
  }
}
