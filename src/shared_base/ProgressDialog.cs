/*
 * Manages one app-wide progress dialog through static state guarded by Lock. show marks the dialog
 * visible at once but builds the Android dialog later on the UI thread. hide clears the state at
 * once and dismisses the dialog and any cancel confirmation on the UI thread, so the state is
 * settled when either call returns, whichever thread made it. setProgress throttles percentage
 * updates. While a cancel callback is registered, the back key opens a yes/no confirmation that
 * can cancel the running work and hide the dialog.
 */
using System;

using Android.App;
using Android.Graphics;
using Android.Content;
using dradavex.android;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Webkit;
using Android.Widget;
using Android.Content.Res;
using Android.Text;
using Android.Text.Method;
using Android.Text.Util;
using Java.Text;
using Android.Views;

namespace shared_base
{
    public class DefaultProgressReceiver : ProgressReceiver
    {
        public DefaultProgressReceiver()
        {
        }

        /// <summary>
        /// Forwards to the static dialog, so the same throttling and visibility checks apply.
        /// </summary>
        public void setProgress(int progress)
        {
            ProgressDialog.setProgress(progress);
        }
    }

    public class ProgressDialog
    {
        /// <summary>
        /// Last percentage pushed to the dialog. It is reset to -1 on each show so that an early
        /// update can pass the throttle.
        /// </summary>
        private static int lastProgressUpdate = -1;
        /// <summary>
        /// Read when the UI-thread part of show builds the dialog, not when show is called.
        /// </summary>
        private static string currentMessage = null;

        private static object Lock = new object();
        /// <summary>
        /// Set only by the UI-thread part of show, so it can still be null for a short time after
        /// show returns. setProgress and hide both allow for that.
        /// </summary>
        private static Android.App.ProgressDialog progressDialog = null;

        /// <summary>
        /// Registered together with the dialog on the UI thread and cleared by hide.
        /// showConfirmCancelDialog reads it.
        /// </summary>
        private static CancelCallback cancelCallback = null;

        private static SimpleDialog cancelConfirmDialog = null;

        // Counts the shows, so a posted show that a hide or a later show overtook opens nothing.
        private static int shown = 0;

        /// <summary>
        /// Becomes true as soon as show is called, before the Android dialog exists, and false as
        /// soon as hide is called.
        /// </summary>
        public static bool Visible { get; set; }

        public static void showConfirmCancelDialog()
        {
            lock (Lock)
            {
                AppModel.log("showConfirmCancelDialog " + ProgressDialog.Visible + " " + (cancelCallback != null));
                // Does nothing unless a dialog is visible and has a registered cancel callback.
                if (Visible && cancelCallback != null)
                {
                    string question = cancelCallback.cancelMessage();
                    // The answer arrives later, so the callback is read from the static field
                    // again under the lock, because hide may already have cleared it.
                    cancelConfirmDialog = SimpleDialog.showYesNoDialog(question, (bool yes) =>
                    {
                        if (yes)
                        {

                            lock(Lock) {
                                if (cancelCallback != null)
                                {
                                    cancelCallback.cancelRequested();
                                }
                                else
                                {
                                   // we're done, the request has already been aborted.
                                }
                            }
                            // Hides the dialog and shows the confirmation question as a toast. If
                            // hide already ran, it returns early and no toast appears.
                            ProgressDialog.hide(question);
                        }
                        else
                        {
                            // nothing to do, the progress state is still there.
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Show a progress dialog.
        /// </summary>
        /// <param name="message">Message to show, non null.</param>
        /// <param name="indeterminate">If false, show progress percentage.</param>
        /// <param name="cancelCallback">If non null, allow cancellation by the user (back button).</param>
        public static void show(string message, bool indeterminate = true, CancelCallback cancelCallback = null)
        {

            lock (Lock)
            {
                // A second show while one is visible is ignored, and its message and callback are
                // dropped.
                if (Visible)
                {
                    AppModel.log("show, but visible!");
                    return;
                }

                AppModel.log("show!");
                Visible = true;
                lastProgressUpdate = -1;

                currentMessage = message;
                // Captured for the posted lambda, which compares it with the current counter.
                int thisShow = ++shown;

                MainActivity.CURRENT.RunOnUiThread(() =>
                    {                       
                        // Created before the lock is taken. If this show is stale, the dialog is
                        // dropped without being shown.
                        var pd = new Android.App.ProgressDialog(MainActivity.CURRENT);
                        lock (Lock)
                        {
                            if (!Visible || thisShow != shown)
                            {
                                return;
                            }
                            // The callback and dialog become visible to the other methods only for
                            // a show that is still current.
                            ProgressDialog.cancelCallback = cancelCallback;
                            progressDialog = pd;
                        }

                        pd.Indeterminate = indeterminate;

                        pd.SetMessage(currentMessage == null ? string.Empty : currentMessage);                  
                        // The user cannot dismiss the dialog directly; only hide, or a confirmed
                        // cancellation, ends it.
                        pd.SetCancelable(false);
                        pd.SetCanceledOnTouchOutside(false);
                        pd.SetProgressStyle(ProgressDialogStyle.Horizontal);
                        pd.SetProgressNumberFormat(null);
                        pd.SetProgressPercentFormat(null);

                        pd.KeyPress += (sender, e) =>
                        {
                            // if the user hits the back button but at that time we have an ongoing
                            // request that we can cancel, then do so.                            
                            if (e.KeyCode == Keycode.Back)
                            {
                                // Back presses are ignored while actions are disabled. Each
                                // handled press calls disableActionsFor(1000), so quick repeated
                                // presses open only one confirmation.
                                if (ViewAction.ActionsDisabled) {
                                    return;
                                }
                                ViewAction.disableActionsFor(1000);                                
                                // This checks the callback passed to this show, while
                                // showConfirmCancelDialog checks the registered static field.
                                if (Visible && cancelCallback != null)
                                {
                                    showConfirmCancelDialog();
                                }
                            }
                        };

                        pd.Show();
                    });
            }
        }

        /// <summary>
        /// Update the progress percentage shown in the dialog, only if the dialog is visible
        /// and in determinate mode.
        /// </summary>
        /// <param name="percent">Progress percentage between 1 and 100</param>
        public static void setProgress(int percent)
        {
            lock (Lock)
            {
                if (!Visible)
                {
                    return;
                }
                // Values are clamped to 1..100 first, so -5 becomes 1 and 150 becomes 100.
                percent = percent < 1 ? 1 : percent;
                percent = percent > 100 ? 100 : percent;
                // An update must exceed the last one by more than 2. After show,
                // lastProgressUpdate is -1, so 1 is skipped (1 <= 1) and 2 is shown. Then 3 and 4
                // are skipped, and 5 is the next value passed on.
                if (percent <= lastProgressUpdate + 2)
                {
                    return;
                }
                lastProgressUpdate = percent;             
                // Copied under the lock so the posted update uses the dialog that was current,
                // even if hide clears the field in the meantime.
                Android.App.ProgressDialog cpd = progressDialog;
                // Indeterminate dialogs, and dialogs not yet built by show, ignore the value, but
                // lastProgressUpdate has already advanced.
                if (cpd != null && !cpd.Indeterminate)
                {
                    MainActivity.CURRENT.RunOnUiThread(() =>
                        {
                            cpd.Progress = percent;
                        });
                }
            }
        }

        /// <summary>
        /// Hide dialog.
        /// </summary>
        /// <param name="optionalToast">A string to show instead of the progress message.</param>
        /// <param name="errorType">If true, show error toast, if false, inform toast.</param>
        public static void hide(string optionalToast, bool errorType = false)
        {
            lock (Lock)
            {
                if (!Visible)
                {
                    AppModel.log("hide, but not visible!");
                    return;
                }
                Visible = false;
                currentMessage = null;
                AppModel.log("hide: " + optionalToast);

                // References are saved and the fields cleared under the lock. Dismissal runs later
                // on the UI thread with the saved references.
                Android.App.ProgressDialog pd = progressDialog;
                SimpleDialog ccd = cancelConfirmDialog;
                cancelConfirmDialog = null;
                progressDialog = null;
                cancelCallback = null;
                MainActivity.CURRENT.RunOnUiThread(() =>
                    {
                        if(ccd != null) {
                            ccd.dismiss();
                        }
                        if (pd != null)
                        {
                            pd.Dismiss();
                        }
                    });
            }

            // Runs outside the lock, and only when hide actually closed a visible dialog.
            if (optionalToast != null)
            {
                Toast.toast(optionalToast, errorType);
            }
        }
    }
}
