/*
 * Resolves the database registered as ACMConnectionString through the Enterprise Library container
 * and runs SQL commands against it. BaseDAL fetches that Database object on first use and keeps it
 * per instance. LegacyDB is a process-wide singleton that reads the connection string through a
 * short-lived BaseDAL and opens a new SqlConnection for each command.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using Microsoft.Practices;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Microsoft.Practices.EnterpriseLibrary.Data.Instrumentation;

namespace SYSALIN.ApprovalCenterMiddleWare.DAL.Base
{
    public class BaseDAL : IDisposable
    {
        private Database _defaultDB;
        public Database DefaultDB
        {
            get
            {
                // Resolution happens once per BaseDAL instance, so separate instances each do
                // their own lookup.
                if (_defaultDB == null)
                {
                    _defaultDB = EnterpriseLibraryContainer.Current.GetInstance<Database>("ACMConnectionString");
                }
                return _defaultDB;
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public sealed class LegacyDB
    {
        private static volatile LegacyDB _instance;
        private static object syncRoot = new Object();
        private LegacyDB() { }
        public static LegacyDB Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second null check inside the lock stops two threads that both saw
                        // null from each creating an instance, and volatile makes the stored
                        // reference visible to other threads.
                        if (_instance == null)
                            _instance = new LegacyDB();
                    }
                }
                return _instance;
            }
        }
        //Fetch the connection string
        internal string DBConnectionString
        {
            get
            {
                string ConnectionString = string.Empty;
                // A new BaseDAL is built on every read, so the container lookup repeats each time.
                using (BaseDAL dal = new BaseDAL())
                {
                    ConnectionString = dal.DefaultDB.ConnectionString;
                }
                return ConnectionString;
            }
        }

        internal int ExecuteNonQuery(SqlCommand sqlCommand)
        {
            int result = -1;
            try
            {
                using (SqlConnection sqlConnection = new SqlConnection(LegacyDB.Instance.DBConnectionString))
                {
                    sqlConnection.Open();
                    // The caller's command is left bound to this connection, which the using block
                    // disposes on exit.
                    sqlCommand.Connection = sqlConnection;
                    result = sqlCommand.ExecuteNonQuery();
                    sqlConnection.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return result;
        }
    }
}
