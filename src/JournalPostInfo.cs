namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The arguments of JournalControler.PostImageInfoToJournal for one uploaded item: returned by
    /// the uploader (returnJournal=vid) and posted back, as a JSON list, to PostJournalInfo.
    /// </summary>
    public class JournalPostInfo
    {
        public int PortalId { get; set; }
        public int ModuleId { get; set; }
        public int TabId { get; set; }
        public int UserId { get; set; }
        public int ModuleToOpenDetails { get; set; }
        public int ModuleToOpenGroupDetails { get; set; }
        public int numberOfMedia { get; set; }
        public string JournalImageLink { get; set; }
        public int GroupID { get; set; }
        public int MediaID { get; set; }
        public int GalleryID { get; set; }
        public string GalleryName { get; set; }
        public bool IsGravity { get; set; }
    }
}
