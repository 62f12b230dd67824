/*
 * Carries one set of gallery settings as a mutable property bag: module and portal ids, a
 * community-mode flag, auto-resize dimensions, journal-posting flags, and target tab and module
 * ids. Every property reads and writes its own backing field with no validation, so callers may
 * store any int, including zero or negative values.
 */
namespace LanraVex.Modules.LanraVexGallery
{
    public class GalleryModuleSettings
    {
        private int miModuleID;
        private int miPortalID;
        private bool mbEnableCommunityMode;

        /// <summary>
        /// ResizeWidth and ResizeHeight are stored separately from EnableAutoResize, so turning the
        /// flag off keeps the dimensions, and they apply again when it is turned back on.
        /// </summary>
        private bool mbEnableAutoResize;
        private int miResizeWidth;
        private int miResizeHeight;

        private bool mbEnablePostingToJournal;
        private bool mbAutoJournalPost;

        private int miTabToOpenDetails;
        private int miModuleToOpenDetails;
        private int miModuleToOpenGroupDetails;

        public int ModuleID
        {
            get { return miModuleID; }
            set { miModuleID = value; }
        }
        public int PortalID
        {
            get { return miPortalID; }
            set { miPortalID = value; }
        }
        public bool EnableCommunityMode
        {
            get { return mbEnableCommunityMode; }
            set { mbEnableCommunityMode = value; }
        }
        public bool EnableAutoResize
        {
            get { return mbEnableAutoResize; }
            set { mbEnableAutoResize = value; }
        }
        public int ResizeWidth
        {
            get { return miResizeWidth; }
            set { miResizeWidth = value; }
        }
        public int ResizeHeight
        {
            get { return miResizeHeight; }
            set { miResizeHeight = value; }
        }
        public bool EnablePostingToJournal
        {
            get { return mbEnablePostingToJournal; }
            set { mbEnablePostingToJournal = value; }
        }
        public bool AutoJournalPost
        {
            get { return mbAutoJournalPost; }
            set { mbAutoJournalPost = value; }
        }
        public int TabToOpenDetails
        {
            get { return miTabToOpenDetails; }
            set { miTabToOpenDetails = value; }
        }
        public int ModuleToOpenDetails
        {
            get { return miModuleToOpenDetails; }
            set { miModuleToOpenDetails = value; }
        }
        public int ModuleToOpenGroupDetails
        {
            get { return miModuleToOpenGroupDetails; }
            set { miModuleToOpenGroupDetails = value; }
        }

        /// <summary>
        /// Only the resize size gets a non-default starting value, 800 by 600. Every other int
        /// starts at 0 and every bool at false, so a new instance has auto-resize, community mode
        /// and journal posting all off.
        /// </summary>
        public GalleryModuleSettings() 
        {
            this.miResizeWidth = 800;
            this.miResizeHeight = 600;
        }
    }
}
