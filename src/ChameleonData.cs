/*
 * Builds HTML and JavaScript markup strings for gallery media items, and reads sizes out of stored
 * embed code. The Flash, audio, iframe and video builders each concatenate their arguments into a
 * wrapper div plus a script or tag. The size readers take the raw embed code of "Flow", "SWF" or
 * "FLV" items and cut width and height values out of it. embedAudioFile delegates its centring to
 * CenterAudioTag, and RepNames reuses GetVideoWidth and GetVideoHeight. No fields are declared
 * here, so each method depends only on its arguments and, for GetLightBoxSize, the current
 * HttpContext.
 */
using System;
using System.Text;
using System.Web;

namespace LanraVex.Modules.LanraVexGallery
{
	public partial class ChameleonData : IHttpHandler
	{
		public static string EncodeJsString(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (var c in s)
			{
				switch (c)
				{
					case '\"':
						sb.Append("\\\"");
						break;
					case '\\':
						sb.Append("\\\\");
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					default:
						int i = c;
						if (i < 32 || i > 127)
						{
							sb.AppendFormat("\\u{0:X04}", i);
						}
						else
						{
							sb.Append(c);
						}
						break;
				}
			}
			return sb.Append('"').ToString();
		}

		/// <summary>
		/// Emits a placeholder div with id moduleID+MediaID and a document-ready script that asks
		/// swfobject to replace it with the SWF. Width, height and ids are inserted unescaped.
		/// </summary>
		public string embedSWFFile(string fileName,
									string playOnLoad,
									string moduleID,
									string MediaID,
									string width,
									string height,
									string vpSkin)
		{
			// Drops everything from "?id=fileid=" onward, so "a.swf?id=fileid=7" becomes "a.swf".
			if (fileName.Contains("?id=fileid="))
			{
				fileName = fileName.Substring(0,
												fileName.IndexOf(
													"?id=fileid="));
			}

			string embedCode = "";

			// Centres with negative margins: height "300" gives margin-top -150px, and margin-left
			// is minus the whole width. A non-numeric height makes Convert.ToInt32 throw
			// FormatException.
			embedCode =
				"<div class=\"lanravex-img-gallery\" style=\"position:relative; display: block; vertical-align: middle; text-align: center;" +
				"height: " + height + "px; margin-top: -" + Convert.ToInt32(height)/2 + "px; margin-left: -" +
				width + "px;\">";
			embedCode = embedCode + "<div id=\"" + moduleID + MediaID + "\">";
			embedCode += "The JW Player and Flash Missing or could not be loaded";
			embedCode += "</div>";
			embedCode += "</div>";
			embedCode += "<script type=\"text/javascript\">";
			// The comment and CDATA wrapper let the script parse as both HTML and XHTML.
			embedCode += "<!--//--><![CDATA[//><!--";
			embedCode += "$(document).ready(function () {";
			embedCode += "    var flashParams = { wmode: \"transparent\" };";
			embedCode +=
				"    swfobject.embedSWF(\"" + fileName + "\",\"" + moduleID + MediaID + "\", \"" + width + "\", \"" + height +
				"\", \"9.0.115.0\", \"false\", {}, flashParams );";
			embedCode += "});";
			embedCode += "    //--><!]]>";
			embedCode += "</script>";
			return embedCode;
		}

		/// <summary>
		/// Caps the width at 700, and uses it to size an iframe for videoUrl. The script below
		/// writes the iframe in place while the page is parsed.
		/// </summary>
		private string BuildIframeVideoCode(string videoUrl, string navigationMode, string moduleID, string mediaID,
										 int ChameleonResponsiveImageWidth, string sizeMode)
		{

			if (ChameleonResponsiveImageWidth > 700)
			{
				ChameleonResponsiveImageWidth = 700;
			}

			string settingsHeight = String.Empty;
			// "ALL-Sizes" gets a fixed height of 216. Otherwise the height is the capped width
			// minus 100, so 900 becomes 700 and then 600, and 500 becomes 400.
			if (sizeMode == "ALL-Sizes")
			{
				settingsHeight = "216";
			}

			else
			{

				var vidHeight = ChameleonResponsiveImageWidth - 100;
				settingsHeight = (vidHeight)+"";
			}
			var embedVideoCode = new StringBuilder();
			// Fallback for browsers without script: only the height is set, and the URL is
			// attribute-encoded.
			embedVideoCode.AppendLine("<noscript><iframe style=\"max-width:100%; zoom:1; vertical-align:middle;\" height=\"" + settingsHeight + "\" src=\"" + HttpUtility.HtmlAttributeEncode(videoUrl) + "\"></iframe></noscript>");
			embedVideoCode.AppendLine("<script type=\"text/javascript\">");
			embedVideoCode.AppendLine(" var vidid = '" + moduleID + mediaID + "';");
			// The URL is attribute-encoded, then JS-encoded, because it sits in a single-quoted JS
			// string that document.write puts into an HTML attribute. The top navigation stays
			// visible only for "Standard-Sizes".
			embedVideoCode.AppendLine(" var vidsrc = '" + HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlAttributeEncode(videoUrl)) + "'; var topnav = '" + ((navigationMode == "Standard-Sizes" ? "" : "style=\"display:none\"")) + "';");
			embedVideoCode.AppendLine("");
			embedVideoCode.AppendLine(" document.write('<iframe style=\"padding-top: 0px;\" allowfullscreen=\"\" class=\"main-responsive-image main-image wp-image\" id=\"" + moduleID + mediaID + "\" frameborder=\"0\" src=\"' + vidsrc + '\" marginheight=\"0\" marginwidth=\"0\" scrolling=\"auto\" ' + topnav + '></iframe>');");
			embedVideoCode.AppendLine("</script>");
			return embedVideoCode.ToString();
		}

		/// <summary>
		/// Wraps the tag in a centring div and an inner div whose max-width is playerWidth pixels,
		/// so playerWidth should be a bare number.
		/// </summary>
		public string CenterAudioTag(string audioTag, string playerWidth)
		{
			audioTag = "<div align=\"center\"; style=\"padding-top: 0px; text-align: center;\"><div style=\"padding-top: 0px; max-width:" + playerWidth + "px; display: block;\">" + audioTag;
			audioTag = audioTag + "</div></div>";
			return audioTag;
		}

		/// <summary>
		/// An HTML5 audio player for one audio item, centred by CenterAudioTag. The player is as
		/// wide as the image panel in the fixed layout, and fills its box otherwise.
		/// </summary>
		public string embedAudioFile(string fileName, string playOnLoad, string moduleID, string mediaID, int width, string fixedResponsive)
		{
			if (fileName.Contains("?id=fileid="))
			{
				fileName = fileName.Substring(0, fileName.IndexOf("?id=fileid="));
			}
			// autoplay is added only when playOnLoad is exactly "true". The style width is in
			// pixels only for "fixed" and is 100% otherwise, so 400 fixed gives width:400px.
			string audioTag = "<audio id=\"" + moduleID + mediaID + "_Audio_Player\" controls=\"controls\" preload=\"none\"" +
				(playOnLoad == "true" ? " autoplay=\"autoplay\"" : "") +
				" style=\"width:" + (fixedResponsive == "fixed" ? width + "px" : "100%") + ";\"><source src=\"" + HttpUtility.HtmlAttributeEncode(fileName) + "\" type=\"audio/mpeg\" /></audio>";
			// The pixel width becomes the wrapper's max-width in both modes, so a 100% player is
			// still capped at that width.
			return CenterAudioTag(audioTag, width.ToString());
		}

		/// <summary>
		/// Emits a player placeholder and a document-ready script that builds the playerVars
		/// settings (html5 mode first, then flash) and passes them to swfobject.embedSWF together
		/// with the player SWF under siteRoot.
		/// </summary>
		public string embedVideoFile(string fileName,
									string playOnLoad,
									string moduleID,
									string MediaID,
									string width,
									string height,
									string vpSkin,
									string siteRoot,
									string fixedResponsive,
									string ChameleonResponsiveImageWidth,
									string initialVolume)
		{
			if (fileName.Contains("?id=fileid="))
			{
				fileName = fileName.Substring(0,
												fileName.IndexOf(
													"?id=fileid="));
			}

			// Outside the fixed layout the width is multiplied by 100 and given a px suffix, so
			// "5" becomes "500px".
			if (fixedResponsive != "fixed")
			{
				var orig = Convert.ToInt32(width);
				orig = orig*100;
				width = orig + "px";
			}

			string embedCode = "";

			// The fixed layout uses the same negative-margin centring as embedSWFFile. Other
			// layouts get a plain div with z-index 50.
			if (fixedResponsive == "fixed")
			{
				embedCode =
					"<div class=\"lanravex-img-gallery\" style=\"position:relative; display: block; vertical-align: middle; text-align: center;" +
					"height: " + height + "px; margin-top: -" + Convert.ToInt32(height)/2 + "px; margin-left: -" +
					width + "px;\">";
			}
			else
			{
				embedCode += "<div style=\"z-index: 50;\">";
			}

			embedCode = embedCode + "<div id=\"" + moduleID + MediaID + "_Video_Player\">";
			embedCode += "The JW Media Video Player and Flash Missing or could not be loaded";
			embedCode += "</div>";
			embedCode += "</div>";
			embedCode += "<script type=\"text/javascript\">";
			embedCode += "<!--//--><![CDATA[//><!--";
			embedCode += "$(document).ready(function () {";
			embedCode += "   var playerVars = {";
			embedCode += "       modes: [";
			embedCode += "           {type: \"html5\"},";
			embedCode += "           {type: \"flash\"}";
			embedCode += "       ],";
			embedCode += "       repeat: true,";
			embedCode += "       'logo.file': '',";
			embedCode += "       events: { ";
			// When playback ends, the script seeks to 0 and pauses, so repeat leaves the video
			// stopped at its start.
			embedCode += "           onComplete: function(){ ";
			embedCode += "               jwplayer().seek(0);";
			embedCode += "               jwplayer().pause();";
			embedCode += "           }";
			embedCode += "       },";
			if (fixedResponsive == "fixed")
			{
				embedCode += "       width: \"" + width + "\",";
				// Fixed player height is 25 less than the box, so "300" gives 275.
				embedCode += "       height: \"" + (Convert.ToInt32(height) - 25) + "\",";
			}
			else
			{
				// In the responsive layout the width comes from ChameleonResponsiveImageWidth, and
				// the height follows a 16:9 ratio.
				embedCode += "       width: \"" + ChameleonResponsiveImageWidth + "\",";
				embedCode += "       aspectratio: \"16:9\",";
			}

			embedCode += "       skin: \"" + vpSkin + "\",";
			embedCode += "       controlbar: \"bottom\",";
			embedCode += "       stretching: \"uniform\",";
			embedCode += "       icons: true,";
			embedCode += "       file: \"" + fileName + "\",";
			embedCode += "       autostart: \"" + playOnLoad + "\",";
			embedCode += "       repeatplay: \"" + playOnLoad + "\",";
			// The volume is initialVolume times 2.5, so "40" gives 100 and "15" gives 37.5. A
			// non-numeric value throws.
			embedCode += "       volume: \"" + Convert.ToInt32(initialVolume)*2.5 + "\",";
			embedCode += "       mute: false";
			embedCode += "   };";
			embedCode += "   var flashParams = { allowfullscreen: \"true\", wmode: \"opaque\" };";
			embedCode += "   var flashAttributes = {};";
			embedCode += "   var flashVersion = \"9.0.115.0\";";
			if (fixedResponsive == "fixed")
			{
				// Replace("//", "/") collapses the doubled slash when siteRoot ends in "/", so "/"
				// becomes "/DesktopModules/...".
				embedCode += "    swfobject.embedSWF(\"" + (siteRoot + "/DesktopModules/LanraVexgallery/thirdparty/JW_FLASH/jwplayer.flash.swf").Replace("//", "/") + "\", \"" + moduleID + MediaID + "\", \"" + width + "\", \"" + height + "\", flashVersion, false, playerVars, flashParams, flashAttributes);";
			}
			else
			{
				// The responsive layout fills its container at 100% by 100%.
				embedCode += "    swfobject.embedSWF(\"" + (siteRoot + "/DesktopModules/LanraVexgallery/thirdparty/JW_FLASH/jwplayer.flash.swf").Replace("//", "/") + "\", \"" + moduleID + MediaID + "\", \"100%\", \"100%\", flashVersion, false, playerVars, flashParams, flashAttributes);";
			}
			embedCode += "});";
			embedCode += "    //--><!]]>";
			embedCode += "</script>";
			return embedCode;
		}

		/// <summary>
		/// For "Flow" items, returns the text after the first "width=" up to the next double quote,
		/// so width=640" height=360 gives 640. Other types give "".
		/// </summary>
		protected string GetFlowVideoWidth(object vidType, object embedCode)
		{
			string videoWidth = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				videoWidth = myEmbedCode.Substring(myEmbedCode.IndexOf("width=")+6);
				if (videoWidth.Contains("\""))
				{
					videoWidth = videoWidth.Substring(0, videoWidth.IndexOf("\""));
				}
			}
			return (videoWidth);
		}

		/// <summary>
		/// Returns everything after "height=" to the end, with no quote trimming, so it expects
		/// height to come last, as in "...height=360".
		/// </summary>
		protected string GetFlowVideoHeight(object vidType, object embedCode)
		{
			string videoHeight = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				videoHeight = myEmbedCode.Substring(myEmbedCode.IndexOf("height=") + 7);
			}
			return (videoHeight);
		}

		/// <summary>
		/// For "Flow" items, fills the {DATA} and {MOV} placeholders with "data" and "movie". Other
		/// types give "".
		/// </summary>
		protected string RepVidNames(object vidType, object embedCode)
		{
			string newvidsettings = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				newvidsettings = myEmbedCode.Replace("{DATA}", "data");
				newvidsettings = newvidsettings.Replace("{MOV}", "movie");
			}
			return (newvidsettings);
		}

		/// <summary>
		/// Reads the width the same way as GetFlowVideoWidth. RepNames depends on it.
		/// </summary>
		protected string GetVideoWidth(object vidType, object embedCode)
		{
			string videoWidth = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				videoWidth = myEmbedCode.Substring(myEmbedCode.IndexOf("width=") +6);
				if (videoWidth.Contains("\""))
				{
					videoWidth = videoWidth.Substring(0, videoWidth.IndexOf("\""));
				}
			}
			return (videoWidth);
		}

		protected string GetVideoHeight(object vidType, object embedCode)
		{
			string videoHeight = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				videoHeight = myEmbedCode.Substring(myEmbedCode.IndexOf("height=") +7);
			}
			return (videoHeight);
		}

		/// <summary>
		/// Returns the "Flow" height minus 25, so "360" gives "335". Int32.Parse throws if anything
		/// follows the number.
		/// </summary>
		protected string GetVideoHeight2(object vidType, object embedCode)
		{
			string videoHeight = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			if (videoFileType == "Flow")
			{
				videoHeight = myEmbedCode.Substring(myEmbedCode.IndexOf("height=") + 7);
				videoHeight = (Int32.Parse(videoHeight) - 25).ToString();
			}
			return (videoHeight);
		}

		/// <summary>
		/// Builds a query string with padded dimensions for "Flow" items: the standard layout adds
		/// 10 and 30, others add 2 and 5. For example, 640x360 standard gives
		/// ?width=650&amp;height=390. Other types give "".
		/// </summary>
		protected string RepNames(object vidType, object embedCode, bool isStandard)
		{
			string NewEmbedCode = "";
			var videoFileType = vidType.ToString();
			var myEmbedCode = embedCode.ToString();
			var height = GetVideoHeight(vidType, embedCode);
			var width = GetVideoWidth(vidType, embedCode);
			if (videoFileType == "Flow")
			{
				var iWidth = int.Parse(width);
				var iHeight = int.Parse(height);
				if (isStandard)
				{
					iWidth += 10;
					iHeight += 30;
				}
				else
				{
					iWidth += 2;
					iHeight += 5;
				}
				NewEmbedCode = "?width=" + iWidth + "&height=" + iHeight;
			}
			return (NewEmbedCode);
		}

		/// <summary>
		/// Appends videosettings to the URL. When the URL already has '?', every '?' in the
		/// settings becomes '&amp;'.
		/// </summary>
		public string FixVimeo(object objUrl, string videosettings)
		{
			if (objUrl.ToString().Contains("?"))
			{
				videosettings = videosettings.Replace('?', '&');
			}
			var videourl = objUrl.ToString() + videosettings;
			// Both ?autoplay=1 and &autoplay=1 are removed, but only when the ?autoplay=1 form is
			// present.
			if (videourl.Contains("?autoplay=1"))
			{
				videourl = videourl.Replace("?autoplay=1", "");
				videourl = videourl.Replace("&autoplay=1", "");
			}
			if (videourl.ToLower().Contains("www.youtu"))
			{
				var tempurl = objUrl.ToString().Replace("watch?v=", "v/");

				videourl = tempurl;
			}
			else if (videourl.ToLower().Contains("embed/watch?v="))
			{
				// Rebuilds from the original URL plus the '&'-converted settings, so any autoplay
				// removal above is undone.
				var Webaddr = objUrl.ToString();
				if (videourl.Contains("?"))
				{
					Webaddr = Webaddr + videosettings;
				}
				else
				{
					Webaddr = (Webaddr) + "?" + videosettings;
				}
				videourl = Webaddr;
			}
			return (videourl);
		}

		/// <summary>
		/// HTML-decodes the embed code, then returns the quoted width and height values as a query
		/// fragment. For example, width="640" height="360" gives &amp;width=640&amp;height=360.
		/// This requires HttpContext.Current.
		/// </summary>
		public string GetLightBoxSize(object info, object embedCode)
		{
			string tStr = "";

			var objType = info.ToString();

			var htmlSTR = HttpContext.Current.Server.HtmlDecode(embedCode.ToString());

			if (info != DBNull.Value && info != null && objType == "SWF" && htmlSTR.Contains("width=") && htmlSTR.Contains("height="))
			{
				// The offset of 7 skips "width=" and its opening quote. The value runs to the next
				// quote.
				htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("width=") + 7);
				var tWidth = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));
				// Height is searched only after the width value, so it must follow width in the
				// markup.
				htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("height=") + 8);
				var tHeight = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));
				tStr = "&width=" + tWidth + "&height=" + tHeight;
			}
			else if (info != DBNull.Value && info != null && objType == "FLV" && htmlSTR.Contains("width=") && htmlSTR.Contains("height="))
			{
				htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("width=") + 7);
				var fWidth = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));
				htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("height=") + 8);
				var fHeight = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));
				tStr = "&width=" + fWidth + "&height=" + fHeight;
			}
			else
			{
				// Any other type tries the same parsing, and any exception, such as a missing
				// quote, yields "".
				try
				{
					htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("width=") + 7);
					var aWidth = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));

					htmlSTR = htmlSTR.Substring(htmlSTR.IndexOf("height=") + 8);
					var aHeight = htmlSTR.Substring(0, htmlSTR.IndexOf('\"'));
					tStr = "&width=" + aWidth + "&height=" + aHeight;
				}
				catch (Exception)
				{
					tStr = "";
				}
			}
			return (tStr);
		}
	}
}
