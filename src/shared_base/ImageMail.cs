using System;
using dradavex.android;

namespace shared_base
{
    /// <summary>
    /// The image-mail actions shared by every platform; platform classes handle the rest and pass
    /// what they do not know on to processAction here.
    /// </summary>
    public class ImageMail
    {
        public ImageMail()
        {
        }

        /// <summary>
        /// imageremove://EMAILID:INDEX (built by BlockModel) asks "photo.confirm.remove" and on yes
        /// removes the INDEX-th image of that e-mail, then redraws the page.
        /// </summary>
        public virtual void processAction(string actionTarget)
        {
            if (actionTarget.StartsWith("imageremove://"))
            {
                string target = actionTarget.Substring("imageremove://".Length);
                int split = target.LastIndexOf(':');
                EmailInfoModel info = EmailInfos.lookup(AppModel.CurrentApp.getID(), target.Substring(0, split));
                int index = Convert.ToInt32(target.Substring(split + 1));
                if (info != null && index < info.ImageIDs.Count)
                {
                    string imageID = info.ImageIDs[index];
                    PageModel pageModel = State.getState().Gui.peekModel(State.getState().CurrentlyActiveTab);
                    SimpleDialog.showYesNoDialog(Strings.getString("photo.confirm.remove"), (yes) =>
                    {
                        if (yes)
                        {
                            info.removeImageByID(imageID);
                            pageModel.notifyModelUpdated();
                        }
                    });
                }
            }
        }
    }
}
