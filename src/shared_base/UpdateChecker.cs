using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// Asks the server in the background whether content differs, with the same /requestupdate3
    /// request Updater sends (without the click counts, which only the real update delivers). The
    /// server answers 404 when nothing differs; any other success means an update is available.
    /// The answer's body is not kept.
    /// </summary>
    public class UpdateChecker : DownloadCallback
    {
        /// <summary>
        /// The question is asked once per check.
        /// </summary>
        private static bool asked = false;

        public void begin()
        {
            asked = false;
            Dictionary<string, string> statusMap = new Dictionary<string, string>();
            foreach (string app in State.getState().getAllAvailableApps())
            {
                List<DatResource> drs = new List<DatResource>(State.getState().getDatResources(app));
                drs.Reverse();
                foreach (DatResource dr in drs)
                {
                    foreach (KeyValuePair<string, JToken> kvp in dr.getMd5Map())
                    {
                        statusMap[kvp.Key] = kvp.Value.ToString();
                    }
                }
            }

            Dictionary<string, object> req = new Dictionary<string, object>();
            req["dev"] = Setup.DEV_APP ? "yes" : "no";
            req["appid"] = State.getState().DistributedAppID;
            req["updateid"] = "upid_" + new Random().Next();
            req["status_installed"] = statusMap;
            req["xml_version"] = "#" + AppModel.CurrentApp.getXmlVersion();
            req["xml_version_functional"] = "#" + AppModel.CurrentApp.getXmlVersionFunctional();
            req["platform"] = "android";
            req["extraupdate"] = AppModel.CurrentApp.isAndroidUpdateExtra() ? "yes" : "no";
            req["installBase"] = "no";
            req["nocache"] = Setup.DEV_APP ? "yes" : "no";
            req["include_subs"] = State.getState().getAllAvailableApps().ToArray();
            byte[] content = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(req));
            using (MemoryStream stream = new MemoryStream())
            {
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
                {
                    zip.Write(content, 0, content.Length);
                }
                content = stream.ToArray();
            }

            Download download = new Download(this, Stream.Null);
            download.setPath("/requestupdate3");
            download.setPost(true, content);
            download.setHeader("gzip-post", "yes");
            download.begin(false, true);
        }

        public void downloadComplete(string errorMessage, int httpStatusCode)
        {
            AppModel.log("update check: " + httpStatusCode);
            if (errorMessage == null)
            {
                State.UpdateAvailable = true;
                triggerUpdateDialogIfAvailable();
            }
        }

        /// <summary>
        /// Called after every page switch: asks "update.confirm.install" once when an update is
        /// available and none is running; yes starts it.
        /// </summary>
        public static void triggerUpdateDialogIfAvailable()
        {
            if (!State.UpdateAvailable || asked || ViewAction.activeUpdate)
            {
                return;
            }
            asked = true;
            SimpleDialog.showYesNoDialog(Strings.getString("update.confirm.install"), (yes) =>
            {
                if (yes)
                {
                    ViewAction.updateAction(State.getState().CurrentAppID, false, true);
                }
            });
        }
    }
}
