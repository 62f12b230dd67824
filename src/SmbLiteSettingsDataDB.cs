/*
 * Writes and reads a module's settings row, made up of a title flag, a resize duration and five
 * Show flags, using raw ADO.NET. The write method sends every field of a SmbLiteSettings as a
 * typed parameter. The read method fetches one row by module, caches the object under a key built
 * from the portal and module ids, and returns the cached copy on later calls; the write method
 * does not touch that cache. Connections arrive already open from ConnectionManager and are closed
 * by the using blocks.
 */
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Common.Utilities;
using LanraVex.Core;

namespace LanraVex.Modules.LanraVexGallery
{
    public class SmbLiteSettingsDataDB
    {

        public static void InsertUpdateSMBSettings(SmbLiteSettings smbModSettings)
        {

            // The object qualifier is fetched once and inserted three times into the command text,
            // between segments taken from ProtectedStrings.
            string objectQualifier = ConnectionManager.GetObjectQualifier();
            using (SqlConnection conn = ConnectionManager.GetDBConnection()) //Returns open connection
            {
                SqlCommand cmd = new SqlCommand(ProtectedStrings.Get(98784) + objectQualifier + ProtectedStrings.Get(394040) + objectQualifier + ProtectedStrings.Get(394240) + objectQualifier + ProtectedStrings.Get(395022), conn);
                cmd.Parameters.Add(ProtectedStrings.Get(35298), System.Data.SqlDbType.Int).Value = smbModSettings.ModuleID;
                cmd.Parameters.Add(ProtectedStrings.Get(102514), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowTitle;
                // The enum is stored as its integer value, and the reader casts it back.
                cmd.Parameters.Add(ProtectedStrings.Get(395898), System.Data.SqlDbType.Int).Value = (int)smbModSettings.WrapperResizeDuration;
                cmd.Parameters.Add(ProtectedStrings.Get(102290), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowFacbook;
                cmd.Parameters.Add(ProtectedStrings.Get(102318), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowGooglePlus;
                cmd.Parameters.Add(ProtectedStrings.Get(102352), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowLinkedin;
                cmd.Parameters.Add(ProtectedStrings.Get(102382), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowPinterst;
                cmd.Parameters.Add(ProtectedStrings.Get(102452), System.Data.SqlDbType.Bit).Value = smbModSettings.ShowTwitter;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }

        public static SmbLiteSettings GetSmbLiteSettings(int PortalID, int ModuleID)
        {

            // The cache key includes both PortalID and ModuleID, while the query filters by
            // ModuleID only.
            string key = string.Format(ProtectedStrings.Get(395946), PortalID, ModuleID);
            SmbLiteSettings smbModSettings = (SmbLiteSettings)DataCache.GetCache(key);
            if (smbModSettings != null)
            {
                return smbModSettings;
            }
            else
            {
                // Defaults are used when the query returns no row, and that default object is
                // cached as well, so a missing row is not queried again while the cache entry
                // lasts.
                smbModSettings = new SmbLiteSettings();
                using (SqlConnection conn = ConnectionManager.GetDBConnection()) //Returns open connection
                {
                    SqlCommand cmd = new SqlCommand(ProtectedStrings.Get(30876) + ConnectionManager.GetObjectQualifier() + ProtectedStrings.Get(396034), conn);
                    cmd.Parameters.Add(ProtectedStrings.Get(35298), System.Data.SqlDbType.Int).Value = ModuleID;
                    // With SingleRow, only the first matching row is read.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);

                    if (dr.HasRows)
                    {
                        dr.Read();
                        smbModSettings.ModuleID = ModuleID;
                        smbModSettings.ShowTitle = (bool)dr[ProtectedStrings.Get(103164)];
                        // The column value is unboxed straight to the enum, which requires it to
                        // come back as an integer of the enum's underlying type.
                        smbModSettings.WrapperResizeDuration = (WrapperResizeDurationValues)dr[ProtectedStrings.Get(396140)];
                        smbModSettings.ShowFacbook = (bool)dr[ProtectedStrings.Get(102986)];
                        smbModSettings.ShowGooglePlus = (bool)dr[ProtectedStrings.Get(103012)];
                        smbModSettings.ShowLinkedin = (bool)dr[ProtectedStrings.Get(103044)];
                        smbModSettings.ShowPinterst = (bool)dr[ProtectedStrings.Get(103072)];
                        smbModSettings.ShowTwitter = (bool)dr[ProtectedStrings.Get(103138)];
                        dr.Close();
                    }

                    cmd.Dispose();
                    CacheController.SetCache(key, smbModSettings);
                }
                return smbModSettings;
            }
        }
    }

}
