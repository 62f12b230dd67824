/*
 * Duplicates a gallery media item into another gallery and category. It loads the item's record,
 * copies its files into the target folder under the portal home directory, inserts a new media row
 * that points at the copies, copies the item's localized content to that row, and then regenerates
 * thumbnails for it. Locally stored images, slides and web images have both the main file and the
 * thumbnail copied. Any other item keeps its original FileName and only its thumbnail is copied.
 * Target folders follow the pattern Gallery/{category}/{gallery}/ below the home directory.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using DotNetNuke.Data;
using System.IO;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Localization;
using DotNetNuke.Common.Utilities;
using Argotic.Syndication;
using ImageProcessor;
using ImageProcessor.Plugins.WebP;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using ExifLib;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Host;
using System.IO.Compression;
using Newtonsoft.Json;
using System.Web.Hosting;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// Static helpers that work on gallery media files on disk and their database records together.
    /// </summary>
    public class MediaController
    {
        #region "Media methods"

        /// <summary>
        /// Copies the media.
        /// </summary>
        /// <param name="portalSettings">The portal settings.</param>
        /// <param name="ModuleId">The module id.</param>
        /// <param name="UserId">The user id.</param>
        /// <param name="ModulePath">The module path.</param>
        /// <param name="PictureID">The picture ID.</param>
        /// <param name="galleryIDToCopyTo">The gallery ID to copy to.</param>
        /// <param name="categoryIDToCopyTo">The category ID to copy to.</param>
        public static void CopyMedia( DotNetNuke.Entities.Portals.PortalSettings portalSettings, int ModuleId, int UserId, string ModulePath, int PictureID, int galleryIDToCopyTo, int categoryIDToCopyTo )
        {
            string filename = string.Empty;
            // Id of the inserted copy; both branches set it before thumbnail generation needs it.
            int newMediaId = 0;
            GalleryMedia media = DataAcess.LoadSingleMediaWithInfo( PictureID, "" );
            if ( !media.FileName.Contains( "http://" ) && ( media.MediaType == "image" || media.MediaType == "slide" || media.MediaType == "web_image" ) )
            {
                string source = media.FileName;
                // Stored URLs may carry a query string, which would otherwise end up in MapPath
                // and the file name; for example ".../Gallery/3/7/a.jpg?v=2" becomes
                // ".../Gallery/3/7/a.jpg".
                if ( source.Contains( "?" ) )
                {
                    source = source.Substring( 0, source.IndexOf( "?" ) );
                }
                string filename_only = Path.GetFileName(source);
                string destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName( filename_only );
                // Renaming happens whenever a file of that name is already in the target folder
                // (the source itself when copying into the same gallery), so no file is overwritten.
                if ( File.Exists( HostingEnvironment.MapPath( destination ) ) )
                {
                    int counter = 1;
                    string filename_without_ext = Path.GetFileNameWithoutExtension( filename_only );
                    string ext = Path.GetExtension( filename_only );
                    // The loop starts from the original name, which is known to exist, so the
                    // first pass always appends a number. With photo.jpg and photo1.jpg present it
                    // tries photo1.jpg and then settles on photo2.jpg, because the counter is
                    // added to the bare name and not to the previous try.
                    while ( File.Exists( HostingEnvironment.MapPath( portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + filename_only ) ) )
                    {
                        filename_only = filename_without_ext + ( counter ).ToString() + ext;
                        counter++;
                    }
                    destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(filename_only);
                }
                // The destination was checked as free just before, so the overwrite flag does not
                // replace an existing gallery file.
                File.Copy( HostingEnvironment.MapPath( source ),HostingEnvironment.MapPath( destination ),true);
                // The size stored with the new record is read from the source, which has the same
                // length as the copy.
                System.IO.FileInfo fi = new System.IO.FileInfo( HostingEnvironment.MapPath( source ) );

                // The thumbnail goes through the same query stripping and collision renaming
                // independently, so the main file and the thumbnail may get different numeric
                // suffixes.
                source = media.ThumbUrl;
                if ( source.Contains( "?" ) )
                {
                    source = source.Substring( 0, source.IndexOf( "?" ) );
                }
                string thumb_filename_only = Path.GetFileName(source);
                string thumb_destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName( thumb_filename_only );
                if ( File.Exists( HostingEnvironment.MapPath( thumb_destination ) ) )
                {
                    int counter = 1;
                    string thumb_filename_without_ext = Path.GetFileNameWithoutExtension( thumb_filename_only );
                    string thumb_ext = Path.GetExtension( thumb_filename_only );
                    while ( File.Exists( HostingEnvironment.MapPath( portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + thumb_filename_only ) ) )
                    {
                        thumb_filename_only = thumb_filename_without_ext + ( counter ).ToString() + thumb_ext;
                        counter++;
                    }
                    thumb_destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(thumb_filename_only);
                }
                File.Copy( HostingEnvironment.MapPath( source ), HostingEnvironment.MapPath( thumb_destination ), true );
                // The new record references the copied paths and keeps the source's title,
                // description, EXIF, GPS and subtitle. Its extension is looked up from the source
                // record by PictureID, and the current time is its timestamp.
                newMediaId = DataAcess.InsertImage( portalSettings.PortalId, ModuleId, UserId, galleryIDToCopyTo, categoryIDToCopyTo, media.Title, media.Description, destination, thumb_destination, media.MediaType, media.ViewerThumb, media.ShortEmbedUrl, media.Info, DataAcess.SelectFileExtension( PictureID ), media.MediaLink, "True", "", "", null, fi.Length, media.ExifMetaData, (float)media.GPSLatitude, (float)media.GPSLongitude, media.Subtitle, DateTime.Now );
                DataAcess.CopyMediaContentLocalization( PictureID, newMediaId );
                // Thumbnails for an image are generated from its full-size copy; slides and web
                // images use their copied thumbnail as the source instead.
                if ( media.MediaType == "image" )
                {
                    filename = destination;
                }
                else
                {
                    filename = thumb_destination;
                }
            }
            else
            {
                // Remote or non-image items: only the thumbnail is copied, and the new record
                // keeps the original FileName with a stored size of 0.
                string source = media.ThumbUrl;
                if ( source.Contains( "?" ) )
                {
                    source = source.Substring( 0, source.IndexOf( "?" ) );
                }
                string thumb_filename_only = Path.GetFileName(source);
                string thumb_destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName( thumb_filename_only );
                if ( File.Exists( HostingEnvironment.MapPath( thumb_destination ) ) )
                {
                    int counter = 1;
                    string thumb_filename_without_ext = Path.GetFileNameWithoutExtension( thumb_filename_only );
                    string thumb_ext = Path.GetExtension( thumb_filename_only );
                    while ( File.Exists( HostingEnvironment.MapPath( portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + thumb_filename_only ) ) )
                    {
                        thumb_filename_only = thumb_filename_without_ext + ( counter ).ToString() + thumb_ext;
                        counter++;
                    }
                    thumb_destination = portalSettings.HomeDirectory + "Gallery/" + categoryIDToCopyTo + "/" + galleryIDToCopyTo + "/" + Path.GetFileName(thumb_filename_only);
                }
                File.Copy( HostingEnvironment.MapPath( source ), HostingEnvironment.MapPath( thumb_destination ), true );
                newMediaId = DataAcess.InsertImage( portalSettings.PortalId, ModuleId, UserId, galleryIDToCopyTo, categoryIDToCopyTo, media.Title, media.Description, media.FileName, thumb_destination, media.MediaType, media.ViewerThumb, media.ShortEmbedUrl, media.Info, DataAcess.SelectFileExtension( PictureID ), media.MediaLink, "True", "", "", null, 0, media.ExifMetaData, (float)media.GPSLatitude, (float)media.GPSLongitude, media.Subtitle, DateTime.Now );
                DataAcess.CopyMediaContentLocalization( PictureID, newMediaId );
                filename = thumb_destination;
            }
            string fileMd5 = "";
            string ViewerThumbnailMd5 = "";
            string thumbnailMd5 = "";
            // Must run after the insert because it needs the new media id and the gallery to write
            // thumbnails for.
            ImageCreation.GenerateAllThumbsForImage( portalSettings.PortalId, ModulePath, galleryIDToCopyTo, newMediaId, filename, out fileMd5, out thumbnailMd5,out ViewerThumbnailMd5 );
        }
        #endregion
    }
}
