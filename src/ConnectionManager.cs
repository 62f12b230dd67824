/*
 * Opens SQL connections from the configured connection string and builds the owner and qualifier
 * prefix that goes before table names. Both parts of the prefix are read once from the default
 * "data" provider's attributes and then cached in static fields, so later calls skip the
 * configuration lookup. GetObjectQualifier calls GetDataBaseOwner and joins the two. For example,
 * owner "dbo" and qualifier "dnn" give "dbo.dnn_".
 */
using System;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;


namespace LanraVex.Modules.LanraVexGallery 
{
  /// <summary>
  /// Summary description for ConnectionManager.
  /// </summary>
  public class ConnectionManager
  {
    private static string _objectQualifier;
    private static string _dbOwner;

    /// <summary>
    /// Table names without owner or qualifier: callers put GetObjectQualifier() (owner + qualifier)
    /// in front of them, both as the table and as the prefix of its columns, so they take no brackets.
    /// </summary>
    public const string TableGallery = "LanraVexGallery_Galleries";
    public const string TableCategories = "LanraVexGallery_Categories";
    public const string TableMedia = "LanraVexGallery_Media";
    public const string TableUsers = "Users";
    public const string TableEditUsers = "ModulePermission";

    /// <summary>
    /// Returns the connection already open, and the caller owns it and must close or dispose it.
    /// </summary>
    public static SqlConnection GetDBConnection()
    {
      string strConn = Config.GetConnectionString().ToString();
      SqlConnection objConn = new SqlConnection(strConn);
      objConn.Open();

      return objConn;
    }

    public static string GetObjectQualifier()
    {
      if (_objectQualifier == null)
      {
        ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
        Provider _objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
        String _objProviderQualifier = _objProvider.Attributes["objectQualifier"];
        // The underscore is added only to a non-empty qualifier, so an empty one stays empty and
        // the prefix is just the owner.
        if (_objProviderQualifier != "" & _objProviderQualifier.EndsWith("_") != true)
        {
          _objProviderQualifier = _objProviderQualifier + "_";
        }
        _objectQualifier = _objProviderQualifier;
      }

      //Get the database owner name
      return GetDataBaseOwner() + _objectQualifier;
    }

    public static string GetDataBaseOwner()
    {
      if (_dbOwner == null)
      {
        ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration("data");
        Provider _objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
        String _objRepositoryOwner = _objProvider.Attributes["databaseOwner"];
        // The same rule applies to the owner with a dot, so "dbo" becomes "dbo." and an empty
        // owner stays empty.
        if (_objRepositoryOwner != "" & _objRepositoryOwner.EndsWith(".") != true)
        {
          _objRepositoryOwner = _objRepositoryOwner + ".";
        }
        _dbOwner = _objRepositoryOwner;
      }
      return _dbOwner;
    }

  }
}
