/*
 * Fills tag-list HTML templates by replacing placeholders of the form [[glNAME]] with tag data and
 * localized label text. Only the tokens named in the caller's list are processed, in list order,
 * and each method returns the rewritten string. The item method fills one tag's template, while
 * the header and footer method resolves only labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using LanraVex.Modules.LanraVexGallery.Models;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json.Linq;
using System.Text;
using Newtonsoft.Json;
using ImageProcessor;
using System.IO.Compression;
using dnnf = DotNetNuke.Common.Utilities;
using dnn = DotNetNuke;
using System.Web.Hosting;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class GravityTokens : IRequiresSessionState
    {
        //Evaluate and replace all tag item tokens
        public static string ReplaceTagItemTokens(string mediaHtml, TagView TagInfo, List<string> tokensList, GravityGallerySettings gravitySettings, string gravityResourceFile, int activeTag)
        {
            // Placeholders whose token names are not in tokensList stay in the HTML unchanged, and
            // names the switch does not know are ignored.
            foreach(var token in tokensList)
            {
                switch (token)
                {
                    case "glLABEL":
                        // Each pass takes the key between the 10-character "[[glLABEL:" prefix and
                        // the next "]]". For "[[glLABEL:Next]]" the key is "Next", which is looked
                        // up in the resource file. Replace then swaps every copy of that token at
                        // once, so a label repeated in the template needs only one lookup.
                        while(mediaHtml.Contains("[[glLABEL:"))
                        {
                            string str = mediaHtml.Substring(mediaHtml.IndexOf("[[glLABEL:") + 10);
                            str = str.Substring(0, str.IndexOf("]]"));
                            string localizedLabel = Localization.GetString(str, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[[glLABEL:" + str + "]]", localizedLabel);
                        }
                        break;
                    case "glTAGNAME":
                        mediaHtml = mediaHtml.Replace("[[glTAGNAME]]", TagInfo.Name);
                        break;
                    case "glTAGLINK":
                        mediaHtml = mediaHtml.Replace("[[glTAGLINK]]", TagInfo.TagLink);
                        break;
                    case "glTAGCOUNT":
                        mediaHtml = mediaHtml.Replace("[[glTAGCOUNT]]", TagInfo.TagCount.ToString());
                        break;
                    case "glTAGACTIVE":
                        // Only the tag whose id matches activeTag gets "active". For every other
                        // tag the placeholder is removed, so no leftover token text remains.
                        if (TagInfo.TagId == activeTag)
                        {
                            mediaHtml = mediaHtml.Replace("[[glTAGACTIVE]]", "active");
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[[glTAGACTIVE]]", "");
                        }
                        break;
                }
            }
            return mediaHtml;
        }

        //Evaluate and replace all tag header and footer tokens
        public static string ReplaceTagHeaderFooterTokens(string mediaHtml, List<string> tokensList, string gravityResourceFile)
        {
            // Uses the same label loop as the item method, because header and footer templates
            // take no tag data tokens.
            foreach(var token in tokensList)
            {
                switch (token)
                {
                    case "glLABEL":
                        while (mediaHtml.Contains("[[glLABEL:"))
                        {
                            string str = mediaHtml.Substring(mediaHtml.IndexOf("[[glLABEL:") + 10);
                            str = str.Substring(0, str.IndexOf("]]"));
                            string localizedLabel = Localization.GetString(str, gravityResourceFile);
                            mediaHtml = mediaHtml.Replace("[[glLABEL:" + str + "]]", localizedLabel);
                        }
                        break;
                }
            }
            return mediaHtml;
        }
    }
}
