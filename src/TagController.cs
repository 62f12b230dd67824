/*
 * Exposes tag operations as static methods. Each passes its arguments unchanged to a matching
 * TagDataDB method and returns that method's result, if any, with no checks, caching or error
 * handling of its own.
 */
using LanraVex.Modules.LanraVexGallery.Models;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace LanraVex.Modules.LanraVexGallery
{
    public static class TagController
    {


        public static int InsertTag(Tag tag)
        {

            return TagDataDB.Insert(tag);
        }

        public static void AddTagToMedia(int tagId ,int mediaId)
        {
            TagDataDB.AddTagToMedia(tagId, mediaId);
        }

        public static List<Tag> SearchTags(int portalId, string searcTerm)
        {
            return TagDataDB.SearchTags(portalId, searcTerm);
        }

        public static void DeleteAllMediaTags(int mediaId)
        {
            TagDataDB.DeleteAllMediaTags(mediaId);
        }

        public static void DeleteUnsuedTags()
        {
            TagDataDB.DeleteUnsuedTags();
        }
    }

}
