/*
 * Replaces WebForms control text with strings from a DotNetNuke resource file. Grid columns look
 * up their current header plus ".Header", so a header "Title" uses the key "Title.Header", and
 * they keep the original text when the lookup is empty.
 */
using System.Web.UI.WebControls;
using DotNetNuke.Services.Localization;

namespace LanraVex.Modules.LanraVexGallery.FrameworkHelpers
{
    public class LocalizationHelpers
    {
        public static void LocalizeGridView(GridView gridView, string resourceFile)
        {

            foreach (DataControlField col in gridView.Columns)
            {
                if (!string.IsNullOrEmpty(col.HeaderText))
                {
                    string localizedValue = Localization.GetString(col.HeaderText + ".Header", resourceFile);

                    if (!string.IsNullOrEmpty(localizedValue))
                    {
                        col.HeaderText = localizedValue;
                    }

                }
            }
        }

        public static void LocalizeCheckListBox(CheckBoxList checkBoxList, string resourceFile)
        {
            foreach (ListItem li in checkBoxList.Items)
            {
                string checkBoxLocalizationKey = li.Attributes["LocalizationKey"];

                if (!string.IsNullOrEmpty(checkBoxLocalizationKey))
                {
                    // Unlike grid headers, the lookup result is assigned even when empty; items
                    // without a LocalizationKey attribute keep their text.
                    li.Text = Localization.GetString(checkBoxLocalizationKey, resourceFile);
                }
            }
        }

        
    }
}
