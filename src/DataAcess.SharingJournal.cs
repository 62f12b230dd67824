/*
 * Static data-access helpers that each get a connection from ConnectionManager, build SQL by
 * prefixing every table name with the object qualifier, bind caller values as typed parameters and
 * run one query or command before the using block disposes the connection. They cover four areas:
 * portal-sharing rows, per-module thumbnail and category-map records, records of created picture
 * thumbnails, and the journal-to-gallery bridge with its settings and schedule ID. List queries
 * return a DataSet holding one named table, and most writers return ExecuteNonQuery's affected-row
 * count. Five journaling methods catch and discard every exception, so their callers get a default
 * value or no effect instead of an error. The methods share no state except the database, and
 * DeleteGravityThumbCreated is the only one that calls another method here.
 */
using System.Data.SqlClient;
using System.Data;
using System;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Returns every sharing row, unfiltered, in a table named "PortalSharing". Fill opens a
        /// closed connection itself and closes it again, so this method does not depend on the
        /// connection's state.
        /// </summary>
        public static DataSet GetPortalSharing()
        {
            DataSet dsOut = new DataSet();

            // The using block disposes the connection when the block ends, including when Fill
            // throws.
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"Select *                    
                    From " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_PortalSharing";
                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "PortalSharing");
            }
            return dsOut;
        }
        /// <summary>
        /// Returns the sharing rows whose source portal is PortalID. Each row is joined to that
        /// source portal's row, so CultureCode, PortalName and portalAlias describe the sharing
        /// portal, not the receiving one. Because the join is INNER, a sharing row whose
        /// PortalIDFrom has no Portals row is dropped.
        /// </summary>
        public static DataSet GetPortalSharingByPortal(int PortalID)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            DataSet dsOut = new DataSet();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"SELECT " + sOwner + "LanraVexGallery_PortalSharing.*" + @", Portals.CultureCode, Portals.PortalName, Portals.PortalID, Portals.portalAlias " + @"
FROM    " + sOwner + @"LanraVexGallery_PortalSharing INNER JOIN
                         " + sOwner + "Portals ON " + sOwner + "LanraVexGallery_PortalSharing.PortalIDFrom = " + sOwner + "Portals.PortalID " + @"
WHERE     (" + sOwner + "Portals.PortalID = @PortalID)";


                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                // Only the qualifier and fixed table names are concatenated into the text; the
                // portal ID goes through this typed parameter.
                objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "PortalSharing");
            }
            return dsOut;
        }
        /// <summary>
        /// Selects the same sharing rows as GetPortalSharingByPortal for the same ID, but joins
        /// Portals through PortalIDTo, so the portal columns describe each receiving portal.
        /// Example: rows 1→2 and 1→3 with PortalIDFrom 1 give two rows carrying the names of
        /// portals 2 and 3.
        /// </summary>
        public static DataSet GetPortalSharingByPortalIDFrom(int PortalIDFrom)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            DataSet dsOut = new DataSet();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"SELECT " + sOwner + "LanraVexGallery_PortalSharing.*" + @", Portals.CultureCode, Portals.PortalName, Portals.PortalID, Portals.portalAlias " + @"
FROM    " + sOwner + @"LanraVexGallery_PortalSharing INNER JOIN
                         " + sOwner + "Portals ON " + sOwner + "LanraVexGallery_PortalSharing.PortalIDTo = " + sOwner + "Portals.PortalID " + @"
WHERE     (" + sOwner + "LanraVexGallery_PortalSharing.PortalIDFrom = @PortalIDFrom)";


                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                objCmd.Parameters.Add("@PortalIDFrom", SqlDbType.Int).Value = PortalIDFrom;

                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "PortalSharing");
            }
            return dsOut;
        }



        /// <summary>
        /// Removes every sharing row that matches both IDs and returns the affected-row count, 0
        /// when no such pairing exists.
        /// </summary>
        public static int DeletePortalSharing(int PortalIDFrom, int PortalIDTo)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_PortalSharing
                    WHERE PortalIDFrom=@PortalIDFrom AND PortalIDTo=@PortalIDTo"
                    , objConnection);
                objCmd.Parameters.Add("@PortalIDFrom", SqlDbType.Int).Value = PortalIDFrom;
                objCmd.Parameters.Add("@PortalIDTo", SqlDbType.Int).Value = PortalIDTo;

                // ExecuteNonQuery, unlike Fill, needs an open connection, so this relies on
                // GetDBConnection returning one that is already open.
                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }

        /// <summary>
        /// Removes all sharing from one source portal, whatever the target, and returns how many
        /// rows went.
        /// </summary>
        public static int DeletePortalSharingByPortalIDFrom(int PortalIDFrom)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_PortalSharing
                    WHERE PortalIDFrom=@PortalIDFrom"
                    , objConnection);
                objCmd.Parameters.Add("@PortalIDFrom", SqlDbType.Int).Value = PortalIDFrom;

                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }


        /// <summary>
        /// Records that a user thumbnail was created for this picture in this module and returns
        /// the affected count, 1 after a successful insert. Nothing here checks whether the pair
        /// already exists.
        /// </summary>
        public static int InsertUserThumbDataCreated(int ModuleID, int PictureID)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    INSERT
                    INTO " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_CreatedUserThumbnails
                    (ModuleID, PictureID)
                    VALUES (@ModuleID, @PictureID)"
                    , objConnection);
                objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;

                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }

        /// <summary>
        /// Clears every created-thumbnail record for the module, whatever its PictureID, and
        /// returns how many were removed.
        /// </summary>
        public static int DeleteUserThumbDataCreated(int ModuleID)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_CreatedUserThumbnails
                    WHERE ModuleID=@ModuleID"
                    , objConnection);
                objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }

        /// <summary>
        /// Adds one module-to-category mapping and returns the affected count. Nothing here checks
        /// for an existing pair first.
        /// </summary>
        public static int InsertModuleCategory(int ModuleID, int CategoryID)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    INSERT
                    INTO " + ConnectionManager.GetObjectQualifier() + @"GravityModuleCategoryMap
                    (ModuleID, CategoryID)
                    VALUES (@ModuleID, @CategoryID)"
                    , objConnection);
                objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;

                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }

        /// <summary>
        /// Removes all category mappings of the module. A caller that wants to replace the whole
        /// set can call this and then InsertModuleCategory once per category.
        /// </summary>
        public static int DeleteModuleCategory(int ModuleID)
        {
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"GravityModuleCategoryMap
                    WHERE ModuleID=@ModuleID"
                    , objConnection);
                objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;

                iOut = objCmd.ExecuteNonQuery();
            }

            return iOut;
        }

        /// <summary>
        /// Returns the module's category mappings.
        /// </summary>
        public static DataSet GetModuleCategories(int ModuleID)
        {
            DataSet dsOut = new DataSet();

            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"Select *                    
                    From " + ConnectionManager.GetObjectQualifier() + @"GravityModuleCategoryMap
                    WHERE ModuleID=@ModuleID";
                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                objCmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                // The result table is named "PortalSharing", so callers must read it by that name
                // or by index 0.
                objDA.Fill(dsOut, "PortalSharing");
            }

            return dsOut;
        }

        /// <summary>
        /// Records one created thumbnail by picture, width, height and resize method. Unlike
        /// InsertGravityWebpThumbCreated it inserts without an existence check, and it returns
        /// nothing.
        /// </summary>
        public static void InsertGravityThumbCreated(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    INSERT
                    INTO " + sOwner + @"LanraVexGallery_PictureGravityCreatedThumbnails
                    (PictureID, width, height, resizemethod)
                    VALUES (@PictureID, @width, @height, @resizemethod)"
                    , objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCmd.Parameters.Add("@width", SqlDbType.Int).Value = Width;
                objCmd.Parameters.Add("@height", SqlDbType.Int).Value = Height;
                // The ResizeMethods value is bound to an Int parameter.
                objCmd.Parameters.Add("@resizemethod", SqlDbType.Int).Value = ResizeMethod;
                objCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Records a created WEBP thumbnail unless the same row already exists.
        /// </summary>
        public static void InsertGravityWebpThumbCreated(int PictureID, int Width, int Height, ResizeMethods ResizeMethod)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                // IF NOT EXISTS compares all four values, so repeating a call with the same
                // picture, size and method leaves one row. A different value, for example width
                // 200 instead of 100, adds a second row for the picture.
                string sQuery = @"If Not Exists(" + @"
                                    Select *
                                    From " + sOwner + @"LanraVexGallery_PictureWEBPCreatedThumbnails Where PictureId=@PictureID And 
                                    [width] = @width And   
                                    [height] = @height And  
                                    [resizemethod] =  @resizemethod 
                                    )
                                Begin
                                    INSERT
                                    INTO " + sOwner + @"LanraVexGallery_PictureWEBPCreatedThumbnails
                                    (PictureID, width, height, resizemethod)
                                    VALUES (@PictureID, @width, @height, @resizemethod)
                                  End";
                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCmd.Parameters.Add("@width", SqlDbType.Int).Value = Width;
                objCmd.Parameters.Add("@height", SqlDbType.Int).Value = Height;
                objCmd.Parameters.Add("@resizemethod", SqlDbType.Int).Value = ResizeMethod;
                objCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Deletes all thumbnail records of the picture, then deletes its WEBP records too, so one
        /// call clears both tables.
        /// </summary>
        public static void DeleteGravityThumbCreated(int PictureID)
        {
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_PictureGravityCreatedThumbnails
                    WHERE PictureID=@PictureID"
                    , objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCmd.ExecuteNonQuery();
            }
            // This second delete runs on its own connection after the first one is disposed, with
            // no transaction around them. If it throws, the first delete stays done.
            DataAcess.DeleteGravityWebpThumbCreated(PictureID);
        }

        /// <summary>
        /// Deletes every WEBP thumbnail record of the picture, for all sizes and methods.
        /// </summary>
        public static void DeleteGravityWebpThumbCreated(int PictureID)
        {
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    Delete
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGallery_PictureWEBPCreatedThumbnails
                    WHERE PictureID=@PictureID"
                    , objConnection);
                objCmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the bridge rows of all portals that have Enabled = 1, in a table named "Bridge".
        /// No portal filter is applied.
        /// </summary>
        public static DataSet GetEnabledJournalGalleryBridgeOnHost()
        {
            DataSet dsOut = new DataSet();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"Select *
                    From " + ConnectionManager.GetObjectQualifier() + @"LanraVexGalleryJournaling_Bridge
                    Where [Enabled]=1";
                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "Bridge");
            }

            return dsOut;
        }

        /// <summary>
        /// Lists the portal's journal entries created after LastCheck whose user is not deleted.
        /// The entries are numbered by JournalId in the Row column, and first and last names are
        /// read from profile property rows.
        /// </summary>
        public static DataSet GetJournalGalleryItemsForInsert(int PortalID, string JournalType, int FirstRun, DateTime LastCheck)
        {
            DataSet dsOut = new DataSet();
            string sOwner = ConnectionManager.GetObjectQualifier();
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                // The LEFT joins keep entries whose user has no FirstName or LastName value,
                // giving null in those columns. The INNER join on Users drops entries with no user
                // row. When FirstRun is 1, the last subquery returns the portal's 'photoalbum'
                // journal type IDs and NOT IN removes those entries. With any other FirstRun the
                // subquery is empty and NOT IN keeps every type.
                string sQuery = @"
                        SELECT    
                        " + sOwner + @"Journal.PortalID, " + sOwner + @"Journal.UserId, " + sOwner + @"Journal.JournalTypeID, ROW_NUMBER() OVER(ORDER BY 
                       " + sOwner + @"Journal.JournalId) AS Row, " + sOwner + @"Journal.DateCreated, " + sOwner + @"Journal.Summary, " + sOwner + @"UserProfile.PropertyData AS FirstName, 
                         " + sOwner + @"UserProfile_1.PropertyData AS LastName, " + sOwner + @"Users.DisplayName AS UserName, " + sOwner + @"Journal.Title, " + sOwner + @"Journal.ItemData, " + sOwner + @"Journal.ObjectKey, 
                         " + sOwner + @"Journal.JournalId
                        FROM            " + sOwner + @"Journal LEFT OUTER JOIN
                        " + sOwner + @"UserProfile AS UserProfile_1 ON " + sOwner + @"Journal.UserId = UserProfile_1.UserId AND 
                         UserProfile_1.PropertyDefinitionId =
                             (SELECT        PropertyDefinitionId
                               FROM            " + sOwner + @"ProfilePropertyDefinition
                               WHERE        (PortalId = @PortalID) AND (PropertyName = 'LastName')) INNER JOIN
                         Users ON " + sOwner + @"Journal.UserId = Users.UserID LEFT OUTER JOIN
                         " + sOwner + @"UserProfile ON Users.UserID = " + sOwner + @"UserProfile.UserId AND " + sOwner + @"UserProfile.PropertyDefinitionId =
                             (SELECT        PropertyDefinitionId
                               FROM            " + sOwner + @"ProfilePropertyDefinition AS ProfilePropertyDefinition_2
                               WHERE        (PortalId = @PortalID) AND (PropertyName = 'FirstName'))
                        WHERE        (" + sOwner + @"Journal.PortalID = @PortalID) AND (" + sOwner + @"Users.IsDeleted = 0) AND (" + sOwner + @"Journal.DateCreated > @LastCheck) AND (NOT 
                         (" + sOwner + @"Journal.JournalTypeID IN
                             (SELECT        JournalTypeId
                               FROM            " + sOwner + @"JournalType
                               WHERE        (PortalId = @PortalID) AND (JournalType = 'photoalbum') AND (@FirstRun = 1))))";
                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                objCmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;
                objCmd.Parameters.Add("@JournalType", System.Data.SqlDbType.NVarChar, 20).Value = JournalType;
                // LastCheck is a strict lower bound, so an entry created at exactly the LastCheck
                // time is not returned.
                objCmd.Parameters.Add("@LastCheck", System.Data.SqlDbType.DateTime).Value = LastCheck;
                objCmd.Parameters.Add("@FirstRun", System.Data.SqlDbType.Int).Value = FirstRun;

                SqlDataAdapter objDA = new SqlDataAdapter(objCmd);
                objDA.Fill(dsOut, "JournalGalleryItemsForInsert");
            }

            return dsOut;
        }

        /// <summary>
        /// Reads the schedule ID stored as text under 'JournalGalleryScheduleID' in the settings
        /// table. It returns null when no row exists, when ValueData is NULL or when the text is
        /// not an integer. For example "42" gives 42 and "abc" gives null.
        /// </summary>
        public static int? GetJournalGalleryScheduleID()
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            int? iOut = null;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                string sQuery = @"Select ValueData 
                                from " + sOwner + @"LanraVexGalleryJournaling_Settings Where ValueName='JournalGalleryScheduleID'";

                SqlCommand objCmd = new SqlCommand(sQuery, objConnection);
                // The reader is tied to the connection, so it is read fully inside the using
                // block.
                SqlDataReader objRd = objCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (objRd.HasRows)
                {
                    int iScheduleID = 0;
                    while (objRd.Read())
                    {
                        // The as-cast gives null for DBNull or a non-string value, TryParse then
                        // returns false, and iOut stays null.
                        if (int.TryParse(objRd["ValueData"] as string, out iScheduleID))
                        {
                            iOut = iScheduleID;
                        }
                    }
                    objRd.Close();
                }
                objCmd.Dispose();
            }
            return iOut;
        }

        /// <summary>
        /// Upserts the schedule ID, updating the setting row if one exists and inserting it
        /// otherwise. A null ScheduleID stores a database NULL, which GetJournalGalleryScheduleID
        /// reads back as null. Every exception is swallowed, so a failed write is silent.
        /// </summary>
        public static void IUJournalGalleryScheduleID(int? ScheduleID)
        {
            try
            {
                string sOwner = ConnectionManager.GetObjectQualifier();
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand objCmd = new SqlCommand(@"
                        If Exists (SELECT * FROM " + sOwner + "LanraVexGalleryJournaling_Settings Where ValueName Like 'JournalGalleryScheduleID') " +
                        @"Update " + sOwner + "LanraVexGalleryJournaling_Settings Set [ValueData]=@ScheduleID Where [ValueName]='JournalGalleryScheduleID' " +
                        @"Else " +
                        @"INSERT INTO " + sOwner + "LanraVexGalleryJournaling_Settings ([ValueName] ,[ValueData]) VALUES ('JournalGalleryScheduleID' , @ScheduleID)"
                        , objConnection);

                    // SqlParameter sends NULL only for DBNull.Value, hence the explicit branch for
                    // a null ScheduleID.
                    if (ScheduleID == null)
                    {
                        objCmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = DBNull.Value;
                    }
                    else
                    {
                        objCmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = ScheduleID;
                    }

                    objCmd.ExecuteNonQuery();
                    objCmd.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Returns true only when the Schedule count for this ID is exactly 1. A count of 0 gives
        /// false, and so does any exception, which is caught, so false does not tell a missing
        /// schedule from a failed query.
        /// </summary>
        public static bool CheckIfSavedScheduleExist(int? ScheduleID)
        {
            bool bOut = false;
            string sOwner = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand objCmd = new SqlCommand("SELECT Count(*) FROM " + sOwner + "Schedule where ScheduleID=@ScheduleID", objConnection);
                    objCmd.Parameters.Add("@ScheduleID", SqlDbType.Int).Value = ScheduleID;
                    // COUNT(*) comes back as an int, which is why the direct cast is used.
                    bOut = (int)objCmd.ExecuteScalar() == 1;
                    objCmd.Dispose();
                }
            }
            catch { }
            return bOut;
        }

        /// <summary>
        /// Counts the portal's bridge rows whose JournalCategoryID matches a row in the categories
        /// table. It returns true only for a count of exactly 1, and false for 0, for larger counts
        /// and for any swallowed exception.
        /// </summary>
        public static bool CheckIfJournalCategoryExists(int PortalID)
        {
            bool bOut = false;
            string sOwner = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand objCmd = new SqlCommand(@"SELECT Count(*) FROM " + sOwner + @"LanraVexGalleryJournaling_Bridge INNER JOIN " + sOwner + @"LanraVexGallery_Categories 
ON " + sOwner + @"LanraVexGalleryJournaling_Bridge.JournalCategoryID = " + sOwner + @"LanraVexGallery_Categories.CategoryID
 Where " + sOwner + @"LanraVexGalleryJournaling_Bridge.PortalID=@PortalID", objConnection);
                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    bOut = (int)objCmd.ExecuteScalar() == 1;
                    objCmd.Dispose();
                }
            }
            catch { }
            return bOut;
        }

        /// <summary>
        /// Loads the portal's bridge row into a new JournalGalleryBridge. With no row, the object
        /// is returned as constructed rather than null, so callers cannot test for null to detect a
        /// missing bridge.
        /// </summary>
        public static JournalGalleryBridge GetJournalGalleryBridgeData(int PortalID)
        {
            JournalGalleryBridge jgbOut = new JournalGalleryBridge();

            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand objCmd = new SqlCommand(@"
                    select * from " + ConnectionManager.GetObjectQualifier() + @"LanraVexGalleryJournaling_Bridge
                     where PortalID =@PortalID", objConnection);

                objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                SqlDataReader objRd = objCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (objRd.HasRows)
                {
                    // Only the first row is read.
                    objRd.Read();
                    jgbOut.PortalID = (int)objRd["PortalID"];
                    jgbOut.JournalCategoryID = (int)objRd["JournalCategoryID"];
                    jgbOut.Enabled = (bool)objRd["Enabled"];
                    // LastCheck is the only column checked for NULL, and when it is NULL the
                    // property keeps whatever the constructor set. The other cast columns must be
                    // non-null or the casts throw InvalidCastException.
                    if (objRd["LastCheck"] != DBNull.Value)
                    {
                        jgbOut.LastCheck = (DateTime)objRd["LastCheck"];
                    }
                    jgbOut.UserGalleriesCategoryID = (int)objRd["UserGalleriesCategoryID"];
                    objRd.Close();
                }
                objCmd.Dispose();
            }
            return jgbOut;
        }

        /// <summary>
        /// Creates a category for the portal and a bridge row in one batch, then returns the value
        /// of the final select converted to int.
        /// </summary>
        public static int AddJournalGalleryDefaultCategoryByPortal(int PortalID, string CategoryName, string CategoryDescription, int UserID)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            int iOut = 0;
            using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
            {
                // The new bridge starts with the new category ID, Enabled = 0 and a null
                // LastCheck.
                SqlCommand objCmd = new SqlCommand(@"
                    INSERT
                    INTO " + sOwner + @"LanraVex_Gallery_Categories (PortalID, CategoryName, CategoryDescription, CreatedByUserID, CreatedOnDate)
									Values
									(@PortalID, @CategoryName, @CategoryDescription, @CreatedByUserID, GetDate())
					INSERT INTO " + sOwner + @"LanraVexGalleryJournaling_Bridge (PortalID, JournalCategoryID, Enabled, LastCheck)
                                      VALUES (@PortalID, Scope_Identity(),0,NULL)

                                select Scope_Identity()"
                , objConnection);
                objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                // The category name is bound as NVarChar(50), and the description as NVarChar(max)
                // via size -1.
                objCmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 50).Value = CategoryName;
                objCmd.Parameters.Add("@CategoryDescription", SqlDbType.NVarChar, -1).Value = CategoryDescription;
                objCmd.Parameters.Add("@CreatedByUserID", SqlDbType.Int).Value = UserID;
                object oId = objCmd.ExecuteScalar();
                // Scope_Identity() returns a numeric value that reaches .NET as a decimal, which
                // is why Convert.ToInt32 is used here rather than a direct cast.
                iOut = Convert.ToInt32(oId);
                objCmd.Dispose();
            }
            return iOut;
        }

        /// <summary>
        /// Overwrites the portal's existing bridge row with the category, enabled flag, LastCheck
        /// and user-galleries category from jgb. When the portal has no bridge row, the UPDATE
        /// affects nothing and no row is inserted. Exceptions are swallowed.
        /// </summary>
        public static void IUJournalGallerySettingsByPortal(JournalGalleryBridge jgb)
        {
            string sOwner = ConnectionManager.GetObjectQualifier();
            try
            {
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand objCmd = new SqlCommand(@"
                       UPDATE " + sOwner + @"LanraVexGalleryJournaling_Bridge
								   set [JournalCategoryID]=@CategoryID, 
								   [Enabled]=@Enabled,
								   [LastCheck]=@LastCheck,
								   [UserGalleriesCategoryID]=@UserGalleriesCategoryID
								   Where [PortalID] = @PortalID", objConnection);


                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = jgb.PortalID;
                    objCmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = jgb.JournalCategoryID;
                    objCmd.Parameters.Add("@Enabled", SqlDbType.Int).Value = jgb.Enabled;

                    // A null LastCheck is sent as DBNull.Value so the column becomes NULL, which
                    // GetJournalGalleryBridgeData then leaves unset when it reads the row.
                    if (jgb.LastCheck == null)
                    {
                        objCmd.Parameters.Add("@LastCheck", SqlDbType.DateTime).Value = DBNull.Value;
                    }
                    else
                    {
                        objCmd.Parameters.Add("@LastCheck", SqlDbType.DateTime).Value = jgb.LastCheck;
                    }
                    objCmd.Parameters.Add("@UserGalleriesCategoryID", SqlDbType.Int).Value = jgb.UserGalleriesCategoryID;
                    objCmd.ExecuteNonQuery();
                    objCmd.Dispose();
                }
            }
            catch { }
        }

        /// <summary>
        /// Stamps the portal's LastCheck with the database server's GetDate(), so the stored time
        /// follows the database clock, not the caller's. An exception is swallowed and leaves the
        /// previous LastCheck in place.
        /// </summary>
        public static void JournalGalleryUpdateLastCheckByPortalID(int PortalID)
        {
            try
            {
                using (SqlConnection objConnection = ConnectionManager.GetDBConnection())
                {
                    SqlCommand objCmd = new SqlCommand(@"
                            Update " + ConnectionManager.GetObjectQualifier() + @"LanraVexGalleryJournaling_Bridge
                            Set LastCheck=Getdate()
                            Where PortalID=@PortalID", objConnection);

                    objCmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCmd.ExecuteNonQuery();
                    objCmd.Dispose();
                }
            }
            catch { }
        }
    }
}
