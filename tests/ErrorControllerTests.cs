using DatabaseWrapper;
using System;
using Xunit;

namespace FileTransferExport
{
    public class ErrorControllerTests
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own Guid-named database.
        /// </summary>
        private string _connectionString = $"Server=127.0.0.1,14330;Database=t{Guid.NewGuid():N}";

        [Fact]
        public void CreatesTheMissingTable()
        {
            var errorController = new ErrorController(_connectionString);
            Assert.False(errorController.CheckIfApplicationLogTableExists());
            Assert.True(errorController.CreateErrorLogTable());
            Assert.True(errorController.CheckIfApplicationLogTableExists());
        }

        [Fact]
        public void InsertsTheErrorAndDeletesEntriesOlderThan60Days()
        {
            var errorController = new ErrorController(_connectionString);
            errorController.CreateErrorLogTable();
            var sql = new SQLDatabaseWrapper(_connectionString);
            sql.ExecuteQuery($"INSERT INTO application_error_log (log_message, log_date) VALUES ('61', '{DateTime.Today.AddDays(-61):yyyy-MM-dd}'), ('60', '{DateTime.Today.AddDays(-60):yyyy-MM-dd}')");
            errorController.InsertErrorLog(Assert.Throws<Exception>(new Action(() => throw new Exception("Don't", new Exception("inner")))));
            var delete = "DELETE FROM application_error_log WHERE log_message = ";
            // Zero rows deleted means the 61-day-old row was purged, while the 60-day-old one
            // survives.
            Assert.Equal(0, sql.ExecuteQuery(delete + "'61'"));
            Assert.Equal(1, sql.ExecuteQuery(delete + "'60'"));
            // The expected row stores "Don't" without its apostrophe and keeps the inner
            // exception's text in inner_exception.
            Assert.Equal(1, sql.ExecuteQuery(delete + "'Dont' AND inner_exception LIKE '%inner%'"));
        }
    }
}
