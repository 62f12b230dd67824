/*
 * Holds one tag as a serializable set of auto-properties: id, portal id, name and the date it was
 * added.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery.Models
{
    /// <summary>
    /// Summary description for Tag
    /// </summary>
    [Serializable]
    public class Tag
    {
        public int TagId { get; set; }
        public int PortalId { get; set; }
        public string Name { get; set; }
        public DateTime DateAdded { get; set; }

        public Tag()
        {
        }
    }
}
