using System;
using System.Text;
using Android.Webkit;

using Android.Content;
using Android.App;
using Com.Google.Android.Gms.Flags;
using Android.OS;
using shared_base;
using Android.Util;
using Java.Lang;

namespace dradavex.android
{
    public class VcardSupport
    {
        public VcardSupport() { }

        public void process(string url)
        {
            try
            {
                if (url.StartsWith("vcard://"))
                {
                    // The prefix is optional; without it the whole string is decoded.
                    url = url.Substring("vcard://".Length);
                }

                string mimetype = MimeTypeMap.Singleton.GetMimeTypeFromExtension("vcf");
                // Flag 0 is default Base64 decoding; malformed input throws and ends in the catch.
                byte[] data = Base64.Decode(new UTF8Encoding(false).GetBytes(url), 0);
                
                // Nothing is written or opened unless external storage is mounted, and in that
                // case the call returns without a message.
                if (Android.OS.Environment.ExternalStorageState.Equals("mounted"))
                {
                    Java.IO.File downloads = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads);
                    // The file name is vcard, a generated middle part and .vcf.
                    Java.IO.File temp = Java.IO.File.CreateTempFile("vcard", ".vcf", downloads);
                    temp.DeleteOnExit();

                    using (Java.IO.FileOutputStream stream = new Java.IO.FileOutputStream(temp))
                    {
                        stream.Write(data);
                    }

                    Intent intent = new Intent(Intent.ActionView);
                    // A file uri plus the vcf mime type lets Android choose an app for that type.
                    intent.SetDataAndType(Android.Net.Uri.FromFile(temp), mimetype);
                    MainActivity.CURRENT.StartActivity(intent);
                }
            }
            catch (System.Exception e)
            {
                AppModel.log("vcard error: " + e.Message);
                new SimpleDialog().show(e.Message);
            }
        }

    }
}
