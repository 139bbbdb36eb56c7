/*
 * Gives the service one shared SQL Server connection and command for running raw SQL text.
 * GetInstance creates the single instance on first use, and its constructor builds the connection
 * from a fixed connection string. QueryToDB and NonQueryToDB open the connection when needed, set
 * the command text and execute it, all while holding the same lock used for creation. Failures are
 * swallowed and reported only through the return value.
 */
using System;
using Shoozla.DataModel.Helper;
using System.Data.SqlClient;

namespace ShoozlaWCFService
{
    public class DBHelperInstance
    {

        private static string _userName = "appuser";
        private static string _password = "<PASSWORD>";
        private static string _dataSource = "tcp:sql.example";
        private static string _databaseName = "appdatabase";
        /// <summary>
        /// The connection and command are static and are created once, so every caller shares the
        /// same pair.
        /// </summary>
        private static SqlConnection _conn = null;
        private static SqlCommand _command = null;
        private static DBHelperInstance _instance = null;
        // one lock for the shared connection and command, and for creating the instance
        private static readonly object _syncRoot = new object();


        /// <summary>
        /// Being private, the constructor can be reached only through GetInstance.
        /// </summary>
        private DBHelperInstance()
        {
            Initialize();  
        }

        private void Initialize()
        {

            // The null checks make Initialize create only what is missing, so the shared objects
            // are never replaced.
            if (_conn == null)
            {
                _conn = new SqlConnection(ConnectionString().ToString());
            }
            if (_command == null)
            {
                _command = _conn.CreateCommand();
            }
        }


        /// <summary>
        /// The lock ensures that concurrent first calls create exactly one instance.
        /// </summary>
        public static DBHelperInstance GetInstance()
        {
            lock (_syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new DBHelperInstance();
                }
                return _instance;
            }
            
        }

        private SqlConnectionStringBuilder ConnectionString()
        {            
                // With Encrypt true and TrustServerCertificate false, the server's certificate
                // must validate against trusted roots before the connection opens.
                return new SqlConnectionStringBuilder()
                {
                    DataSource = _dataSource,
                    InitialCatalog = _databaseName,
                    Encrypt = true,
                    TrustServerCertificate = false,
                    UserID = _userName,
                    Password = _password
                };
        }

        /// <summary>
        /// Returns an open reader on the shared connection, or null if opening or executing fails.
        /// The reader is used after the lock is released, so the caller should close it before the
        /// next call on this instance.
        /// </summary>
        public SqlDataReader QueryToDB(string Query)
        {
            SqlDataReader reader = null;
            try
            {
                lock (_syncRoot)
                {
                    // The connection stays open between calls and is opened only when it is not
                    // already open.
                    if (_conn.State != System.Data.ConnectionState.Open)
                    {
                        _conn.Open();
                    }
                    _command.CommandText = Query;
                    reader = _command.ExecuteReader();
                }
            }
            catch (Exception)
            {
                reader = null;
            }
            return reader;        
        }

        /// <summary>
        /// It takes the received sql and it sends it to the database
        /// returns -1 if it fails -- otherwise it returns the numeber of rows updated
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public int NonQueryToDB(string query)
        {
            // A null or empty query returns 0, as if no rows changed, without touching the
            // database.
            if (String.IsNullOrEmpty(query))
            {
                return 0;
            }
            int rows = -1;
            try
            {
                lock (_syncRoot)
                {
                    if (_conn.State != System.Data.ConnectionState.Open)
                    {
                        _conn.Open();
                    }
                    _command.CommandText = query;
                    rows = _command.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
                // Any exception gives -1. ExecuteNonQuery itself also returns -1 for statements
                // other than insert, update and delete, so -1 alone does not prove a failure.
                rows = -1;
            }
            return rows;
        }

    }
}
