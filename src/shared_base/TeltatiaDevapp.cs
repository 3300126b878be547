using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace shared_base
{
  public class TeltatiaDevapp
  {
    public TeltatiaDevapp()
    {
    }

    public void pushMainMenu()
    {
      // Labels and actions are parallel arrays: the first label maps to appselect, the second to
      // validate and the third to validatesingle.
      ListViewModel model = AppModel.createListModel(new string[] { "App Auswählen", "Alle Apps Validieren", "Einzelne App Validieren" },
          new string[] { "devappclick://appselect", "devappclick://validate", "devappclick://validatesingle" }, "Optionen");

      State.getState().Gui.showModel(model, State.getState().CurrentlyActiveTab);
    }

    /// <summary>
    /// Each app name becomes both a row label and the suffix of a validatethis: action, so tapping
    /// the row routes back to processAction with that name.
    /// </summary>
    public void pushSingleAppValidateMenu(string[] apps)
    {
      string[] actions = new string[apps.Length];
      for (int i = 0; i < apps.Length; i++)
      {
        actions[i] = "devappclick://validatethis:" + apps[i];
      }

      ListViewModel model = AppModel.createListModel(apps, actions, "Mögliche Apps");

      State.getState().Gui.showModel(model, State.getState().CurrentlyActiveTab);
    }

    public void pushAppSelectMenu(string[] apps)
    {
      string[] actions = new string[apps.Length];
      // Same pattern as the validate menu, but rows route to an appinstall: action.
      for (int i = 0; i < apps.Length; i++)
      {
        actions[i] = "devappclick://appinstall:" + apps[i];
      }

      ListViewModel model = AppModel.createListModel(apps, actions, "Verfügbare Apps");

      State.getState().Gui.showModel(model, State.getState().CurrentlyActiveTab);
    }

    public void processAction(string action)
    {
      if (action.StartsWith("devappclick://"))
      {
        action = action.Substring("devappclick://".Length);
      }

      switch (action)
      {
        case "back":
          State.getState().Gui.popModel(State.getState().CurrentlyActiveTab);
          break;
        case "validate":
          new AppValidateRequest().begin();
          break;
        case "appselect":
          new AppSelectRequest().begin();
          break;
        case "validatesingle":
          new AppListRequest().begin();
          break;
      }
      if (action.StartsWith("appinstall:"))
      {
        action = action.Substring("appinstall:".Length);
        // The arguments select a devapp install that does not add a subapp and that shows the
        // up-to-date toast.
        new Updater(action, false, true, true).begin();
        return;
      }
      if (action.StartsWith("validatethis:"))
      {
        action = action.Substring("validatethis:".Length);
        new SingleAppValidateRequest().begin(action);
        return;
      }
    }

  }

  public class AppSelectRequest : DownloadCallback
  {
    private MemoryStream responseOut;
    private Download downloader;

    public AppSelectRequest()
    {
    }

    public void begin()
    {
      // The response is buffered in memory and decoded in downloadComplete, so the stream is kept
      // in a field for the whole download.
      responseOut = new MemoryStream();
      downloader = new Download(this, responseOut);
      downloader.setPost(true, null);
      downloader.setPath("/appserv.xml?appid=" + AppModel.CurrentApp.getID() + "&type=applist_no_scan");
      downloader.begin(true, true);
    }

    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      if (errorMessage == null && httpStatusCode == 200)
      {
        // The body must be a JSON object with an apps array; each element's ToString becomes one
        // menu label.
        byte[] all = responseOut.ToArray();
        string jsonString = Encoding.UTF8.GetString(all, 0, all.Length);

        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
        JArray arr = (JArray)dict["apps"];
        string[] items = new string[arr.Count];
        for (int i = 0; i < arr.Count; i++)
        {
          items[i] = arr[i].ToString();
        }

        new TeltatiaDevapp().pushAppSelectMenu(items);
      }
      else
      {
        AppModel.log("fail: " + errorMessage);
      }
    }
  }

  public class AppListRequest : DownloadCallback
  {
    private MemoryStream responseOut;
    private Download downloader;

    public AppListRequest()
    {
    }

    public void begin()
    {
      responseOut = new MemoryStream();
      downloader = new Download(this, responseOut);
      downloader.setPost(true, null);
      // Differs from AppSelectRequest only in the type parameter and in which menu the result
      // fills.
      downloader.setPath("/appserv.xml?appid=" + AppModel.CurrentApp.getID() + "&type=applist_no_scan_even_invalid");
      downloader.begin(true, true);
    }

    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      if (errorMessage == null && httpStatusCode == 200)
      {
        byte[] all = responseOut.ToArray();
        string jsonString = Encoding.UTF8.GetString(all, 0, all.Length);

        Dictionary<string, object> dict = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);
        JArray arr = (JArray)dict["apps"];
        string[] items = new string[arr.Count];
        for (int i = 0; i < arr.Count; i++)
        {
          items[i] = arr[i].ToString();
        }

        new TeltatiaDevapp().pushSingleAppValidateMenu(items);
      }
      else
      {
        AppModel.log("fail: " + errorMessage);
      }
    }
  }

  public class AppValidateRequest : DownloadCallback
  {
    private MemoryStream responseOut;
    private Download downloader;

    public AppValidateRequest()
    {
    }

    public void begin()
    {
      responseOut = new MemoryStream();
      downloader = new Download(this, responseOut);
      // The form body carries only the current app id; the response body is never read.
      downloader.setPost(true, Encoding.UTF8.GetBytes("appid=" + AppModel.CurrentApp.getID()));
      downloader.setPath("/requestappupdate");
      downloader.begin(true, true);
    }

    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      // The outcome is only logged; no menu or toast follows.
      if (errorMessage == null && httpStatusCode == 200)
      {
        AppModel.log("success");
      }
      else
      {
        AppModel.log("fail: " + errorMessage);
      }
    }
  }

  public class SingleAppValidateRequest : DownloadCallback
  {
    private MemoryStream responseOut;
    private Download downloader;

    public SingleAppValidateRequest()
    {
    }

    public void begin(string validatethis)
    {
      responseOut = new MemoryStream();
      downloader = new Download(this, responseOut);
      // The app name is URL-encoded into the form body.
      downloader.setPost(true, Encoding.UTF8.GetBytes("appid=" + AppModel.CurrentApp.getID() +
              "&validatethis=" + Uri.EscapeDataString(validatethis)));
      downloader.setPath("/requestappupdate");
      downloader.begin(true, true);
    }

    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      if (errorMessage == null && httpStatusCode == 200)
      {
        AppModel.log("success");
      }
      else
      {
        AppModel.log("fail: " + errorMessage);
      }
    }
  }
}
