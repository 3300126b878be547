using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace shared_base
{
    /// <summary>
    /// Sends the added fields and files as one multipart/form-data POST to the app server's
    /// /upload, in the background and behind "photo.upload.in.progress". Files go as
    /// NAME.jpg (image/jpeg). onComplete(httpStatus, error) runs on the UI thread; error is null
    /// when the server answered.
    /// </summary>
    public class MultipartUpload
    {
        private readonly Action<int, string> onComplete;
        private readonly MultipartFormDataContent content = new MultipartFormDataContent();

        public MultipartUpload(Action<int, string> onComplete)
        {
            this.onComplete = onComplete;
        }

        public void add(string name, string value)
        {
            content.Add(new StringContent(value ?? string.Empty), name);
        }

        public void add(string name, Stream data)
        {
            StreamContent part = new StreamContent(data);
            part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
            content.Add(part, name, name + ".jpg");
        }

        public void begin()
        {
            Uri uri = AppModel.CurrentApp.getServerUri("/upload");
            ProgressDialog.show(Strings.getString("photo.upload.in.progress"), true);
            new Task(() =>
            {
                int status = 0;
                string error = null;
                try
                {
                    using (HttpClient client = new HttpClient())
                    using (HttpResponseMessage response = client.PostAsync(uri, content).Result)
                    {
                        status = (int)response.StatusCode;
                    }
                }
                catch (Exception e)
                {
                    error = Strings.getString("download.failed") + " " + (e.InnerException ?? e).Message;
                }
                content.Dispose();
                ProgressDialog.hide(null);
                State.getState().Gui.runOnUiThread(() => onComplete(status, error));
            }).Start();
        }
    }
}
