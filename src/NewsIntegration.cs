/*
 * NewsInstallInfo carries the flags and version that IsNewsInstalled fills in. NewsIntegration
 * queries tables of a separate news module through plain SqlConnections built from
 * Config.GetConnectionString, and each helper opens and closes its own connection. IsNewsInstalled
 * first decides whether the module is installed and reads its version from a host setting. It then
 * checks activation through settings row 1 and, only if that fails, a trial through settings row
 * 5. CreateNewsLink builds an article URL, either friendly or through NavigateURL.
 */
using System;
using System.Linq;
using System.Web;
using DotNetNuke.Common.Utilities;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Url.FriendlyUrl;

namespace LanraVex.Modules.LanraVexGallery
{
    /// <summary>
    /// The bool flags start false and are only ever set by IsNewsInstalled.
    /// </summary>
    public class NewsInstallInfo
    {
        public bool IsNewsInstalled;
        public bool IsNewsActivated;
        public bool IsDemo;
        public bool IsDemoValid;
        public int[] versionField;

        public NewsInstallInfo()
        {
            // The array is allocated here so TryParse can write straight into its elements. It
            // stays {0,0,0} when the version has fewer than three parts.
            versionField = new int[3];
        }
    }

	public class NewsIntegration
	{
        /// <summary>
        /// Convert.ToString turns both a missing row (null) and DBNull into an empty string, so
        /// callers test for empty rather than null.
        /// </summary>
        public static string SelectNewsSettingsData(int EntryID)
        {
            string ReturnValue = string.Empty;
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection cnn = new SqlConnection(Config.GetConnectionString()))
            {
                cnn.Open();

                SqlCommand cmd = new SqlCommand("SELECT SettingsData FROM " + objectQualifier + "lanravexnews_Settings WHERE SettingsID=@SettingID", cnn);
                cmd.Parameters.Add("@SettingID", System.Data.SqlDbType.Int).Value = EntryID;
                ReturnValue = Convert.ToString(cmd.ExecuteScalar());

                cmd.Dispose();
                cnn.Close();
            }

            return ReturnValue;
        }

        /// <summary>
        /// Returns the PortalID at index 0 and Info2 at index 1 of the first matching row. With no
        /// match, both elements stay null.
        /// </summary>
        public static string[] GetNewsInfoPortalData(string Info1)
        {
            string[] NewsInfoPortalData = new string[2];
            string objectQualifier = ConnectionManager.GetObjectQualifier();

            using (SqlConnection cnn = new SqlConnection(Config.GetConnectionString()))
            {
                cnn.Open();

                SqlCommand cmd = new SqlCommand("SELECT PortalID,Info2 FROM " + objectQualifier + "lanravexnews_PortalSettings WHERE Info1=@Info1", cnn);
                cmd.Parameters.Add("@Info1", System.Data.SqlDbType.NVarChar,300).Value = Info1;
                
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    NewsInfoPortalData[0] = dr["PortalID"].ToString();
                    NewsInfoPortalData[1] = dr["Info2"].ToString();
                    dr.Close();
                }

                cmd.Dispose();
                cnn.Close();
            }
            
            return NewsInfoPortalData;
        }

        public static NewsInstallInfo IsNewsInstalled(int PortalID)
        {
            string Version=string.Empty;

            NewsInstallInfo newsInfo = new NewsInstallInfo();

            string objectQualifier = ConnectionManager.GetObjectQualifier();
            
            using (SqlConnection cnn = new SqlConnection(Config.GetConnectionString()))
            {
                cnn.Open();

                // The installed flag and version both come from this host setting's value. A
                // missing row leaves Version empty, so every flag stays false and the version
                // stays zeros.
                SqlCommand cmd = new SqlCommand("SELECT Value FROM " + objectQualifier + "HostSettings WHERE SettingName=@Entry", cnn);
                cmd.Parameters.Add("@Entry", System.Data.SqlDbType.NVarChar,128).Value = "DataProviders_Provider_SiteSqlServer";

                Object ReturnedValue = cmd.ExecuteScalar();
                if (ReturnedValue != null) { Version = Convert.ToString(ReturnedValue); }
                
                cmd.Dispose();
                cnn.Close();

                if (!string.IsNullOrEmpty(Version))
                {
                    newsInfo.IsNewsInstalled = true;
                    
                    // For example, "7.2.1" gives {7,2,1}. "7.2" has only two parts and leaves
                    // zeros, and a part that is not numeric sets just that element to 0.
                    string[] ver = Version.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    if (ver.Length > 2)
                    {
                        int.TryParse(ver[0].ToString(), out newsInfo.versionField[0]);
                        int.TryParse(ver[1].ToString(), out newsInfo.versionField[1]);
                        int.TryParse(ver[2].ToString(), out newsInfo.versionField[2]);
                    }

                    //look for activated  license
                    string SettingsData1 = SelectNewsSettingsData(1);
                    if (!string.IsNullOrEmpty(SettingsData1))
                    {
                        // Any exception from decryption or the portal lookup is caught and leaves
                        // the module not activated.
                        try
                        {
                            string InstallGUID = DotNetNuke.Entities.Host.Host.GUID;
                            string Decrypted1 = DataAcess.DecryptPass(SettingsData1, "Passphrase", "APassword", "", 2, "SHA1", 128);
                            // Activation requires the decrypted settings to contain this
                            // installation's host GUID. If they also contain "Domain", activation
                            // additionally needs a portal-settings row keyed by the encrypted
                            // portal ID, with a PortalID and an Info2 of at least 5 characters.
                            if (Decrypted1.Contains(InstallGUID))
                            {
                                newsInfo.IsNewsActivated = true;
                                if (Decrypted1.Contains("Domain"))
                                {
                                    //check if news is activated for the current domain the user is going to activate lanravexNEWS from
                                    string DataToEncrypt = DataAcess.EncryptPass(PortalID.ToString(), InstallGUID, "<LICENSE_DOMAIN_SALT>", "", 2, "SHA1", 128);
                                    string[] newsPortalData=GetNewsInfoPortalData(DataToEncrypt);
                                    if (string.IsNullOrEmpty(newsPortalData[0]) || string.IsNullOrEmpty(newsPortalData[1]) || newsPortalData[1].Length < 5) { newsInfo.IsNewsActivated = false; }
                                }
                            }
                        }
                        catch
                        { newsInfo.IsNewsActivated = false; }
                    }

                    //look for trial license
                    if (!newsInfo.IsNewsActivated)
                    {
                        // The trial is checked only when activation failed, so IsDemo is never
                        // true together with IsNewsActivated.
                        string SettingsData2 = SelectNewsSettingsData(5);
                        if (!string.IsNullOrEmpty(SettingsData2))
                        {
                            try
                            {
                                string Decrypted2 = DataAcess.DecryptPass(SettingsData2, "<TRIAL_PASSPHRASE>", "<TRIAL_SALT>", "", 2, "SHA1", 128);
                                newsInfo.IsDemo = true;
                                string[] dmSplit = Decrypted2.Split(new char[] { ';' });
                                // The decrypted trial text must hold year, month and day as its
                                // first three ';'-separated fields. Too few fields or values that
                                // are not numbers throw, and the catch clears both trial flags.
                                DateTime DateStart = new DateTime(Convert.ToInt32(dmSplit[0]), Convert.ToInt32(dmSplit[1]), Convert.ToInt32(dmSplit[2]));

                                DateTime time1 = DateTime.Now;
                                TimeSpan ts;
                                ts = new TimeSpan();
                                ts = (time1 - DateStart);

                                // The trial is valid from its start day through the following 15
                                // whole days. A start date in the future gives negative days. In
                                // that case the request host is tested against a fixed name, and
                                // outside a web request HttpContext.Current is null, so the
                                // exception lands in the catch.
                                if ((ts.Days < 16 && ts.Days >= 0) || HttpContext.Current.Request.Url.Host.ToLower().Contains("vendor-demo.example"))
                                { newsInfo.IsDemoValid = true; }
                            }
                            catch
                            {
                                newsInfo.IsDemo = false;
                                newsInfo.IsDemoValid = false;
                            }
                        }
                    }
                }
            }

            return newsInfo;
        }

        /// <summary>
        /// The title is URL-encoded for the page name. For example, "My News" becomes "My+News",
        /// while any title whose encoding contains a '%' escape falls back to "-" when friendly
        /// URLs are on.
        /// </summary>
        public static string CreateNewsLink(int PortalID, bool UseFriendlyUrls, string TitleLink, int TabToOpenResults, int ModToOpenResults, int ArticleID)
        {
            string Link = "";
            string TL = "-";
            if (!string.IsNullOrEmpty(TitleLink))
            {
                TL = HttpUtility.UrlEncode(TitleLink);

                if (UseFriendlyUrls && TL.Contains("%"))
                { TL = "-"; }
            }
            // Link starts empty, so this gives, for example, "&12description34" for module 12 and
            // article 34.
            Link = "&" + ModToOpenResults + "description" + ArticleID + Link;

            if (UseFriendlyUrls)
            {
                return FriendlyUrlProvider.Instance().FriendlyUrl(new TabController().GetTab(TabToOpenResults, PortalID, false), "?tabid=" + TabToOpenResults.ToString() + "&" + Link, TL + ".aspx");
            }
            else
            {
                // The non-friendly path turns the query fragment into NavigateURL parameters. For
                // the example above that is the single parameter "12description34".
                string[] NParam = Link.Replace('&', ',').Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                return DotNetNuke.Common.Globals.NavigateURL(TabToOpenResults, "", NParam);
            }
        }
	}
}
