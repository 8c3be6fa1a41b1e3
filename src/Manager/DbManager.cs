using System.Data.SqlClient;
using Microsoft.Data.Sqlite;

namespace API_SOLMEVIA.Manager;

public class DbManager
{
    // Set by Program at start, so every DbManager reads the settings that the data context gets.
    public static IConfiguration Settings;

    public string UploadPathURL => Settings["UploadPath"];

    // Runs the SQL on the same SQLite file as SOLMEVIA_DEVContext, with GETDATE() registered for the given T-SQL.
    public void DB_WithParam(string sql, params SqlParameter[] parameters)
    {
        using var connection = new SqliteConnection(Settings.GetConnectionString("DefaultConnection"));
        connection.CreateFunction("GETDATE", () => DateTime.Now);
        connection.Open();
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var parameter in parameters)
        {
            command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value);
        }
        command.ExecuteNonQuery();
    }
}
