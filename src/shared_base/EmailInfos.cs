/*
 * Caches one EmailInfoModel per app ID and email ID in a static two-level dictionary, so edits to
 * an email's forms last as long as the process. collectAndApply creates or fetches the entry for a
 * block, registers the forms found in its content models, and rewrites those content nodes to show
 * the stored form state. lookup fetches an existing entry without creating one.
 */
using System.Collections.Generic;

namespace shared_base
{
    public class EmailInfos
    {
        static EmailInfos()
        {
            EmailInfos.Infos = new Dictionary<string,Dictionary<string,EmailInfoModel>>();
        }

        private static Dictionary<string,Dictionary<string, EmailInfoModel>> Infos { get; set; }

        /// <summary>
        /// Returns null when either the app or the email is not cached yet.
        /// </summary>
        public static EmailInfoModel lookup(string appID, string emailID)
        {
            if (EmailInfos.Infos.ContainsKey(appID) && EmailInfos.Infos[appID].ContainsKey(emailID))
            {
                return EmailInfos.Infos[appID][emailID];
            }
            return null;
        }

        public static EmailInfoModel collectAndApply(string appID, BlockModel blockModel, List<ContentModel> contentModels)
        {
            string emailID = blockModel.getEmailID();
            if (!EmailInfos.Infos.ContainsKey(appID))
            {
                EmailInfos.Infos[appID] = new Dictionary<string , EmailInfoModel>();
            }
            if (!EmailInfos.Infos[appID].ContainsKey(emailID))
            {
                EmailInfoModel emailInfoModel = new EmailInfoModel(emailID, blockModel);
                emailInfoModel.UnmodifiedDataMessage = blockModel.getNode().hasNonEmptyAttribute("email_empty_message") ?
                    blockModel.getNode().getAttribute("email_empty_message") : Strings.getString("mailcompose.unchanged.content");
                EmailInfos.Infos[appID][emailID] = emailInfoModel;
            }
            EmailInfoModel result = EmailInfos.Infos[appID][emailID];
            foreach (ContentModel contentModel in contentModels)
            {
                if (EmailFormModel.hasForm(contentModel))
                {
                    // A form ID is registered only once, so later calls reuse the stored model and
                    // its edited Content rather than the node's text.
                    if (!result.Forms.ContainsKey(EmailFormModel.getFormID(contentModel)))
                    {
                        EmailFormModel emailFormModel = new EmailFormModel(contentModel, result);
                        result.FormList.Add(emailFormModel);
                        result.Forms[emailFormModel.FormID] = emailFormModel;
                    }

                    EmailFormModel formModel = result.Forms[EmailFormModel.getFormID(contentModel)];
                    contentModel.getNode().putAttribute("header_line", formModel.Label);
                    contentModel.getNode().setReplacementText(formModel.Content);
                    contentModel.getNode().putAttribute("action_target", "formedit://" + result.EmailID + ":" + formModel.FormID);
                }
            }
            return result;
        }

    }
}
