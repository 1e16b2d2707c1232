using System.Data;
using System.Data.SqlClient;

namespace MatchData
{
    /// <summary>
    /// Runs SQL against the database named by a connection string.
    /// </summary>
    public static class SqlHelper
    {
        /// <summary>
        /// Returns a reader over the command's result; disposing the reader closes its connection.
        /// </summary>
        public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            SqlConnection conn = new SqlConnection(connectionString);
            SqlCommand cmd = new SqlCommand(commandText, conn);
            cmd.CommandType = commandType;
            conn.Open();
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
