/*
 * Collects the edit state of one email: attached images with their IDs, the form fields by ID and
 * in insertion order, a modified flag and the message used when nothing changed. Images and
 * ImageIDs are parallel lists where the same index links an image to its ID, so both must be
 * changed together.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace shared_base
{
    public class EmailInfoModel
    {
        public EmailInfoModel(string EmailID, BlockModel blockModel)
        {
            this.EmailID = EmailID;
            this.Images = new List<object>();
            this.ImageIDs = new List<string>();
            this.Forms = new Dictionary<string, shared_base.EmailFormModel>();
            this.FormList = new List<shared_base.EmailFormModel>();
        }

        public string EmailID { get; private set; }

        public List<Object> Images { get; private set; }

        public List<string> ImageIDs { get; private set; }

        public string UnmodifiedDataMessage { get; set; }

        public bool Modified { get; set; }

        public List<EmailFormModel> FormList { get; private set; }

        public Dictionary<string, EmailFormModel> Forms { get; set; }

        /// <summary>
        /// Returns the image at the first index whose ID matches, or null.
        /// </summary>
        public object getImageByID(string id)
        {
            for (int i = 0; i < ImageIDs.Count; i++)
            {
                if (ImageIDs[i].Equals(id))
                {
                    return Images[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Removes only the first match, from both lists at the same index, to keep them aligned.
        /// </summary>
        public void removeImageByID(string id)
        {
            for (int i = 0; i < ImageIDs.Count; i++)
            {
                if (ImageIDs[i].Equals(id))
                {
                    ImageIDs.RemoveAt(i);
                    Images.RemoveAt(i);
                    break;
                }
            }
        }
    }
}
