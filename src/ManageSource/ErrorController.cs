/*
 * Records exceptions in a SQL Server error-log table through the connection string given at
 * construction, with a fresh database wrapper per call. Callers can probe for the table and create
 * it. Each InsertErrorLog call first purges rows older than 60 days, then inserts the new error.
 * Failures in creating, purging or inserting are shown in a message box instead of being thrown.
 */
using DatabaseWrapper;
using System;
using System.Windows.Forms;

namespace FileTransferExport
{
    public class ErrorController
    {
        private string _connectionString;
        public ErrorController(string connectionString)
        {
            _connectionString = connectionString;
        }
        /// <summary>
        /// Any exception from the probe query counts as the table being absent, so this returns
        /// false for connection failures too.
        /// </summary>
        public bool CheckIfApplicationLogTableExists()
        {
            try
            {
                var sql = new SQLDatabaseWrapper(_connectionString);
                sql.ExecuteQuery("SELECT TOP 1 log_id FROM [dbo].[application_error_log]");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public bool CreateErrorLogTable()
        {
            try
            {
                var sql = new SQLDatabaseWrapper(_connectionString);
                sql.ExecuteQuery(@"CREATE TABLE [dbo].[application_error_log](
	[log_id] [int] IDENTITY(1,1) NOT NULL,
	[log_message] [nvarchar](max) NOT NULL,
	[inner_exception] [nvarchar](max) NULL,
	[source] [nvarchar](max) NULL,
	[stack_trace] [nvarchar](max) NULL,
	[log_date] [date] NOT NULL,
 CONSTRAINT [PK_dbo_application_error_log] PRIMARY KEY NONCLUSTERED 
(
	[log_id] ASC
)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
) ON [PRIMARY]");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " Please contact us at support@vendor.example for assistance.", "Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        /// <summary>
        /// The purge runs before the insert, so the new row is never a purge candidate.
        /// </summary>
        public void InsertErrorLog(Exception exception)
        {
            CheckOldErrorLogs();
            InsertError(exception);
        }
        private void CheckOldErrorLogs()
        {
            try
            {
                var sql = new SQLDatabaseWrapper(_connectionString);
                // Rows whose date is more than 60 days before today are deleted: a row from 61
                // days back goes, one from exactly 60 days back stays.
                sql.ExecuteQuery("DELETE FROM [dbo].[application_error_log] WHERE datediff(day, [log_date], GETDATE())  > 60");
            }
            catch (Exception ex)
            {
                // This goes to InsertError directly rather than InsertErrorLog, so a failing purge
                // does not trigger another purge.
                InsertError(ex);
                MessageBox.Show(ex.Message + " Please contact us at support@vendor.example for assistance.", "Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        private void InsertError(Exception exception)
        {
            try
            {
                var sql = new SQLDatabaseWrapper(_connectionString);
                // Single quotes are removed from each text value so it stays inside its quoted
                // literal; a missing inner exception is stored as an empty string, and the server
                // supplies the date.
                sql.ExecuteQuery($"INSERT INTO [dbo].[application_error_log] ([log_message] ,[inner_exception] ,[source] ,[stack_trace] ,[log_date]) VALUES ('{exception.Message.Replace("'", "")}' ,'{(exception.InnerException != null ? exception.InnerException.ToString().Replace("'", "") : string.Empty)}' ,'{exception.Source.Replace("'", "")}' ,'{exception.StackTrace.Replace("'", "")}' ,GETDATE())");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " Please contact us at support@vendor.example for assistance.", "Error message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
