/*
 * Static helpers for the gallery module that run SQL against the gallery tables, write admin-alert
 * entries to the platform event log, and encrypt or decrypt strings with a key derived from a
 * passphrase. Every query method gets its own connection from ConnectionManager.GetDBConnection
 * inside a using block, so no connection is shared between calls. Every table name is built by
 * putting ConnectionManager.GetObjectQualifier() in front of the base name. The category and
 * gallery localization methods mirror each other: a CheckFor call reports whether a row exists for
 * an ID, locale and portal, which lets a caller choose between the Insert and Update calls, and
 * the Select and Get calls read rows back. Only SelectLocalizedCategoryTitleDescription keeps its
 * result in the cache. EncryptPass and DecryptPass round-trip only when both get the same
 * passphrase, salt, hash name, iteration count, initialization vector and key size.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Common.Utilities;
using Newtonsoft.Json;
using DotNetNuke.Services.Log.EventLog;

namespace LanraVex.Modules.LanraVexGallery
{
    public partial class DataAcess
    {
        /// <summary>
        /// Sets AvailableIntegration to 1 on the item rows whose PictureID matches, and returns the
        /// affected-row count from ExecuteNonQuery. A result of 0 means no row has that PictureID
        /// and nothing changed. This method only sets the flag and never clears it.
        /// </summary>
        public static int UpdateRotatorPictureIntegration(int PictureID)
        {
            int returnResult = 0;
            // The using block disposes the connection when the block ends, even if ExecuteNonQuery
            // throws; the exception still reaches the caller.
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                // The table name is the object qualifier joined to the base name, so a qualifier
                // of "dnn_" gives dnn_LanraVexGallery_Items. Only the ID is passed as a parameter.
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Items SET [AvailableIntegration] = 1 WHERE [PictureID] = @PictureID", myConnection);
                myCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                returnResult = myCommand.ExecuteNonQuery();
            }
            return returnResult;
        }
        /// <summary>
        /// Gallery counterpart of UpdateRotatorPictureIntegration: sets AvailableIntegration to 1
        /// on gallery rows with this GalleryID and returns the affected-row count, which is 0 when
        /// no gallery matches.
        /// </summary>
        public static int UpdateRotatorGalleryIntegration(int GalleryID)
        {
            int returnResult = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_Gallery SET [AvailableIntegration] = 1 WHERE [GalleryID] = @GalleryID", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                returnResult = myCommand.ExecuteNonQuery();
            }
            return returnResult;
        }

        /// <summary>
        /// Writes one ADMIN_ALERT entry titled "LanraVex Gallery - " followed by Odakle. The body
        /// is the exception message, inner exception, source and stack trace, separated by CRLF.
        /// UserId and PortSet are not part of the entry.
        /// </summary>
        public static void LogException(Exception excp, string Odakle, int UserId, PortalSettings PortSet)
        {
            EventLogController objEventLog = new EventLogController();
            // InnerException is concatenated as an object. A null inner exception adds only an
            // empty line, while a non-null one adds its whole ToString text, including its own
            // stack trace.
            objEventLog.AddLog("LanraVex Gallery - " + Odakle, excp.Message + "\r\n" + excp.InnerException + "\r\n" + excp.Source + "\r\n" + excp.StackTrace, EventLogController.EventLogType.ADMIN_ALERT);
        }
        /// <summary>
        /// Logs Messg unchanged under the same title scheme and ADMIN_ALERT type as LogException.
        /// UserId, modID and PortSet are not written into the entry.
        /// </summary>
        public static void LogMessage(string Messg, string Odakle, int UserId, int modID, PortalSettings PortSet)
        {
            EventLogController objEventLog = new EventLogController();
            objEventLog.AddLog("LanraVex Gallery - " + Odakle, Messg, EventLogController.EventLogType.ADMIN_ALERT);
        }
        #region Encrypt-Decrypt

        /// <summary>
        /// Encrypts plainText with Rijndael in CBC mode and returns Base64 text. The key comes from
        /// PasswordDeriveBytes over passPhrase and the UTF-8 salt, using the hash named by
        /// hashAlgorithm for passwordIterations rounds. keySize is in bits and must give a valid
        /// Rijndael key: 128, 192 or 256 yield 16, 24 or 32 bytes. With the default 128-bit block,
        /// initVector must encode to exactly 16 UTF-8 bytes, or CreateEncryptor throws. For
        /// example, 5 plaintext bytes are padded to one 16-byte block, which Base64 turns into 24
        /// characters.
        /// </summary>
        public static string EncryptPass(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.UTF8.GetBytes(initVector);
            // DecryptPass encodes the salt as UTF-8 too. Encoding it differently on either side
            // would derive a different key, and the ciphertext would no longer decrypt.
            byte[] saltValueBytes = System.Text.Encoding.UTF8.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and
            // salt value. The password will be created using the specified hash
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization
            // vector. Key size will be defined based on the number of the key
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            // The ciphertext was already copied out by ToArray, so closing the streams does not
            // change the returned bytes. FlushFinalBlock above is the step that writes the last
            // padded block; without it that block would be missing from cipherTextBytes.
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// Reverses EncryptPass: it Base64-decodes cipherText, derives the same key from
        /// passPhrase, salt, hash name, iterations and keySize, then decrypts in CBC mode with
        /// initVector. Each of these values must match the ones used to encrypt, or the output is
        /// wrong or decryption fails when the padding is removed. Text that is not valid Base64
        /// makes Convert.FromBase64String throw a FormatException before any decryption runs.
        /// </summary>
        public static string DecryptPass(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.UTF8.GetBytes(initVector);
            // UTF8Encoding.UTF8 is the same UTF-8 encoding that EncryptPass uses through
            // System.Text.Encoding.UTF8, so both sides derive the same salt bytes.
            byte[] saltValueBytes = UTF8Encoding.UTF8.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be
            // derived. This password will be generated from the specified
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, saltValueBytes, hashAlgorithm, passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization
            // vector. Key size will be defined based on the number of the key
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            // decryptedByteCount, not the buffer length, limits the string built below. In the
            // 5-byte example, the buffer is 16 bytes long because it matches the ciphertext, but
            // only the first 5 bytes are decoded and the zero-filled rest is dropped.
            cryptoStream.Close();

            // Convert decrypted data into a string.
            string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

            // Return decrypted string.
            return plainText;

        }
        #endregion

        #region CategoryLocalization
        /// <summary>
        /// Adds one localization row for a category, locale and portal, and returns the number of
        /// rows inserted. It does not check for an existing row first;
        /// CheckForCategoryContentLocalization answers that, and UpdateCategoryContentLocalization
        /// changes a row that is already there.
        /// </summary>
        public static int InsertCategoryContentLocalization(int CategoryID, int PortalID, string LocaleCode, string LocaleString, string Title, string Description)
        {
            int returnResult = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization ([CategoryID],[LocaleCode],[LocaleString],[Title],[Description],[PortalID]) VALUES (@CategoryID,@LocaleCode,@LocaleString,@Title,@Description,@PortalID)", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                // The declared sizes bound each text value: LocaleCode 20, LocaleString 150, Title
                // 500 and Description 2000 characters. SqlClient sends at most that many
                // characters of a longer value. A null string here, rather than DBNull.Value,
                // makes ExecuteNonQuery throw because the parameter counts as not supplied.
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = Title;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 2000).Value = Description;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                returnResult = myCommand.ExecuteNonQuery();
                // This disposal runs only when ExecuteNonQuery succeeds. If ExecuteNonQuery
                // throws, this line is skipped, but the using block still disposes the connection.
                myCommand.Dispose();
            }
            return returnResult;
        }
        /// <summary>
        /// Overwrites Title and Description on the row matched by CategoryID, LocaleCode and
        /// PortalID, and returns the rows affected. A result of 0 means that combination has no
        /// localization yet and nothing was written. The three key columns only select the row and
        /// are not changed.
        /// </summary>
        public static int UpdateCategoryContentLocalization(int CategoryID, int PortalID, string LocaleCode, string LocaleString, string Title, string Description)
        {
            int returnResult = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization SET [Title] = @Title, [Description] = @Description WHERE [CategoryID] = @CategoryID AND [LocaleCode] = @LocaleCode AND [PortalID] = @PortalID", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = Title;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 2000).Value = Description;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                returnResult = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return returnResult;
        }
        /// <summary>
        /// Returns true when at least one localization row exists for the category, locale and
        /// portal, and false otherwise.
        /// </summary>
        public static bool CheckForCategoryContentLocalization(int CategoryID, string LocaleCode, int PortalID)
        {
            bool returnResult = false;
            DataSet foundedRows = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization WHERE [CategoryID]=@CategoryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                // Fill creates the Locals table even when the query returns no rows, so Tables[0]
                // below always exists, and a row count of 0 gives false.
                myAdapter.Fill(foundedRows, "Locals");
            }
            if (foundedRows.Tables[0].Rows.Count > 0)
            {
                returnResult = true;
            }
            return returnResult;
        }
        /// <summary>
        /// Returns the localized Title, or an empty string in two cases. When no row matches,
        /// ExecuteScalar gives null. When Title is NULL, Convert.ToString turns DBNull into an
        /// empty string. If several rows match, the first column of the first returned row is used.
        /// </summary>
        public static string SelectLocalizedCategoryTitle(int CategoryID, string LocaleCode, int PortalID)
        {
            string returnResult = "";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT [Title] FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization WHERE [CategoryID]=@CategoryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object returnScalar = myCommand.ExecuteScalar();
                if (returnScalar != null)
                {
                    returnResult = Convert.ToString(returnScalar);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Returns the category's image name and URL with its localized Title and Description,
        /// cached per portal, category and locale.
        /// </summary>
        public static DataSet SelectLocalizedCategoryTitleDescription(int PortalID, int CategoryID, string LocaleCode)
        {
            // For example, PortalID 0, CategoryID 12 and LocaleCode "en-US" produce the key
            // LocalizedCategory0_12_en-US. A cache hit returns that DataSet without touching the
            // database.
            String key = String.Format("LocalizedCategory{0}_{1}_{2}", PortalID, CategoryID, LocaleCode);
            DataSet CachedDataSet = (DataSet)DataCache.GetCache(key);
            if (CachedDataSet != null)
                return CachedDataSet;
            // On a miss, a new DataSet is filled and stored under the same key, so later calls
            // with the same three values are served from the cache while the entry stays there.
            CachedDataSet = new DataSet();

            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string ObjFormat = ConnectionManager.GetObjectQualifier();
                // The INNER JOIN returns a row only when a localization row exists for this
                // CategoryID and LocaleCode. Within such a row, ISNULL falls back to the
                // DefaultTitle and DefaultDescription columns when the localized Title or
                // Description is NULL.
                SqlCommand myCommand = new SqlCommand("SELECT " + ObjFormat + "LanraVexGallery_Categories.CategoryID, " + ObjFormat + "LanraVexGallery_Categories.ImageName, " + ObjFormat + "LanraVexGallery_Categories.ImageUrl, ISNULL(" + ObjFormat + "LanraVexGallery_CategoriesLocalization.Title,DefaultTitle)as Title, ISNULL(" + ObjFormat + "LanraVexGallery_CategoriesLocalization.Description,DefaultDescription)as Description FROM " + ObjFormat + "LanraVexGallery_Categories INNER JOIN " + ObjFormat + "LanraVexGallery_CategoriesLocalization ON " + ObjFormat + "LanraVexGallery_Categories.CategoryID = " + ObjFormat + "LanraVexGallery_CategoriesLocalization.CategoryID WHERE " + ObjFormat + "LanraVexGallery_Categories.CategoryID=@CategoryID AND " + ObjFormat + "LanraVexGallery_CategoriesLocalization.LocaleCode=@LocaleCode", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand);
                myAdapter.Fill(CachedDataSet, "Locals");
                // An empty result, when no localization exists, is cached like any other. A later
                // insert for the same key is therefore not seen here while that entry remains.
                CacheController.SetCache(key, CachedDataSet);
            }
            return CachedDataSet;
        }

        /// <summary>
        /// Returns every column of the matching localization rows in a table named Locals, without
        /// caching. The table is present but empty when nothing matches the category, locale and
        /// portal.
        /// </summary>
        public static DataSet GetCategoryContentLocalization(int CategoryID, string LocaleCode, int PortalID)
        {
            DataSet CachedDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization WHERE [CategoryID]=@CategoryID AND [LocaleCode]=@LocaleCode AND PortalID=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                myAdapter.Fill(CachedDataSet, "Locals");
            }
            return CachedDataSet;
        }

        /// <summary>
        /// Same lookup as SelectLocalizedCategoryTitle but for Description. It returns an empty
        /// string when no row matches or when the stored value is NULL.
        /// </summary>
        public static string SelectLocalizedCategoryDescription(int CategoryID, string LocaleCode, int PortalID)
        {
            string returnResult = "";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT [Description] FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization WHERE [CategoryID]=@CategoryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID", myConnection);
                myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object returnScalar = myCommand.ExecuteScalar();
                if (returnScalar != null)
                {
                    returnResult = Convert.ToString(returnScalar);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Returns every localization row of the category in the given portal, across all locales,
        /// in table Locals. An empty table means the category has no localizations in that portal.
        /// </summary>
        public static DataSet GetCategoryLocalizedLanguages(int CategoryID, int PortalID)
        {
            DataSet CachedDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_CategoriesLocalization WHERE [CategoryID]=@CategoryID AND PortalID=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                myAdapter.Fill(CachedDataSet, "Locals");
            }
            return CachedDataSet;
        }
        #endregion

        #region GaleryLocalization

        /// <summary>
        /// Gallery counterpart of InsertCategoryContentLocalization, writing to
        /// LanraVexGallery_GalleryLocalization with GalleryID, LocaleCode and PortalID as the
        /// identifying columns. It returns the rows inserted and does not check for an existing
        /// row.
        /// </summary>
        public static int InsertGalleryContentLocalization(int GalleryID, int PortalID, string LocaleCode, string LocaleString, string Title, string Description)
        {
            int returnResult = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("INSERT INTO " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization ([GalleryID],[LocaleCode],[LocaleString],[Title],[Description],[PortalID]) VALUES (@GalleryID,@LocaleCode,@LocaleString,@Title,@Description,@PortalID)", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                // This insert declares Title at 150 and Description at 1500 characters, so longer
                // values are sent cut to those lengths.
                myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 150).Value = Title;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 1500).Value = Description;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                returnResult = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return returnResult;
        }
        /// <summary>
        /// Changes Title and Description on the gallery localization row matched by GalleryID,
        /// LocaleCode and PortalID. It returns 0 when no such row exists; in that case
        /// InsertGalleryContentLocalization is the call that creates the row.
        /// </summary>
        public static int UpdateGalleryContentLocalization(int GalleryID, int PortalID, string LocaleCode, string LocaleString, string Title, string Description)
        {
            int returnResult = 0;
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("UPDATE " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization SET [Title] = @Title, [Description] = @Description WHERE [GalleryID] = @GalleryID AND [LocaleCode] = @LocaleCode AND [PortalID] = @PortalID", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@LocaleString", SqlDbType.NVarChar, 150).Value = LocaleString;
                // For this update, Title is declared at 500 characters and Description at 2000.
                myCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 500).Value = Title;
                myCommand.Parameters.Add("@Description", SqlDbType.NVarChar, 2000).Value = Description;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                returnResult = myCommand.ExecuteNonQuery();
                myCommand.Dispose();
            }
            return returnResult;
        }
        /// <summary>
        /// Returns true when at least one gallery localization row exists for the gallery, locale
        /// and portal.
        /// </summary>
        public static bool CheckForGalleryContentLocalization(int GalleryID, string LocaleCode, int PortalID)
        {
            bool returnResult = false;
            DataSet foundedRows = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization WHERE [GalleryID]=@GalleryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                myAdapter.Fill(foundedRows, "Locals");
            }
            // Fill always creates the Locals table even for an empty result, so Tables[0] exists,
            // and a row count of 0 gives false.
            if (foundedRows.Tables[0].Rows.Count > 0)
            {
                returnResult = true;
            }
            return returnResult;
        }
        /// <summary>
        /// Returns the localized gallery Title, or an empty string when no row matches
        /// (ExecuteScalar gives null) or when the Title is NULL (DBNull converts to an empty
        /// string).
        /// </summary>
        public static string SelectLocalizedGalleryTitle(int GalleryID, string LocaleCode, int PortalID)
        {
            string returnResult = "";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT [Title] FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization WHERE [GalleryID]=@GalleryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object returnScalar = myCommand.ExecuteScalar();
                if (returnScalar != null)
                {
                    returnResult = Convert.ToString(returnScalar);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Returns every column of the matching gallery localization rows in table Locals, without
        /// caching. The table is empty when nothing matches.
        /// </summary>
        public static DataSet GetGalleryContentLocalization(int GalleryID, string LocaleCode, int PortalID)
        {
            DataSet CachedDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization WHERE [GalleryID]=@GalleryID AND [LocaleCode]=@LocaleCode AND PortalID=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                myAdapter.Fill(CachedDataSet, "Locals");
            }
            return CachedDataSet;
        }
        /// <summary>
        /// Same lookup as SelectLocalizedGalleryTitle but for Description, with the same
        /// empty-string result for a missing row or a NULL value.
        /// </summary>
        public static string SelectLocalizedGalleryDescription(int GalleryID, string LocaleCode, int PortalID)
        {
            string returnResult = "";
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                SqlCommand myCommand = new SqlCommand("SELECT [Description] FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization WHERE [GalleryID]=@GalleryID AND [LocaleCode]=@LocaleCode AND [PortalID]=@PortalID", myConnection);
                myCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                myCommand.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = LocaleCode;
                myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                object returnScalar = myCommand.ExecuteScalar();
                if (returnScalar != null)
                {
                    returnResult = Convert.ToString(returnScalar);
                }
            }
            return returnResult;
        }

        /// <summary>
        /// Returns every localization row of the gallery in the given portal, across all locales,
        /// in table Locals. An empty table means the gallery has no localizations in that portal.
        /// </summary>
        public static DataSet GetGalelryLocalizedLanguages(int GalleryID, int PortalID)
        {
            DataSet CachedDataSet = new DataSet();
            using (SqlConnection myConnection = ConnectionManager.GetDBConnection())
            {
                string cmdText = "SELECT * FROM " + ConnectionManager.GetObjectQualifier() + "LanraVexGallery_GalleryLocalization WHERE [GalleryID]=@GalleryID AND PortalID=@PortalID";
                SqlCommand cmd = new SqlCommand(cmdText, myConnection);
                cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                SqlDataAdapter myAdapter = new SqlDataAdapter(cmd);
                myAdapter.Fill(CachedDataSet, "Locals");
            }
            return CachedDataSet;
        }

        #endregion

    } 
}
