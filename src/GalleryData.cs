/*
 * Plain data holder for one gallery: its id, category and user ids, name and description,
 * position, view count, two all-users flags, creation, modification, publish and expire dates, and
 * active and approved flags.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Every property is a plain pass-through to its backing field with no checks, so any
    /// combination of values, such as an ExpireDate earlier than PublishDate, is accepted as set.
    /// </summary>
    public class GalleryData
    {
        /// <summary>
        /// Fields start at type defaults until set: 0 for the ids, position and view count, null
        /// for the strings, false for the flags.
        /// </summary>
        int _galleryid;
        int _categoryid;
        string _galleryname;
        string _gallerydescription;
        int _position;
        /// <summary>
        /// Unset dates read as DateTime.MinValue, not null, so callers cannot tell an unset date
        /// from that value.
        /// </summary>
        DateTime _datecreated;
        DateTime _datelastmodified;
        int _userid;
        int _numberofviews;
        bool _allusersview;
        bool _allusersedit;
        DateTime _publishdate;
        DateTime _expiredate;
        bool _active;
        bool _approved;

        /// <summary>
        /// A GalleryID of 0 is also what an object never assigned an id reports.
        /// </summary>
        public int GalleryID
        {
            get { return _galleryid; }
            set { _galleryid = value; }
        }
        public int CategoryID
        {
            get { return _categoryid; }
            set { _categoryid = value; }
        }
        public string GalleryName
        {
            get { return _galleryname; }
            set { _galleryname = value; }
        }
        public string GalleryDescription
        {
            get { return _gallerydescription; }
            set { _gallerydescription = value; }
        }
        public int Position
        {
            get { return _position; }
            set { _position = value; }
        }
        public DateTime DateCreated
        {
            get { return _datecreated; }
            set { _datecreated = value; }
        }
        public DateTime DateLastModified
        {
            get { return _datelastmodified; }
            set { _datelastmodified = value; }
        }
        public int UserID
        {
            get { return _userid; }
            set { _userid = value; }
        }
        public int NumberOfViews
        {
            get { return _numberofviews; }
            set { _numberofviews = value; }
        }
        public bool AllUsersView
        {
            get { return _allusersview; }
            set { _allusersview = value; }
        }
        public bool AllUsersEdit
        {
            get { return _allusersedit; }
            set { _allusersedit = value; }
        }
        public DateTime PublishDate
        {
            get { return _publishdate; }
            set { _publishdate = value; }
        }
        public DateTime ExpireDate
        {
            get { return _expiredate; }
            set { _expiredate = value; }
        }
        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public bool Approved
        {
            get { return _approved; }
            set { _approved = value; }
        }




    }
}
