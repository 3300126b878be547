using System;
using System.IO;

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
            byte[] content = new Updater(State.getState().CurrentAppID).requestBody(false);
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
