/*
 * Reads and writes the gallery's localization rows, its install-settings rows and a few host
 * tables through ADO.NET. Each public static method gets its own connection from
 * ConnectionManager.GetDBConnection and usually runs one parameterized SQL statement or scalar
 * function call. Every table and function name is prefixed with
 * ConnectionManager.GetObjectQualifier(), so the queries address objects under the configured
 * qualifier. Only the gallery title and description lookup uses the cache; every other method
 * reads the database on each call. Upserts are IF EXISTS ... UPDATE ... ELSE INSERT batches, and
 * the copy methods duplicate a source ID's localization rows under a target ID with one INSERT ...
 * SELECT.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DotNetNuke.Common.Utilities;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// This class implements methods that communicate with the Data Access Layer (DAL)
    /// </summary>
    public partial class DataAcess
    {
      

        /// <summary>
        /// Select localized Gallery title and description
        /// </summary>
        /// <param name="GalleryID">GalleryID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        ///<param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a DataSet that contains the localized GalleryTitle, GalleryDescription and GalleryId
        ///</returns>       
        public static DataSet SelectLocalizedGalleryTitleDescription(int PortalID, int GalleryID, string LocaleCode)
        {
            // The key combines all three arguments. For example, PortalID 0, GalleryID 5 and
            // LocaleCode "en-US" give "ct_localizedgallerytitledescription0-5-en-US". PortalID
            // only separates cache entries: the query below does not filter on it, so two portals
            // asking for the same gallery and locale read the same rows but cache them under
            // different keys.
            String CacheKey = String.Format("ct_localizedgallerytitledescription{0}-{1}-{2}", PortalID, GalleryID, LocaleCode);
            DataSet dataSet = (DataSet)DataCache.GetCache(CacheKey);
            // A cache hit returns the stored set at once, with no database round trip.
            if (dataSet != null) { return dataSet; }

            // A new set is built on each miss, so the set filled below is the one that gets cached
            // under this key.
            dataSet = new DataSet();

            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Rows are matched on GalleryID and LocaleCode only, and every matching row is
                // returned.
                SqlCommand cmd = new SqlCommand(
                    "select " +
                    objQual + "LanraVexGalleryLocalization.GalleryTitle, " +
                    objQual + "LanraVexGalleryLocalization.GalleryDescription, " +
                    objQual + "LanraVexGalleryLocalization.GalleryID " +
                    "from " + objQual + "LanraVexGalleryLocalization " +
                    "where " +
                    objQual + "LanraVexGalleryLocalization.GalleryID = @GalleryID " +
                    "AND " + objQual + "LanraVexGalleryLocalization.LocaleCode = @LocaleCode",
                    con);

                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                // The locale code is sent as nvarchar of length 20, the same size the picture
                // methods below use for their LocaleCode parameter.
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Results land in a table named "MediaLocalizedContent", the same table name that
                // GetMediaContentLocalization and GetMediaLocalizedLanguages use for picture rows.
                da.Fill(dataSet, "MediaLocalizedContent");
                // The set is cached only when the query found rows. An empty result is not cached,
                // so later calls query again and see rows added since.
                if (dataSet.Tables.Contains("MediaLocalizedContent") && dataSet.Tables["MediaLocalizedContent"].Rows.Count > 0)
                {
                    CacheController.SetCache(CacheKey, dataSet);
                }
            }
            return dataSet;
        }

        /// <summary>
        /// Copies the gallery Localization from one gallery to another.
        /// </summary>
        /// <param name="GalleryIDToCopyFrom">GalleryID to copy from</param>
        /// <param name="GalleryIDToCopyTo">GalleryID to copy to</param>
        public static void CopyGalleryLocalization(int GalleryIDToCopyFrom, int GalleryIDToCopyTo)
        {
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Every source row is inserted again with GalleryID replaced by the target ID, and
                // its locale code, title and description are kept. Rows already under the target
                // are neither checked nor removed, so a locale the target already has gets a
                // second row unless the table rejects it.
                SqlCommand cmd = new SqlCommand(
                    "insert into " + objQual + "LanraVexGalleryLocalization (GalleryID,LocaleCode,GalleryTitle,GalleryDescription) " +
                    "select @GalleryIDToCopyTo,LocaleCode,GalleryTitle,GalleryDescription " +
                    "from " + objQual + "LanraVexGalleryLocalization " +
                    "where " +
                    objQual + "LanraVexGalleryLocalization.GalleryID = @GalleryIDToCopyFrom",
                    con);

                cmd.Parameters.Add("@GalleryIDToCopyFrom", SqlDbType.Int).Value = GalleryIDToCopyFrom;
                cmd.Parameters.Add("@GalleryIDToCopyTo", SqlDbType.Int).Value = GalleryIDToCopyTo;
                // ExecuteNonQuery requires an open connection, so this relies on GetDBConnection
                // returning one that is already opened. The same holds for every ExecuteNonQuery,
                // ExecuteScalar and ExecuteReader call below; SqlDataAdapter.Fill can open a
                // closed connection itself.
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Insert or update media content data
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="LocaleString">Localestring</param>
        /// <param name="Title">Title</param>
        /// <param name="Subtitle">Subtitle</param>
        /// <param name="Description">Description</param>
        /// <param name="MediaUrl">MediaUrl</param>
        /// <param name="FileName">FileName</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a value that indicates the outcome of the update operation.
        ///</returns>       
        public static Int32 InsertUpdateMediaContentLocalization(int PictureID, string LocaleCode, string LocaleString, string Title, string Subtitle, string Description, string MediaUrl, string FileName, int PortalID)
        {
            Int32 result = 0;

            string objQual = ConnectionManager.GetObjectQualifier();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Both the existence test and the update match on PictureID and LocaleCode only,
                // while the insert also writes PortalID. The update branch changes LocaleString,
                // Title, Subtitle and Description but leaves MediaUrl, FileName and PortalID as
                // they were first inserted, so those three are set only when the row is created.
                SqlCommand cmd = new SqlCommand(
                    "if exists ( select * from " + objQual + "LanraVexGalleryPicturesLocalization where PictureID = @PictureID AND LocaleCode = @LocaleCode )" +
                    "update " + objQual + "LanraVexGalleryPicturesLocalization set LocaleString = @LocaleString , Title = @Title, Subtitle = @Subtitle, Description = @Description where " + objQual + "LanraVexGalleryPicturesLocalization.PictureID = @PictureID AND " + objQual + "LanraVexGalleryPicturesLocalization.LocaleCode = @LocaleCode  " +
                    "else " +
                    "insert into " + objQual + "LanraVexGalleryPicturesLocalization (PictureID,LocaleCode,LocaleString,Title,Subtitle,Description,MediaUrl,FileName,PortalID)" +
                    " values (@PictureID,@LocaleCode,@LocaleString,@Title,@Subtitle,@Description,@MediaUrl,@FileName,@PortalID)",
                    con);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 150).Value = Title;
                cmd.Parameters.Add("@SubTitle", SqlDbType.NVarChar, 2000).Value = Subtitle;
                // A size of -1 maps to nvarchar(max), so the description parameter has no fixed
                // length.
                cmd.Parameters.Add("@Description", SqlDbType.NVarChar, -1).Value = Description;
                // A null or empty MediaUrl is sent as SQL NULL, so an insert stores NULL rather
                // than an empty string. FileName on the next line follows the same rule.
                cmd.Parameters.Add("@MediaUrl", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(MediaUrl) ? (object)DBNull.Value : MediaUrl;
                cmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 1500).Value = string.IsNullOrEmpty(FileName) ? (object)DBNull.Value : FileName;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                // Holds the rows affected by whichever branch ran, for example 1 after inserting a
                // new locale or after updating the one existing row. The value is -1 if the
                // session has SET NOCOUNT ON.
                result = cmd.ExecuteNonQuery();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Check for media content localization
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a value that indicates the availiablilty of a media locale.
        ///</returns>       
        public static bool CheckForMediaContentLocalization(int PictureID, string LocaleCode, int PortalID)
        {
            bool result = false;
            int temp = 0;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Unlike the upsert above, this check also filters on PortalID. A row stored under
                // another portal therefore counts as absent here, even though the upsert would
                // update it.
                string query = "select count(*) from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization where PictureID = @PictureID AND LocaleCode = @LocaleCode AND PortalID = @PortalID";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                object returncount = cmd.ExecuteScalar();

                if (returncount != null)
                {
                    // count(*) always returns one row. No match gives 0 and the method returns
                    // false, while any count above 0, duplicates such as 2 included, returns true.
                    temp = Convert.ToInt32(returncount);
                }
            }

            if (temp > 0)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Get media content localization
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a dataset that contains media content for a locale.
        ///</returns>       
        public static DataSet GetMediaContentLocalization(int PictureID, string LocaleCode, int PortalID)
        {
            DataSet result = new DataSet();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Returns every column of the matching row for this picture, locale and portal.
                // Nothing is cached, so each call sees the current data, and no match yields a set
                // with no rows.
                string query = "select * from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization where PictureID = @PictureID AND LocaleCode = @LocaleCode AND PortalID = @PortalID";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(result, "MediaLocalizedContent");
            }

            return result;
        }

        /// <summary>
        /// Get media localized languages
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a dataset that contains media localized locales.
        ///</returns> 
        public static DataSet GetMediaLocalizedLanguages(int PictureID, int PortalID)
        {
            DataSet result = new DataSet();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // There is no locale filter, so a picture localized into two locales within the
                // portal yields two full rows.
                string query = "select * from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization where PictureID = @PictureID AND PortalID = @PortalID";

                SqlCommand cmd = new SqlCommand(query, con);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(result, "MediaLocalizedContent");
            }

            return result;
        }

        /// <summary>
        /// Get media content title localization
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a string that contains the media localized title.
        ///</returns> 
        public static string SelectLocalizedTitle(int PictureID, string LocaleCode, int PortalID)
        {
            string result = "";

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // ExecuteScalar gives the Title of the first matching row only, or null when no
                // row matches.
                SqlCommand cmd = new SqlCommand(
                    "select " +
                    " Title from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization " +
                    "where PictureID = @PictureID AND LocaleCode = @LocaleCode AND PortalID = @PortalID",
                    con);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object returnresult = cmd.ExecuteScalar();

                // No matching row leaves result as "". A NULL Title arrives as DBNull, which
                // Convert.ToString also turns into "", so the two cases look the same to a caller.
                if (returnresult != null)
                {
                    result = Convert.ToString(returnresult);
                }
            }

            return result;
        }

        /// <summary>
        /// Get media content localized description
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a string that contains the media localized description.
        ///</returns> 
        public static string SelectLocalizedDescription(int PictureID, string LocaleCode, int PortalID)
        {
            string result = "";

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The same first-row rule applies: only the Description of the first matching row
                // is read.
                SqlCommand cmd = new SqlCommand(
                    "select " +
                    " Description from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization " +
                    "where PictureID = @PictureID AND LocaleCode = @LocaleCode AND PortalID = @PortalID",
                    con);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                object returnresult = cmd.ExecuteScalar();

                // A missing row or a NULL Description both return "".
                if (returnresult != null)
                {
                    result = Convert.ToString(returnresult);
                }
            }

            return result;
        }

        /// <summary>
        /// Get media content localized MediaURL
        /// </summary>
        /// <param name="PictureID">PictureID</param>
        /// <param name="LocaleCode">LocaleCode</param>
        /// <param name="PortalID">PortalID</param>
        /// <returns>
        /// Returns a string that contains the media localized MediaURL.
        ///</returns> 
        public static string SelectLocalizedMediaURL(int PictureID, string LocaleCode, int PortalID)
        {
            string result = "";

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // An empty MediaUrl is stored as NULL on insert, so it comes back here as "", the
                // same as a missing row.
                SqlCommand cmd = new SqlCommand(
                    "select " +
                    " MediaURL from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryPicturesLocalization " +
                    "where PictureID = @PictureID AND LocaleCode = @LocaleCode AND PortalID = @PortalID",
                    con);

                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                object returnresult = cmd.ExecuteScalar();

                if (returnresult != null)
                {
                    result = Convert.ToString(returnresult);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the picture Localization from one picture to another.
        /// </summary>
        /// <param name="PictureIDToCopyFrom">PictureID to copy from</param>
        /// <param name="PictureIDToCopyTo">PictureID to copy to</param>
        public static void CopyMediaContentLocalization(int PictureIDToCopyFrom, int PictureIDToCopyTo)
        {
            string objQual = ConnectionManager.GetObjectQualifier();

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Every localization row of the source picture is copied with only PictureID
                // changed, keeping each row's own PortalID, MediaUrl and FileName. Target rows are
                // not checked first, so a locale already present under the target gets a second
                // row unless the table rejects it.
                SqlCommand cmd = new SqlCommand(
                    "insert into " + objQual + "LanraVexGalleryPicturesLocalization (PictureID,LocaleCode,LocaleString,Title,Subtitle,Description,MediaUrl,FileName,PortalID) " +
                    "select @PictureIDToCopyTo,LocaleCode,LocaleString,Title,Subtitle,Description,MediaUrl,FileName,PortalID " +
                    "from " + objQual + "LanraVexGalleryPicturesLocalization " +
                    "where " +
                    objQual + "LanraVexGalleryPicturesLocalization.PictureID = @PictureIDToCopyFrom",
                    con);

                cmd.Parameters.Add("@PictureIDToCopyFrom", SqlDbType.Int).Value = PictureIDToCopyFrom;
                cmd.Parameters.Add("@PictureIDToCopyTo", SqlDbType.Int).Value = PictureIDToCopyTo;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Get the database ID
        /// </summary>
        /// <returns>
        /// Returns the 1st part of the hash.
        ///</returns> 
        public static int GetDataBaseId()
        {
            int result = 0;
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Takes the smallest object id in the current database's sysobjects catalog and
                // converts it to int. The value comes from the database catalog, not from any
                // gallery table.
                using (SqlCommand cmd = new SqlCommand("Select convert(int,min(id)) from sysobjects", con))
                {
                    // Convert.ToInt32 turns a null scalar into 0.
                    result = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            return result;
        }

       

        /// <summary>
        /// Compare version for new installation or update.
        /// </summary>
        /// <param name="UpdateVersion">UpdateVersion</param>
        /// <returns>
        /// Returns NewInstall or UpgradeInstall
        ///</returns>  
        public static string SelectInstallType(string UpdateVersion)
        {
            string result = string.Empty;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Calls the scalar SQL function GetInstallType under the qualifier, passing the
                // version string as nvarchar(20). The direct cast below requires the function to
                // return a string type and a non-NULL value.
                SqlCommand cmd = new SqlCommand("select " + ConnectionManager.GetObjectQualifier() + "GetInstallType(@update)", con);
                cmd.Parameters.Add("@update", SqlDbType.NVarChar, 20).Value = UpdateVersion;
                result = (string)cmd.ExecuteScalar();
                cmd.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Select install settings to determine install type and version
        /// </summary>
        /// <returns>
        /// Returns an array contains the hash and install version
        ///</returns>        
        public static string[] SelectInstallSettingsData()
        {
            // The array always has two elements. Both stay null unless the EntryID 1 row exists
            // and both its Value and Value2 are non-NULL.
            string[] result = new string[2];
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                string query = "select " + objQual + "LanraVexGalleryInstallSettings.Value,Value2 " +
                    "from " +
                    objQual + "LanraVexGalleryInstallSettings " +
                    "where " +
                   objQual + "LanraVexGalleryInstallSettings.EntryID = 1";

                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            // Only the first returned row is read.
                            dr.Read();
                            if (dr["Value"] != DBNull.Value && dr["Value2"] != DBNull.Value)
                            {
                                // Value is cast directly, so it must come back as a character
                                // type. Value2 goes through Convert.ToString, so any column type
                                // is accepted and turned into text.
                                result[0] = (string)dr["Value"];
                                result[1] = Convert.ToString(dr["Value2"]);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Delete install settings data used for database referencing.
        /// </summary>
        /// <param name="EntryID">EntryID</param>
        public static void DeleteSettingsData(int EntryID)
        {
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "delete from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryInstallSettings where EntryID = @EntryID",
                    con))
                {
                    // Deleting an EntryID that has no row affects nothing and raises no error.
                    cmd.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Insert or update install settings data used for database referencing.
        /// </summary>
        /// <param name="EntryID">EntryID</param>
        /// <param name="Value">Value</param>
        public static void InsertUpdateSettingsData(int EntryID, string Value)
        {
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // The upsert is keyed on EntryID and writes only Value. Value2 is left unchanged
                // on update and is not supplied on insert, so SelectInstallSettingsData still sees
                // the old Value2 after an update.
                SqlCommand cmd = new SqlCommand(
                    "if exists (select * from " + objQual + "LanraVexGalleryInstallSettings where EntryID = @EntryID)" +
                    "update " + objQual + "LanraVexGalleryInstallSettings set Value = @Value " +
                    "where " + objQual + "LanraVexGalleryInstallSettings.EntryID = @EntryID " +
                    "else " +
                    "insert into " + objQual + "LanraVexGalleryInstallSettings (EntryID,Value) values (@EntryID,@Value)",
                    con);
                try
                {
                    cmd.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // A size of -1 maps to nvarchar(max), so a value of any length is sent.
                    cmd.Parameters.Add("@Value", SqlDbType.NVarChar, -1).Value = Value;
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    // The command is disposed in the finally block, so it is released even when
                    // ExecuteNonQuery throws.
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Check for available install settings data used for database referencing.
        /// </summary>
        /// <param name="EntryID">EntryID</param>
        /// <returns>
        /// Returns a value that indicates the availability of install settings data.
        ///</returns> 
        public static bool CheckForSettingsData(int EntryID)
        {
            bool result = false;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "select " + ConnectionManager.GetObjectQualifier() + "CheckGalleryHash(@EntryID)",
                    con))
                {
                    // The EntryID is passed straight to the scalar function CheckGalleryHash under
                    // the qualifier.
                    cmd.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // The cast requires the function to return an int. Only exactly 1 maps to
                    // true, so 0, 2 or any other number gives false.
                    result = ((int)cmd.ExecuteScalar() == 1 ? true : false);
                }
            }

            return result;
        }

        /// <summary>
        /// Check whether a file name already exists in a gallery.
        /// </summary>
        /// <param name="galleryId">galleryId</param>
        /// <param name="fileName">fileName</param>
        /// <returns>
        /// Returns a value that indicates whether the file name exists.
        ///</returns> 
        public static bool CheckForFileName(int galleryId, string fileName)
        {
            bool result = false;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "select " + ConnectionManager.GetObjectQualifier() + "CheckForFileName(@gallery,@fileName)",
                    con))
                {
                    cmd.Parameters.Add("@gallery", SqlDbType.Int).Value = galleryId;
                    cmd.Parameters.Add("@fileName", SqlDbType.NVarChar, 2500).Value = fileName;
                    // The same rule applies: true only when CheckForFileName returns 1 for this
                    // gallery and file name, and the function's result must be an int.
                    result = ((int)cmd.ExecuteScalar() == 1 ? true : false);
                }
            }

            return result;
        }
        /// <summary>
        /// Select the value for provided EntryID as an install settings data.
        /// </summary>
        /// <param name="EntryID">EntryID</param>
        /// <returns>
        /// Returns a string that contains value for a given entryID
        ///</returns> 
        public static string SelectSettingsData(int EntryID)
        {
            string result = string.Empty;

            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "select " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryInstallSettings.Value  from " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryInstallSettings where " + ConnectionManager.GetObjectQualifier() + "LanraVexGalleryInstallSettings.EntryID = @EntryID",
                    con))
                {
                    cmd.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    // ExecuteScalar gives null when no row has this EntryID and DBNull when Value
                    // is NULL. Convert.ToString turns both into "", so an empty result means the
                    // entry is missing, NULL or empty.
                    result = Convert.ToString(cmd.ExecuteScalar());
                }
            }

            return result;
        }

        /// <summary>
        /// Get all HTTPAliases for the installation.
        /// </summary>
        /// <returns>
        /// Returns a list that contains all HTTPAliases.
        ///</returns>
        public static List<string> GetAllHTTPAliases()
        {
            List<string> result = new List<string>();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                // Reads the aliases of every portal in the installation, not of one portal.
                using (SqlCommand cmd = new SqlCommand(
                    "select " + ConnectionManager.GetObjectQualifier() + "PortalAlias.HTTPAlias from " + ConnectionManager.GetObjectQualifier() + "PortalAlias",
                    con))
                {
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // A NULL alias is added as "" rather than skipped, and an empty
                                // table yields an empty list.
                                result.Add(Convert.ToString(dr["HTTPAlias"]));
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the ModuleIDs of modules in the given portal that are not deleted and whose
        /// desktop module has the name in the query, in a table named "GetNewsDataSource".
        /// </summary>
        public static DataSet GetNewsInstances(int PortalID)
        {
            DataSet result = new DataSet();
            string objQual = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    // The WHERE filter on DesktopModules.ModuleName drops the rows that the left
                    // joins leave unmatched, so only modules with both a definition and a desktop
                    // module come back. The last condition repeats the first join condition.
                    SqlCommand cmd = new SqlCommand(
                        "select " + objQual + "Modules.ModuleID " +
                        "from " + objQual + "Modules " +
                        "left join " + objQual + "ModuleDefinitions " +
                        "on " + objQual + "ModuleDefinitions.ModuleDefID = " + objQual + "Modules.ModuleDefID " +
                        "left join " + objQual + "DesktopModules " +
                        "on " + objQual + "DesktopModules.DesktopModuleID = " + objQual + "ModuleDefinitions.DesktopModuleID " +
                        "where " + objQual + "DesktopModules.ModuleName = 'DNN_News' " +
                        "AND PortalID = @PortalID " +
                        "AND " + objQual + "Modules.IsDeleted = 0 " +
                        "AND " + objQual + "Modules.ModuleDefID = " + objQual + "ModuleDefinitions.ModuleDefID",
                        con);
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(result, "GetNewsDataSource");
                    cmd.Dispose();
                   
                }
            }
            catch
            {
                // This block runs only when the first attempt throws, and it repeats the same
                // query with the name 'DNN News'. A first attempt that succeeds with zero rows
                // does not fall back, and an exception thrown here propagates to the caller.
                using (SqlConnection con = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand(
                        "select " + objQual + "Modules.ModuleID " +
                        "from " + objQual + "Modules " +
                        "left join " + objQual + "ModuleDefinitions " +
                        "on " + objQual + "ModuleDefinitions.ModuleDefID = " + objQual + "Modules.ModuleDefID " +
                        "left join " + objQual + "DesktopModules " +
                        "on " + objQual + "DesktopModules.DesktopModuleID = " + objQual + "ModuleDefinitions.DesktopModuleID " +
                        "where " + objQual + "DesktopModules.ModuleName = 'DNN News' " +
                        "AND PortalID = @PortalID " +
                        "AND " + objQual + "Modules.IsDeleted = 0 " +
                        "AND " + objQual + "Modules.ModuleDefID = " + objQual + "ModuleDefinitions.ModuleDefID",
                        con);
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(result, "GetNewsDataSource");
                    cmd.Dispose();
                    
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Version of the first DesktopModules row with exactly this name. It returns
        /// "" when no row matches or when Version is NULL.
        /// </summary>
        public static string SelectModuleVersion(string ModuleName)
        {
            string result = string.Empty;
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "select " + ConnectionManager.GetObjectQualifier() + "DesktopModules.Version from " + ConnectionManager.GetObjectQualifier() + "DesktopModules where " + ConnectionManager.GetObjectQualifier() + "DesktopModules.ModuleName = @ModuleName",
                    con))
                {
                    cmd.Parameters.Add("@ModuleName", SqlDbType.NVarChar, 128).Value = ModuleName;
                    result = Convert.ToString(cmd.ExecuteScalar());
                }
            }

            return result;
        }

        /// <summary>
        /// Keeps one ViewerControl value per ModuleID in LanraVexGallerySettings. A later call for
        /// the same module overwrites the earlier value instead of adding a row.
        /// </summary>
        public static void InsertUpdateGallerySettings(int ModuleID, string ViewerControl)
        {
            string objQual = ConnectionManager.GetObjectQualifier();
            using (SqlConnection con = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand(
                    "if exists (select ModuleID from " + objQual + "LanraVexGallerySettings where ModuleID = @ModuleID) " +
                    "update " + objQual + "LanraVexGallerySettings set ViewerControl = @ViewerControl where ModuleID = @ModuleID " +
                    "else " +
                    "insert into " + objQual + "LanraVexGallerySettings (ModuleID, ViewerControl) " +
                    "values (@ModuleID, @ViewerControl) ",
                    con);

                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@ViewerControl", SqlDbType.NVarChar, 500).Value = ViewerControl;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }
    }
}
