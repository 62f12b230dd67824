/*
 * Renders each radio list item as an li element holding a freshly built RadioButton, so every li
 * can carry the item's class and title attributes.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Summary description for PellelixRadioButtonList
    /// </summary>
    public class PellelixRadioButtonList : RadioButtonList
    {
        protected override void RenderItem(ListItemType itemType, int repeatIndex, RepeatInfo repeatInfo, HtmlTextWriter writer)
        {
            ListItem item = Items[repeatIndex];

            //adding support for title attribute & class
            if(!string.IsNullOrEmpty(item.Attributes["class"]))
            {
                // A selected item gets " select" appended to its own class, so "big" becomes "big
                // select", and without a class it gets just "select".
                writer.AddAttribute(HtmlTextWriterAttribute.Class, item.Attributes["class"] + ((Items[repeatIndex].Selected) ? " select" : ""));
            }
            else if (Items[repeatIndex].Selected)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "select");
            }

            if (!string.IsNullOrEmpty(item.Attributes["title"]))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Title, item.Attributes["title"]);
            }

            // The attributes queued above attach to this li, since AddAttribute applies to the
            // next tag begun.
            writer.RenderBeginTag(HtmlTextWriterTag.Li);


            RadioButton rb = new RadioButton();
            rb.Page = Page;
            // All buttons share the list's UniqueID as their group name, so the browser lets only
            // one be checked.
            rb.GroupName = UniqueID;
            // The id is the list's ClientID plus the item index, so the third item of "list1" gets
            // "list1_2".
            rb.ID = ClientID + "_" + repeatIndex.ToString();
            rb.Text = Items[repeatIndex].Text;
            rb.Attributes["value"] = Items[repeatIndex].Value;
            rb.Checked = Items[repeatIndex].Selected;
            rb.TextAlign = TextAlign;
            rb.AutoPostBack = AutoPostBack;
            rb.TabIndex = TabIndex;
            rb.Enabled = Enabled;
            rb.RenderControl(writer);

            writer.RenderEndTag();

        }
    }
}
