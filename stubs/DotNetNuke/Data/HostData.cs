// Stand-in for DotNetNuke (DNN host): the one place where the stand-in reads and writes DNN's core tables
// (Users, Portals, Roles, Tabs, Modules, settings...) through System.Data.SqlClient with the SiteSqlServer
// connection string. Table names take the data provider's databaseOwner and objectQualifier.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework.Providers;

namespace DotNetNuke.Data
{
    internal static class HostData
    {
        private static string _prefix;

        /// <summary>"{databaseOwner}{objectQualifier}" from the "data" provider settings, e.g. "dbo.dnn_".</summary>
        internal static string Prefix
        {
            get
            {
                if (_prefix == null)
                {
                    string owner = string.Empty, qualifier = string.Empty;
                    ProviderConfiguration configuration = ProviderConfiguration.GetProviderConfiguration("data");
                    if (configuration != null && configuration.DefaultProvider != null)
                    {
                        var provider = configuration.Providers[configuration.DefaultProvider] as Provider;
                        if (provider != null)
                        {
                            owner = provider.Attributes["databaseOwner"] ?? string.Empty;
                            qualifier = provider.Attributes["objectQualifier"] ?? string.Empty;
                        }
                    }
                    if (owner != string.Empty && !owner.EndsWith(".")) owner += ".";
                    if (qualifier != string.Empty && !qualifier.EndsWith("_")) qualifier += "_";
                    _prefix = owner + qualifier;
                }
                return _prefix;
            }
        }

        /// <summary>Replaces {Table} tokens (word in braces) with the prefixed table name.</summary>
        internal static string Sql(string sql)
        {
            var result = new System.Text.StringBuilder(sql.Length + 32);
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (c == '{')
                {
                    int end = sql.IndexOf('}', i);
                    if (end > i)
                    {
                        result.Append(Prefix).Append(sql, i + 1, end - i - 1);
                        i = end + 1;
                        continue;
                    }
                }
                result.Append(c);
                i++;
            }
            return result.ToString();
        }

        private static SqlCommand Command(SqlConnection connection, string sql, object[] parameters)
        {
            var command = new SqlCommand(Sql(sql), connection);
            for (int i = 0; i + 1 < parameters.Length; i += 2)
            {
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>Runs a query; parameters come as name/value pairs ("@PortalID", 0, ...).</summary>
        internal static DataTable Table(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(Config.GetConnectionString()))
            using (SqlCommand command = Command(connection, sql, parameters))
            using (var adapter = new SqlDataAdapter(command))
            {
                var table = new DataTable();
                adapter.Fill(table);
                return table;
            }
        }

        internal static DataRow Row(string sql, params object[] parameters)
        {
            DataTable table = Table(sql, parameters);
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        internal static List<T> List<T>(Func<DataRow, T> map, string sql, params object[] parameters)
        {
            var list = new List<T>();
            foreach (DataRow row in Table(sql, parameters).Rows) list.Add(map(row));
            return list;
        }

        internal static object Scalar(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(Config.GetConnectionString()))
            using (SqlCommand command = Command(connection, sql, parameters))
            {
                connection.Open();
                object value = command.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        internal static int Execute(string sql, params object[] parameters)
        {
            using (var connection = new SqlConnection(Config.GetConnectionString()))
            using (SqlCommand command = Command(connection, sql, parameters))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        // Typed reads of a row's column, tolerant of a missing column or NULL.
        internal static int Int(DataRow row, string column, int fallback = -1)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return fallback;
            return Convert.ToInt32(row[column]);
        }

        internal static string Str(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return string.Empty;
            return Convert.ToString(row[column]);
        }

        internal static bool Bool(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return false;
            object value = row[column];
            if (value is bool) return (bool)value;
            return Convert.ToInt64(value) != 0;
        }

        internal static DateTime Date(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return DateTime.MinValue;
            return Convert.ToDateTime(row[column]);
        }

        internal static Guid Guid(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return System.Guid.Empty;
            object value = row[column];
            return value is Guid ? (Guid)value : new Guid(Convert.ToString(value));
        }
    }
}
