/*
 * Carries the data of one media item as plain properties, each reading and writing its own private
 * field with no checks, conversion or change notice. The constructor sets only Title, Description,
 * ShortEmbedUrl and Info to empty strings. Every other string starts as null, numeric fields start
 * at zero and DateUploaded starts at DateTime.MinValue, so readers should expect those defaults on
 * an item whose fields were never filled.
 */
using System;

namespace LanraVex.Modules.LanraVexGallery 
{
	/// <summary>
	/// Summary description for MediaData.
	/// </summary>
	public class MediaData
	{

		private string m_Title;
		private string m_Description;
		private string m_ShortEmbedUrl;
		private string m_Info;
		private int m_PictureID;
		private int m_PortalID;
		private int m_ModuleID;
		private int m_UserID;
		private int m_GalleryID;
		private int m_CategoryID;
		private string m_FileName;
		private string m_ThumbUrl;
		private int m_Position;
		private string m_MediaType;
		private string m_ViewerThumb;
		private string m_FileExtension;
		private string m_ImageUrl;
		private string m_ShowMedia;
		private string m_GallerificThumb;
		/// <summary>
		/// Approval is kept as text rather than a bool, and the class puts no limit on which
		/// strings it holds.
		/// </summary>
		private string m_MediaApproved;
		/// <summary>
		/// Left unset, this stays DateTime.MinValue, which a caller has to tell apart from a real
		/// upload time.
		/// </summary>
		private DateTime m_DateUploaded;
		private string m_StartupImage;
		private string m_HiResVersion;
		private int m_JournalId;
		private int m_RatingCount;
		/// <summary>
		/// Held as decimal, so fractional values like 4.5 are stored exactly, unlike the double GPS
		/// fields.
		/// </summary>
		private decimal m_RatingValue;
		private int m_NumberOfViews;
		private int m_NumberOfLikes;
		private int m_NumberOfDownloads;
		/// <summary>
		/// A long, so values above int.MaxValue (2,147,483,647) still fit.
		/// </summary>
		private long m_FileSize;
		private string m_ExifData;
		/// <summary>
		/// Both coordinates default to 0 when never set, and the class does not tell that apart
		/// from a real coordinate of 0.
		/// </summary>
		private double m_GPSLatitude;
		private double m_GPSLongitude;
		private int m_VideoDuration;
		private string m_Subtitle;
		private string m_ImageAbsolutePath;
		private string m_ThumbnailAbsolutePath;
		private string m_HiResAbsolutePath;

		public int PictureID 
		{
			get{ return m_PictureID; }
			set{ m_PictureID = value; }
		}
		public int PortalID 
		{
			get{ return m_PortalID; }
			set{ m_PortalID = value; }
		}
		public int ModuleID 
		{
			get{ return m_ModuleID; }
			set{ m_ModuleID = value; }
		}
		public int UserID 
		{
			get{ return m_UserID; }
			set{ m_UserID = value; }
		}
		public int GalleryID 
		{
			get{ return m_GalleryID; }
			set{ m_GalleryID = value; }
		}
		public int CategoryID 
		{
			get{ return m_CategoryID; }
			set{ m_CategoryID = value; }
		}
		/// <summary>
		/// Starts empty, so GetAlt falls back to MediaType, and the setter also accepts null, which
		/// GetAlt treats the same as empty. A title with double quotes comes out with single quotes
		/// in the alt text.
		/// </summary>
		public string Title 
		{
			get{ return m_Title; }
			set{ m_Title = value; }
		}
		public string Description 
		{
			get{ return m_Description; }
			set{ m_Description = value; }
		}
		public string FileName 
		{
			get{ return m_FileName; }
			set{ m_FileName = value; }
		}
		public string ThumbUrl 
		{
			get{ return m_ThumbUrl; }
			set{ m_ThumbUrl = value; }
		}
		public int Position 
		{
			get{ return m_Position; }
			set{ m_Position = value; }
		}
		/// <summary>
		/// This is also GetAlt's fallback alt text, lowercased with the invariant culture, so
		/// "Image" gives "image".
		/// </summary>
		public string MediaType 
		{
      get { return m_MediaType; }
			set{ m_MediaType = value; }
		}
    public string ShortEmbedUrl
    {
      get { return m_ShortEmbedUrl; }
      set { m_ShortEmbedUrl = value; }
    }
		public string ViewerThumb 
		{
			get{ return m_ViewerThumb; }
			set{ m_ViewerThumb = value; }
		}
    public string Info
    {
      get { return m_Info; }
      set { m_Info = value; }
    }
		public string FileExtension 
		{
			get{ return m_FileExtension; }
			set{ m_FileExtension = value; }
		}

		public string ImageUrl 
		{
			get{ return m_ImageUrl; }
			set{ m_ImageUrl = value; }
		}
		public string ShowMedia 
		{
			get{ return m_ShowMedia; }
			set{ m_ShowMedia = value; }
		}
		public string GallerificThumb 
		{
			get{ return m_GallerificThumb; }
			set{ m_GallerificThumb = value; }
		}
		public string MediaApproved 
		{
			get{ return m_MediaApproved; }
			set{ m_MediaApproved = value; }
		}
		public DateTime DateUploaded 
		{
			get{ return m_DateUploaded; }
			set{ m_DateUploaded = value; }
		}
		public string StartupImage 
		{
			get{ return m_StartupImage; }
			set{ m_StartupImage = value; }
		}
		public string HiResVersion 
		{
			get{ return m_HiResVersion; }
			set{ m_HiResVersion = value; }
		}
		public int JournalId 
		{
			get{ return m_JournalId; }
			set{ m_JournalId = value; }
		}
		public int RatingCount 
		{
			get{ return m_RatingCount; }
			set{ m_RatingCount = value; }
		}
		public decimal RatingValue 
		{
			get{ return m_RatingValue; }
			set{ m_RatingValue = value; }
		}
		public int NumberOfViews 
		{
			get{ return m_NumberOfViews; }
			set{ m_NumberOfViews = value; }
		}
		public int NumberOfLikes 
		{
			get{ return m_NumberOfLikes; }
			set{ m_NumberOfLikes = value; }
		}
		public int NumberOfDownloads 
		{
			get{ return m_NumberOfDownloads; }
			set{ m_NumberOfDownloads = value; }
		}
		public long FileSize 
		{
			get{ return m_FileSize; }
			set{ m_FileSize = value; }
		}
		public string ExifData 
		{
			get{ return m_ExifData; }
			set{ m_ExifData = value; }
		}
		public double GPSLatitude 
		{
			get{ return m_GPSLatitude; }
			set{ m_GPSLatitude = value; }
		}
		public double GPSLongitude 
		{
			get{ return m_GPSLongitude; }
			set{ m_GPSLongitude = value; }
		}
		public int VideoDuration 
		{
			get{ return m_VideoDuration; }
			set{ m_VideoDuration = value; }
		}
    public string Subtitle
    {
      get { return m_Subtitle; }
      set { m_Subtitle = value; }
    }

		/// <summary>
		/// The three absolute-path properties are independent of ImageUrl, ThumbUrl and
		/// HiResVersion, so setting one does not update the other.
		/// </summary>
		public string ImageAbsolutePath
		{
			get { return m_ImageAbsolutePath; }
			set { m_ImageAbsolutePath = value; }
		}

		public string ThumbnailAbsolutePath
		{
			get { return m_ThumbnailAbsolutePath; }
			set { m_ThumbnailAbsolutePath = value; }
		}

		public string HiResAbsolutePath
		{
			get { return m_HiResAbsolutePath; }
			set { m_HiResAbsolutePath = value; }
		}

    /// <summary>
    /// Only these four strings get a non-null start, so callers that read any other string property
    /// must allow for null.
    /// </summary>
    public MediaData()
    {
      m_Title = string.Empty;
      m_Description = string.Empty;
      m_ShortEmbedUrl = string.Empty;
      m_Info = string.Empty;
    }
  
  }
}
