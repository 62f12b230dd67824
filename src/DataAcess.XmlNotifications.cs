/*
 * Loads a settings object from XML by reflection and runs read-only SQL queries for a module's
 * categories, galleries and notification recipients. Table names are built from
 * ConnectionManager's object qualifier prefix, and ID values go in as typed parameters. The two
 * notification lookups splice the notification type into SQL as a column name. They catch any
 * exception, log it through LogException and return the IDs read so far. FillObjectFromXML and the
 * two Load methods let exceptions reach the caller.
 */
#region Usings

using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.Reflection;
using System;
using System.Text.RegularExpressions;
#region DotNetNuke Imports
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
#endregion
#endregion

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Walks each public instance property and uses its name as an XPath for a child element of
        /// settingsNode. A property is written only when that element exists and has child nodes,
        /// so a missing or empty element such as &lt;ItemsPerPage/&gt; leaves the current value in
        /// place. Element names must match property names exactly, because XPath is case-sensitive.
        /// Property types outside the branches below, including nullable ones like int?, are
        /// skipped. The instance passed in is returned.
        /// </summary>
        public static object FillObjectFromXML(object settings, XmlNode settingsNode)
        {
            int intValue = 0;
            DateTime datetime;
            foreach (PropertyInfo PI in settings.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (settingsNode.SelectSingleNode(PI.Name) != null && settingsNode.SelectSingleNode(PI.Name).HasChildNodes)
                {
                    if (PI.PropertyType == typeof(string))
                    {
                        PI.SetValue(settings, settingsNode.SelectSingleNode(PI.Name).InnerText.Trim(), null);
                    }
                    else if (PI.PropertyType == typeof(int))
                    {
                        // Only strings are trimmed; other branches parse the raw InnerText. A
                        // value that Int32.TryParse rejects, such as "12px" or one beyond
                        // Int32.MaxValue, leaves the property unchanged, while "12" sets 12.
                        if(Int32.TryParse(settingsNode.SelectSingleNode(PI.Name).InnerText, out intValue))
                        {
                            PI.SetValue(settings, intValue, null);
                        }   
                    }
                    else if (PI.PropertyType == typeof(bool))
                    {
                        // Unlike the int and DateTime branches, this always writes.
                        // ConvertToBoolean returns false for text it does not know, so "yes" or "
                        // true" with a space turns a true default into false.
                        PI.SetValue(settings, ConvertToBoolean(settingsNode.SelectSingleNode(PI.Name).InnerText), null);
                    }
                    else if (PI.PropertyType == typeof(DateTime))
                    {
                        // Parsed with the current thread culture, so the same text can give
                        // different dates under different cultures. A failed parse leaves the
                        // property unchanged.
                        if (DateTime.TryParse(settingsNode.SelectSingleNode(PI.Name).InnerText, out datetime))
                        {
                            PI.SetValue(settings, datetime, null);
                        }
                    }
                    else if (PI.PropertyType == typeof(CaptionAnimationType))
                    {
                        // Each enum branch parses without regard to letter case. Enum.Parse also
                        // accepts numeric text, even for values with no named member. An unknown
                        // name throws ArgumentException, which leaves this method after earlier
                        // properties have already been set.
                        PI.SetValue(settings, (CaptionAnimationType)Enum.Parse(typeof(CaptionAnimationType), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(NestedAnimationType))
                    {
                        PI.SetValue(settings, (NestedAnimationType)Enum.Parse(typeof(NestedAnimationType), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(GridAdjustmentType))
                    {
                        PI.SetValue(settings, (GridAdjustmentType)Enum.Parse(typeof(GridAdjustmentType), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(ImageDisplayTypes))
                    {
                        PI.SetValue(settings, (ImageDisplayTypes)Enum.Parse(typeof(ImageDisplayTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(NestedNavigationTypes))
                    {
                        PI.SetValue(settings, (NestedNavigationTypes)Enum.Parse(typeof(NestedNavigationTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(LightBoxType))
                    {
                        // Branches compare the exact declared type, so LightBoxType here and
                        // LightboxTypes below each match only properties of their own type.
                        PI.SetValue(settings, (LightBoxType)Enum.Parse(typeof(LightBoxType), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(GalleryPaginationType))
                    {
                        PI.SetValue(settings, (GalleryPaginationType)Enum.Parse(typeof(GalleryPaginationType), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(ResizeMethods))
                    {
                        PI.SetValue(settings, (ResizeMethods)Enum.Parse(typeof(ResizeMethods), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(GoogleMapTypes))
                    {
                        PI.SetValue(settings, (GoogleMapTypes)Enum.Parse(typeof(GoogleMapTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(ListItemsSortingTypes))
                    {
                        PI.SetValue(settings, (ListItemsSortingTypes)Enum.Parse(typeof(ListItemsSortingTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(GalleryItemsSortingTypes))
                    {
                        PI.SetValue(settings, (GalleryItemsSortingTypes)Enum.Parse(typeof(GalleryItemsSortingTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(CategoryItemsSortingTypes))
                    {
                        PI.SetValue(settings, (CategoryItemsSortingTypes)Enum.Parse(typeof(CategoryItemsSortingTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(SortingDirectionTypes))
                    {
                        PI.SetValue(settings, (SortingDirectionTypes)Enum.Parse(typeof(SortingDirectionTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(DisplayLevel))
                    {
                        PI.SetValue(settings, (DisplayLevel)Enum.Parse(typeof(DisplayLevel), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                    else if (PI.PropertyType == typeof(LightboxTypes))
                    {
                        PI.SetValue(settings, (LightboxTypes)Enum.Parse(typeof(LightboxTypes), settingsNode.SelectSingleNode(PI.Name).InnerText, true), null);
                    }
                }
            }
            return settings;
        }

        /// <summary>
        /// Matches the text exactly against six spellings. Any other value, including "TRUE",
        /// padded text, an empty string or null, falls through to false without throwing.
        /// </summary>
        public static bool ConvertToBoolean(string value)
        {
            switch (value)
            {
                case "false":
                    return false;
                case "False":
                    return false;
                case "true":
                    return true;
                case "True":
                    return true;
                case "1":
                    return true;
                case "0":
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Fills a table named "Data" with the module's categories in CategorySortOrder. The
        /// CategoryName &lt;&gt; '' test drops rows with an empty name. Because a SQL comparison
        /// with NULL is never true, it also drops rows with a NULL name.
        /// </summary>
        public static DataSet LoadModuleCategories(int PortalId, int ModuleID)
        {
            string QGroupObjectQualifier = ConnectionManager.GetObjectQualifier();
            DataSet dsResult = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM " + QGroupObjectQualifier + "LanraVexGallery_Categories WHERE ModuleID = @ModuleID AND CategoryName <> @CategoryName ORDER BY CategorySortOrder", conn);
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@CategoryName", SqlDbType.NVarChar, 20).Value = "";
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                // SqlDataAdapter.Fill opens the connection if it is closed and restores that state
                // afterwards; the using block then disposes it.
                adapter.Fill(dsResult, "Data");
                cmd.Dispose();
            }
            return dsResult;
        }
        /// <summary>
        /// Follows the same pattern as LoadModuleCategories, but is limited to one category within
        /// the module and ordered by GallerySortOrder. Galleries with an empty or NULL GalleryName
        /// are left out.
        /// </summary>
        public static DataSet LoadModuleGaleries(int CategoryID, int ModuleID)
        {
            string QGroupObjectQualifier = ConnectionManager.GetObjectQualifier();
            DataSet dsResult = new DataSet();
            using (SqlConnection conn = ConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM " + QGroupObjectQualifier + "LanraVexGallery_Galleries WHERE CategoryID = @CategoryID AND ModuleID = @ModuleID AND GalleryName <> @GalleryName ORDER BY GallerySortOrder", conn);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleID;
                cmd.Parameters.Add("@GalleryName", SqlDbType.NVarChar, 20).Value = "";
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                adapter.Fill(dsResult, "Data");
                cmd.Dispose();
            }
            return dsResult;
        }
        /// <summary>
        /// Returns the IDs of roles whose settings row for this module holds 99999 or 0 in the
        /// column named by NotificationType. The LEFT JOIN with R.RoleId IS NOT NULL keeps only
        /// settings whose role still exists in the Roles table. IDs are not de-duplicated, so two
        /// matching rows for one role return that role twice.
        /// </summary>
        public static List<int> GetRolesNotificationSettingsByNotificationType(int ModuleId, string NotificationType)
        {
            List<int> lRoles = new List<int>();
            try
            {
                string QGroupObjectQualifier = ConnectionManager.GetObjectQualifier();
                if(NotificationType == "Images")
                {
                    // Maps the value "Images" to the column name "ImageId"; every other type
                    // string is used unchanged as the column name.
                    NotificationType = "ImageId";
                }
                // A column name cannot be a SQL parameter, so this pattern limits the spliced text
                // to letters, digits and underscores. A name like Type_2 passes. Null, empty text,
                // or text with spaces, quotes or semicolons returns an empty list before any query
                // runs.
                if (string.IsNullOrEmpty(NotificationType) || !Regex.IsMatch(NotificationType, "^[A-Za-z0-9_]+$"))
                {
                    return lRoles;
                }
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("SELECT R.RoleID FROM " + QGroupObjectQualifier + "LanraVexGallery_NotificationRolesSettings AS S LEFT JOIN " + QGroupObjectQualifier + "Roles AS R ON S.RoleId = R.RoleId WHERE S.ModuleID = @ModuleID AND R.RoleId IS NOT NULL AND(" + NotificationType + " = 99999 OR " + NotificationType + " = 0)", conn);
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleId;
                    // ExecuteReader needs an open connection, and this method does not open the
                    // one from GetDBConnection. If it arrives closed, the
                    // InvalidOperationException is caught below and an empty list is returned.
                    using (SqlDataReader result = cmd.ExecuteReader())
                    {
                        if (result.HasRows)
                        {
                            while (result.Read())
                            {
                                lRoles.Add(Convert.ToInt32(result["RoleID"]));
                            }
                        }
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception exc)
            {
                // Failures are logged, not rethrown. The caller receives the list as filled up to
                // the failing row, which is empty if nothing was read.
                LogException(exc, "GetRolesNotificationSettingsByNotificationType", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return lRoles;
        }
        /// <summary>
        /// Uses the same validation and filter as the role lookup, but reads UserID values straight
        /// from the users settings table with no join. The IDs come back as stored, one per
        /// matching row.
        /// </summary>
        public static List<int> GetUserNotificationSettingsByNotificationType(int ModuleId, string NotificationType)
        {
            List<int> lRoles = new List<int>();
            try
            {
                if (NotificationType == "Images")
                {
                    NotificationType = "ImageId";
                }
                if (string.IsNullOrEmpty(NotificationType) || !Regex.IsMatch(NotificationType, "^[A-Za-z0-9_]+$"))
                {
                    return lRoles;
                }
                string QGroupObjectQualifier = ConnectionManager.GetObjectQualifier();
                using (SqlConnection conn = ConnectionManager.GetDBConnection())
                {
                    SqlCommand cmd = new SqlCommand("SELECT * FROM " + QGroupObjectQualifier + "LanraVexGallery_NotificationUsersSettings WHERE ModuleID = @ModuleID AND(" + NotificationType + " = 99999 OR " + NotificationType + " = 0)", conn);
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = ModuleId;
                    using (SqlDataReader result = cmd.ExecuteReader())
                    {
                        if (result.HasRows)
                        {
                            while (result.Read())
                            {
                                // Convert.ToInt32 throws on a NULL UserID (DBNull), which ends the
                                // loop through the catch with the IDs read so far.
                                lRoles.Add(Convert.ToInt32(result["UserID"]));
                            }
                        }
                    }
                    cmd.Dispose();
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "GetUserNotificationSettingsByNotificationType", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            return lRoles;
        }
    }
}
