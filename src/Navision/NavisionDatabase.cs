using System;
using Microsoft.Data.Sqlite;

namespace Navision
{
  /// <summary>
  /// The one place that opens the Navision database: the SQLite file named by NAVISION_DB, else
  /// navision.db in the working folder.
  /// </summary>
  internal static class NavisionDatabase
  {
    /// <summary>
    /// Runs a query and hands each row to readRow.
    /// </summary>
    public static void Read(string sql, Action<SqliteDataReader> readRow, params SqliteParameter[] parameters)
    {
      var builder = new SqliteConnectionStringBuilder();
      builder.DataSource = Environment.GetEnvironmentVariable("NAVISION_DB") ?? "navision.db";
      builder.Mode = SqliteOpenMode.ReadOnly;
      using (var connection = new SqliteConnection(builder.ToString()))
      using (var command = connection.CreateCommand())
      {
        connection.Open();
        command.CommandText = sql;
        command.Parameters.AddRange(parameters);
        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
            readRow(reader);
        }
      }
    }
  }
}
