/*
 * Builds alt text: the title with double quotes made single, or else the media type in lower case.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery.Common
{
    public class MediaMethods
    {

	    public static string GetAlt(string title, string mediaType)
		{
				if (!string.IsNullOrEmpty(title))
				{
            return title.Replace("\"","'");
				}
				else
				{
				    return mediaType.ToLowerInvariant();
				}
		}


    }
}
