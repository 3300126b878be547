/*
 * Downloads an app update, a subapp or a developer app install from /requestupdate3 into a
 * temporary external file, then installs it by renaming. begin builds a gzip-compressed JSON
 * request through requestBody and streams the response to download.tmp. downloadComplete closes
 * that file and picks the final name by mode. On success it maps a new subapp, reloads the app, or
 * asks for a restart. The two mode flags set in the constructor steer both the request fields and
 * the file name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.IO.Compression;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Android.Content;

namespace shared_base
{
  public class Updater : DownloadCallback
  {
    private String appID;
    private bool addingSubapps;
    private bool devappInstall;
    private Stream targetStream;
    private bool showAppUpToDate;

    public Updater(String appID, bool addingSubapps = false, bool devappInstall = false, bool showAppUpToDate = true)
    {
      this.appID = appID;
      this.addingSubapps = addingSubapps;
      this.devappInstall = devappInstall;
      this.showAppUpToDate = showAppUpToDate;
    }


    public void setShowAppUpToDate(bool showAppUpToDate)
    {
      this.showAppUpToDate = showAppUpToDate;
    }

    public void begin()
    {
      ViewAction.activeUpdate = true;
      byte[] content = requestBody(true);
      // Any leftover temp file is removed so the download starts from an empty file.
      new Files().removeExternalFile("download.tmp");
      targetStream = new Files().getExternalFile("download.tmp", true, false);
      Download download = new Download(this, targetStream);
      download.setPath("/requestupdate3");
      download.setPost(true, content);
      download.setHeader("gzip-post", "yes");
      download.begin(true, false);
    }

    /// <summary>
    /// The gzip JSON body of /requestupdate3; UpdateChecker sends it without the click counts.
    /// </summary>
    internal byte[] requestBody(bool withClicks)
    {

      Dictionary<string, string> statusMap = new Dictionary<string, string>();

      // The installed-status map is filled only for a normal update; subapp and devapp requests
      // send it empty.
      if (false == addingSubapps && false == devappInstall)
      {
        foreach (string app in State.getState().getAllAvailableApps())
        {
          List<DatResource> drs = new List<DatResource>(State.getState().getDatResources(app));
          // Resources are walked in reverse and later writes win, so the first resource in the
          // original order decides each key's md5. Example: if A and B both list key k, B is
          // written first and then A, leaving A's md5.
          drs.Reverse();
          foreach (DatResource dr in drs)
          {
            JObject md5map = dr.getMd5Map();
            foreach (KeyValuePair<string, JToken> kvp in md5map)
            {
              string md5 = kvp.Value.ToString();
              if (false == statusMap.ContainsKey(kvp.Key) || false == statusMap[kvp.Key].Equals(md5))
              {
                statusMap[kvp.Key] = md5;
              }
            }
          }
        }
      }

      int rand = new Random().Next();
      if (rand < 0)
      {
        rand *= -1;
      }
      String updateID = "upid_" + rand;

      Dictionary<string, object> req = new Dictionary<string, object>();
      req["dev"] = Setup.DEV_APP ? "yes" : "no";
      // A devapp install asks for the chosen app id; otherwise the distributed app id is sent.
      req["appid"] = devappInstall ? appID : State.getState().DistributedAppID;
      req["updateid"] = updateID;
      req["status_installed"] = statusMap;

      req["xml_version"] = "#" + AppModel.CurrentApp.getXmlVersion();
      req["xml_version_functional"] = "#" + AppModel.CurrentApp.getXmlVersionFunctional();



      bool isExtraUpdate = AppModel.CurrentApp.isAndroidUpdateExtra();


      req["platform"] = "android";
      req["extraupdate"] = isExtraUpdate ? "yes" : "no";
      req["installBase"] = devappInstall ? "yes" : "no";
      req["nocache"] = Setup.DEV_APP ? "yes" : "no";

      // Click counts are copied into the request here; they are cleared only after a successful
      // download.
      if (withClicks && false == Setup.DEV_APP && null != Clicks.Instance)
      {
        req["pages"] = new Dictionary<string, string>(Clicks.Instance.Values);
      }

      if (addingSubapps)
      {
        req["installSubapp"] = appID;
      }
      else 
      {
        List<string> apps = State.getState().getAllAvailableApps();
        req["include_subs"] = apps.ToArray();
      }
      string jsonString = JsonConvert.SerializeObject(req);
      byte[] content = Encoding.UTF8.GetBytes(jsonString);

      // The GZipStream is disposed before ToArray so that its final block and trailer are written
      // into the memory stream.
      using (MemoryStream stream = new MemoryStream())
      {
        using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
        {
          zip.Write(content, 0, content.Length);
        }
        content = stream.ToArray();
      }
      return content;
    }

    public void downloadComplete(string errorMessage, int httpStatusCode)
    {
      // The temp file is closed first so that it can be removed or renamed below.
      targetStream.Dispose();

      AppModel.log("http status: " + httpStatusCode);
      if (errorMessage != null)
      {
        new Files().removeExternalFile("download.tmp");
      }
      else
      {
        if (false == Setup.DEV_APP && null != Clicks.Instance)
        {
          Clicks.Instance.clear();
        }

        String name = null;
        if (devappInstall)
        {
          name = "devapp.dat";
          // A devapp install deletes every pending .update file in the external root before its
          // own file is renamed.
          List<String> existingFiles = new Files().listExternalFilesAt(string.Empty);
          foreach (String s in existingFiles)
          {
            if (s.EndsWith(".update"))
            {
              new Files().removeExternalFile(s);
            }
          }
        }
        else if (addingSubapps)
        {
          name = appID + ".dat";
        }
        else
        {
          // A normal update takes the first free numbered name: if appID_0.update and
          // appID_1.update exist, it becomes appID_2.update.
          int i = 0;
          name = appID + "_" + i + ".update";
          while (new Files().fileExists(name, true))
          {
            i++;
            name = appID + "_" + i + ".update";
          }
        }

        AppModel.log("rename to: " + name);
        new Files().renameExternalFile("download.tmp", name);

        if (devappInstall)
        {
          // "Neustart erforderlich" means restart required; the method returns here, leaving
          // activeUpdate set.
          Toast.toast("Neustart erforderlich", false);
          return;
        }
      }

      ViewAction.activeUpdate = false;

      // A 404 is checked before the error message, so it is reported as up to date rather than as
      // a failure.
      if (httpStatusCode == 404)
      {
        AppModel.log("app up to date: " + appID);
        if (showAppUpToDate)
        {
          Toast.toast(Strings.getString("app.up.to.date"), false);
        }
      }
      else if (errorMessage != null)
      {
        AppModel.log("download fail: " + errorMessage);
        Toast.toast(errorMessage, true);
      }
      else
      {
        AppModel.log("download complete: " + appID);

        if (addingSubapps)
        {
          // The new subapp file is mapped at once, and the list view on top of the active tab, if
          // there is one, is reset before the SUBAPP event fires.
          State.getState().mapResource(new DatResource(new Files().getExternalFile(appID + ".dat", false, true)));
          PageModel model = State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab);
          if (model is ListViewModel)
          {
            ((ListViewModel)model).reset(false);
          }
          ViewAction.fire("SUBAPP:" + appID, true);
        }
        if (false == devappInstall && false == addingSubapps)
        {
          // A normal update triggers an app reload on the UI thread.
          State.getState().Gui.runOnUiThread(() => State.DradavexApp.loadDradavexApp());
        }
      }
    }
  }
}
