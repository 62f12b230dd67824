/*
 * Extends Tag with a link and a count, kept serializable; they start as null and zero.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery.Models
{
    /// <summary>
    /// Summary description for TagView
    /// </summary>
    [Serializable]
    public class TagView : Tag
    {
        public string TagLink { get; set; }
        public int TagCount { get; set; }
        public TagView()
        {
        }
    }
}
