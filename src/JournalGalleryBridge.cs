/*
 * Plain holder for one portal's enabled flag, journal and user-gallery category ids, and last
 * check time.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    public class JournalGalleryBridge
    {
        public int PortalID;
        public int JournalCategoryID;
        public bool Enabled;
        public DateTime? LastCheck;
        public int UserGalleriesCategoryID;

        public JournalGalleryBridge()
        {
            // PortalID starts at -1 rather than 0, and LastCheck stays null until a check time is
            // set.
            PortalID = -1;
            LastCheck = null;
        }
    }
}
