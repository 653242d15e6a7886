/*
 * Runs one SQL statement per call on a fresh connection from the stored connection string and
 * returns the affected-row count.
 */
using System.Data.SqlClient;

namespace DatabaseWrapper
{
    public class SQLDatabaseWrapper
    {
        private string _connectionString;
        public SQLDatabaseWrapper(string connectionString)
        {
            _connectionString = connectionString;
        }
        public int ExecuteQuery(string query)
        {
            using (var connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                // For statements such as SELECT, ExecuteNonQuery returns -1.
                return new SqlCommand(query, connection).ExecuteNonQuery();
            }
        }
    }
}
