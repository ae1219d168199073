/*
 * Parses the help-screen CSV into an ordered list of FAQ entries. Each entry holds localization
 * ids for the question, the description and the picture caption, plus a picture resource name,
 * with every column read by its header name. The constructor parses immediately and logs any
 * exception instead of throwing, so a bad file keeps the rows read before the failure. Get indexes
 * the list directly, and Count gives its bound.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.Shared
{
    #region Help

    public class HelpFAQ
    {
        public eLocalizationId question;
        public eLocalizationId desc;
        public eLocalizationId pictureDesc;
        public string pictureName;
    }

    public class HelpData
    {
        private List<HelpFAQ> allFAQs = new List<HelpFAQ>();

        public HelpData(String content)
        {
            try
            {
                ParseData(content);
            }
            catch (Exception ex)
            {
                UniversalLogger.LogError("[HelpData] Failed to parse csv. Exception: " + ex.ToString());
            }
        }

        public HelpFAQ Get(int index)
        {
            return allFAQs[index];
        }

        public int Count
        {
            get { return allFAQs.Count; }
        }

        private void ParseData(string content)
        {
            // Clearing first means the list holds only the rows from this parse.
            allFAQs.Clear();
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                HelpFAQ obj = new HelpFAQ();
                obj.question = csv.GetEnum<eLocalizationId>("Game Help Name");
                obj.desc = csv.GetEnum<eLocalizationId>("Game Help Desc");
                obj.pictureDesc = csv.GetEnum<eLocalizationId>("Game Help PicDesc");
                obj.pictureName = csv.Get("Pic Resource Name");
                allFAQs.Add(obj);
            }
        }
    }
    #endregion Help
}
