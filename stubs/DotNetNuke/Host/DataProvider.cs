// Stand-in for DotNetNuke (DNN host): the data provider's script runner (DataProvider.ExecuteScript), which DNN's
// installer uses for its own and each module's .SqlDataProvider scripts: tokens replaced, batches split on GO lines.
using System;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Data
{
    public class DataProvider
    {
        private static readonly DataProvider _instance = new DataProvider();
        private static readonly Regex GoLine = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public static DataProvider Instance()
        {
            return _instance;
        }

        public string ConnectionString
        {
            get { return Config.GetConnectionString(); }
        }

        /// <summary>The provider's databaseOwner, ending in "." when set.</summary>
        public string DatabaseOwner
        {
            get
            {
                string owner = Attribute("databaseOwner");
                return owner != string.Empty && !owner.EndsWith(".") ? owner + "." : owner;
            }
        }

        /// <summary>The provider's objectQualifier, ending in "_" when set.</summary>
        public string ObjectQualifier
        {
            get
            {
                string qualifier = Attribute("objectQualifier");
                return qualifier != string.Empty && !qualifier.EndsWith("_") ? qualifier + "_" : qualifier;
            }
        }

        private static string Attribute(string name)
        {
            ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
            if (configuration == null || configuration.DefaultProvider == null) return string.Empty;
            var provider = configuration.Providers[configuration.DefaultProvider] as Provider;
            return provider == null ? string.Empty : provider.Attributes[name] ?? string.Empty;
        }

        /// <summary>
        /// Runs a script: {databaseOwner} and {objectQualifier} replaced, split into batches on GO lines, each batch
        /// run in turn. Returns the errors (batch and message), empty when all batches ran.
        /// </summary>
        public virtual string ExecuteScript(string script)
        {
            script = script.Replace("{databaseOwner}", DatabaseOwner).Replace("{objectQualifier}", ObjectQualifier);
            var errors = new StringBuilder();
            using (var connection = new SqlConnection(ConnectionString))
            {
                connection.Open();
                foreach (string batch in GoLine.Split(script))
                {
                    if (batch.Trim().Length == 0) continue;
                    try
                    {
                        using (var command = new SqlCommand(batch, connection))
                        {
                            command.CommandTimeout = 300;
                            command.ExecuteNonQuery();
                        }
                    }
                    catch (SqlException ex)
                    {
                        errors.AppendLine(ex.Message);
                        errors.AppendLine(batch.Trim());
                        errors.AppendLine();
                    }
                }
            }
            return errors.ToString();
        }
    }
}
