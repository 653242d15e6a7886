/*
 * Logs args[1] as an error to the database at connection string args[0], calling
 * CreateErrorLogTable first when CheckIfApplicationLogTableExists returns false.
 */
using System;

namespace FileTransferExport
{
    class Program
    {
        static void Main(string[] args)
        {
            var errorController = new ErrorController(args[0]);
            if (!errorController.CheckIfApplicationLogTableExists())
            {
                errorController.CreateErrorLogTable();
            }
            // The throw gives InsertErrorLog a real caught exception with a stack trace.
            try
            {
                throw new Exception(args[1]);
            }
            catch (Exception ex)
            {
                errorController.InsertErrorLog(ex);
            }
        }
    }
}
