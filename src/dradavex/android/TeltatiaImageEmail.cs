/*
 * Handles the image-mail actions of a page: choosing or photographing images, editing form fields
 * in a dialog, and sending everything as a multipart upload. processAction dispatches on the
 * action prefix. The rest of the action is a block ID, plus a form ID after a colon for formedit,
 * and it is used to look up the EmailInfoModel. Unknown prefixes go to the base ImageMail. Camera
 * and gallery results come back later through the two static callbacks, which use the static
 * target file and email info recorded when the request started, so only the latest request is
 * remembered.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Java.Lang;
using Android.Webkit;
using com.dradavex.ruegenapp;
using Com.Dlazaro66.Wheelindicatorview;
using Android.Telephony;
using Android.Media;
using Android.Provider;
using Java.IO;
using Android.Speech;
using Android.Hardware;
using Java.Interop;
using Android.Gms.Maps;
using ZXing.Net.Mobile.Android;
using SimpleFileDialog;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Hardware.Usb;
using Android.Support.V4.Graphics;
using Android.Support.V4.View;
using Apjava;
using Com.Tonicartos.Widget.Stickygridheaders;
using shared_base;
using System.IO;

namespace dradavex.android
{
	public class TeltatiaImageEmail : ImageMail
	{
		/// <summary>
		/// Request codes given to StartActivityForResult so that the two kinds of result can be
		/// told apart.
		/// </summary>
		public const int ACTIVITY_REQUEST_CODE_IMAGE_TAKE = 1234;
		public const int ACTIVITY_REQUEST_CODE_IMAGE_SELECT = 1235;

		static Java.IO.File latestImageTakeTarget;
		static EmailInfoModel latestImageTakeEmailInfo;

		/// <summary>
		/// Source of image IDs for all emails; it only grows while the process lives.
		/// </summary>
		public static int imageIdCounter = 0;

		public TeltatiaImageEmail() : base()
		{
		}

		public override void processAction(string actionTarget)
		{
			if (actionTarget.StartsWith("imageselect://"))
			{
				string blockId = actionTarget.Substring("imageselect://".Length);
				EmailInfoModel einfo = EmailInfos.lookup(AppModel.CurrentApp.getID(), blockId);
				if (einfo != null)
				{
					// Recorded before the picker starts, so the selection callback knows which
					// email gets the image.
					latestImageTakeEmailInfo = einfo;

					Intent photoPickerIntent;
					photoPickerIntent = new Intent();
					photoPickerIntent.SetType("image/*");
					photoPickerIntent.SetAction(Intent.ActionGetContent);

					// ResolveActivity returns null when no app can handle the intent; starting it
					// anyway would throw.
					if (photoPickerIntent.ResolveActivity(MainActivity.CURRENT.PackageManager) != null)
					{
						MainActivity.CURRENT.StartActivityForResult(Intent.CreateChooser(photoPickerIntent, Strings.getString("android.photo.select.title")),
							ACTIVITY_REQUEST_CODE_IMAGE_SELECT);
					}
					else
					{
						shared_base.Toast.toast(Strings.getString("android.photo.select.not.supported"), true);
					}
				}
			}
			else if (actionTarget.StartsWith("imagesend://"))
			{
				string blockId = actionTarget.Substring("imagesend://".Length);
				EmailInfoModel einfo = EmailInfos.lookup(AppModel.CurrentApp.getID(), blockId);
				if (einfo != null)
				{
					// An email is sent only if a form was edited or at least one image was added;
					// otherwise its UnmodifiedDataMessage is shown.
					bool emailHasContent = einfo.Modified || einfo.Images.Count > 0;

					if (!emailHasContent)
					{
						shared_base.Toast.toast(einfo.UnmodifiedDataMessage, false);
						return;
					}

					// The callback shows the upload error if there is one, a generic failure
					// message for any non-200 status, or the sent message.
					MultipartUpload mu = new MultipartUpload((responseCode, error) =>
					{
						if (error != null)
						{
							shared_base.Toast.toast(error, true);
						}
						else if (responseCode != 200)
						{
							shared_base.Toast.toast(Strings.getString("ios.mailcompose.msg.failed"), true);
						}
						else
						{
							shared_base.Toast.toast(Strings.getString("ios.mailcompose.msg.sent"), false);
						}
					});
					mu.add("block_id", blockId);
					foreach (EmailFormModel efm in einfo.FormList)
					{
						mu.add("form_" + efm.FormID, efm.Content);
					}
					if (State.CurrentLocation != null)
					{
						// Invariant culture keeps a dot as the decimal separator whatever the
						// device locale, giving for example 1.5,2.5.
						mu.add("form_latlng", State.CurrentLocation.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat) + "," + State.CurrentLocation.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
					}

					// Each image is loaded through asBitmap with 640, compressed to JPEG at
					// quality 90 and added as image0, image1, ... in ImageIDs order.
					int idx = 0;
					foreach (string id in einfo.ImageIDs)
					{
						string uristr = "imagemail://" + einfo.EmailID + ":" + id;
						using (Bitmap bm = ImageUtils.getImage(uristr).asBitmap(640, null))
						using (MemoryStream stream = new MemoryStream())
						{
							bm.Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
							// Wraps a copy of the bytes in a new stream, because stream itself is
							// disposed when the using block ends.
							mu.add("image" + (idx++), new MemoryStream(stream.ToArray()));
						}
					}

					mu.begin();
				}
			}
			else if (actionTarget.StartsWith("imagetake://"))
			{
				string blockId = actionTarget.Substring("imagetake://".Length);
				EmailInfoModel einfo = EmailInfos.lookup(AppModel.CurrentApp.getID(), blockId);
				if (einfo != null)
				{
					Java.IO.File extDir = MainActivity.CURRENT.GetExternalFilesDir(null);
					if (extDir == null)
					{
						shared_base.Toast.toast(Strings.getString("android.photo.no.sdcard"), true);
						return;
					}

					// Takes the first unused name among snapshot0.tmp, snapshot1.tmp and so on in
					// the external files directory; with snapshot0 and snapshot1 present,
					// snapshot2.tmp is used.
					int i = 0;
					while (new Java.IO.File(extDir, "snapshot" + i + ".tmp").Exists()) i++;
					latestImageTakeTarget = new Java.IO.File(extDir, "snapshot" + i + ".tmp");
					latestImageTakeEmailInfo = einfo;

					Intent intent = new Intent(MediaStore.ActionImageCapture);
					// ExtraOutput makes the camera app write the full image to this file instead
					// of returning a thumbnail.
					intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(latestImageTakeTarget));

					if (intent.ResolveActivity(MainActivity.CURRENT.PackageManager) != null)
					{
						MainActivity.CURRENT.StartActivityForResult(intent, ACTIVITY_REQUEST_CODE_IMAGE_TAKE);
					}
					else
					{
						shared_base.Toast.toast(Strings.getString("android.photo.not.supported"), true);
					}
				}
			}
			else if (actionTarget.StartsWith("formedit://"))
			{
				actionTarget = actionTarget.Substring("formedit://".Length);
				string[] split = actionTarget.Split(':');
				string blockid = split[0];
				string formid = split[1];

				EmailInfoModel emailInfo = EmailInfos.lookup(AppModel.CurrentApp.getID(), blockid);
				if (emailInfo != null)
				{
					EmailFormModel form = emailInfo.Forms.ContainsKey(formid) ? emailInfo.Forms[formid] : null;
					if (form != null)
					{
						// The original text is kept so that OK can tell whether the field changed.
						string orig = form.Content;

						// Captures the page on the active tab now, so it can be refreshed after
						// the dialog closes.
						PageModel pageModel = State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab);

						Android.App.AlertDialog.Builder b = new Android.App.AlertDialog.Builder(MainActivity.CURRENT);
						b.SetTitle(form.Label);

						EditText et = new EditText(MainActivity.CURRENT);
						if (!form.Multiline)
						{
							et.SetSingleLine();
						}
						et.Text = form.Content;

						b.SetView(et);
						b.SetPositiveButton(Strings.getString("dialog.ok"), (sender, e) =>
						{
							form.Content = et.Text ?? string.Empty;

							// Modified is only ever set to true here; putting the original text
							// back does not clear it.
							form.EmailInfoModel.Modified |= !orig.Equals(form.Content);
							pageModel.notifyModelUpdated();
						});

						b.SetNegativeButton(Strings.getString("dialog.cancel"), (sender, e) =>
						{
						});

						b.Show();
					}
				}
			}
			else
			{
				base.processAction(actionTarget);
			}
		}

		/// <summary>
		/// Adds the file URI of the latest camera target to the remembered email under a new
		/// counter ID, then refreshes the page on the active tab.
		/// </summary>
		public static void latestImageTakeTargetCallback()
		{
			if (latestImageTakeTarget != null && latestImageTakeEmailInfo != null)
			{
				string id;
				id = (imageIdCounter++).ToString();
				var uri = Android.Net.Uri.FromFile(latestImageTakeTarget);
				AppModel.log("image taken: " + uri.ToString());

				latestImageTakeEmailInfo.ImageIDs.Add(id);
				latestImageTakeEmailInfo.Images.Add(uri);
				State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab).notifyModelUpdated();
			}
		}

		/// <summary>
		/// Adds the picked URI to the remembered email under a new counter ID, then refreshes the
		/// page on the active tab; nothing happens if either value is null.
		/// </summary>
		public static void latestImageSelectTargetCallback(Android.Net.Uri target)
		{
			if (target != null && latestImageTakeEmailInfo != null)
			{
				string id;
				id = (imageIdCounter++).ToString();
				AppModel.log("image selected: " + target.ToString());

				latestImageTakeEmailInfo.ImageIDs.Add(id);
				latestImageTakeEmailInfo.Images.Add(target);
				State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab).notifyModelUpdated();
			}
		}
	}
}
