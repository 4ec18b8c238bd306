/*
 * Runs stored procedures and SQL text against a SQL Server database whose connection string is
 * found by name in the application configuration. NewConnection turns that name into a
 * SqlConnection, and ADOUtility keeps the name along with its own connection. Every public method
 * first calls OpenConnection, which opens the connection if needed and builds a fresh SqlCommand,
 * then fills the command, runs it and closes the connection. The two reader methods differ: they
 * return an open reader that closes the connection when the caller closes it. After Dispose, the
 * next call rebuilds the connection from the stored name.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace serviceGetBookISBN
{
	public class NewConnection
	{
		SqlConnection _objConnection;
		string _CONNECTION_STRING;

		public string CONNECTION_STRING { get { return _CONNECTION_STRING; } }
		/// <summary>
		/// Reads the named entry from the configuration's connection strings section. A name with
		/// no entry gives null there, so reading ConnectionString throws. Each call replaces both
		/// stored values, so CONNECTION_STRING shows the last name resolved.
		/// </summary>
		public SqlConnection CreateConnection(string senderid)
		{

			_objConnection = new SqlConnection(ConfigurationManager.ConnectionStrings[senderid].ConnectionString);
			_CONNECTION_STRING = ConfigurationManager.ConnectionStrings[senderid].ConnectionString;

			return _objConnection;
		}
	}
    public class ADOUtility : NewConnection, IDisposable
    {
        // declare variables
        SqlConnection _connection;
        /// <summary>
        /// Each OpenConnection call replaces this with a new command, so parameters from one call
        /// never carry over to the next.
        /// </summary>
        SqlCommand _command;
        SqlDataAdapter _adapter;
        SqlDataReader _reader;

        /// <summary>
        /// Each instance keeps its own sender name, which it uses when it recreates its connection
        /// after Dispose.
        /// </summary>
        private string _Senderid;
        public string Senderid
        {
            get
            {
                return _Senderid;
            }
            set
            {

            }
        }

        // super constructor
        public ADOUtility(string sender)
        {
            _Senderid = sender;
            // The connection is created here but not opened; OpenConnection opens it on first use.
            _connection = CreateConnection(_Senderid);
        }


        // open connect
        private void OpenConnection()
        {
            // This is null only after Dispose, so one instance can still be used after disposal.
            if (_connection == null)
            {
                _connection = CreateConnection(_Senderid);
            }
            if (_connection.State == ConnectionState.Closed)
            {
                _connection.Open();
            }
            _command = new SqlCommand();
            _command.Connection = _connection;
        }

        // close connection
        private void CloseConnection()
        {
            if (_connection.State == ConnectionState.Open)
                _connection.Close();
        }

        // dispose object
        public void Dispose()
        {
            if (_connection != null)
                _connection.Dispose();
            _connection = null;
        }

        // get datatable
        public DataTable GetDataTable(string _procedureName, SqlParameter[] _Parameters)
        {
            // open connection
            OpenConnection();

            // create datatable
            DataTable _dTable = new DataTable();
            _adapter = new SqlDataAdapter();

            _command.CommandType = CommandType.StoredProcedure;
            _command.CommandText = _procedureName;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            _adapter.SelectCommand = _command;
            // A SqlParameter can belong to only one command's collection, and the previous command
            // keeps its parameters. So the same SqlParameter objects cannot be passed to a second
            // call.
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }
            // Fill uses the connection that is already open and leaves it open, so the
            // CloseConnection below is needed. If Fill throws, the connection stays open until
            // Dispose.
            _adapter.Fill(_dTable);
            CloseConnection();
            return _dTable;
        }
        public DataTable GetDataTable(string _Query)
        {
            // open connection
            OpenConnection();

            // create datatable
            DataTable _dTable = new DataTable();
            _adapter = new SqlDataAdapter();

            _command.CommandType = CommandType.Text;
            _command.CommandText = _Query;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            _adapter.SelectCommand = _command;

            _adapter.Fill(_dTable);
            CloseConnection();
            return _dTable;
        }

        // sqldatareader 
        public SqlDataReader GetDataReader(string _procedureName, SqlParameter[] _Parameters)
        {

            // open connection
            OpenConnection();

            // create datatable & parameters
            _command.CommandType = CommandType.StoredProcedure;
            _command.CommandText = _procedureName;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }

            // CommandBehavior.CloseConnection ties the connection to the reader. The connection
            // stays open until the caller closes or disposes the reader, which is why this method
            // does not call CloseConnection.
            _reader = _command.ExecuteReader(CommandBehavior.CloseConnection);
            return _reader;
        }
		public SqlDataReader GetDataReaderWithOutParam(string _Query)
		{
			// open connection
			OpenConnection();

			// create datatable & parameters
			_command.CommandType = CommandType.Text;
			_command.CommandText = _Query;
			if (_command.Parameters.Count > 0) _command.Parameters.Clear();


			// As in GetDataReader, closing the returned reader closes the connection.
			_reader = _command.ExecuteReader(CommandBehavior.CloseConnection);
			return _reader;
		}

		// NonExecuteQuery
		public int ExecuteNonQuery(string _procedureName, SqlParameter[] _Parameters)
        {
            // open connection
            OpenConnection();

            // create datatable & parameters
            _command.CommandType = CommandType.StoredProcedure;
            _command.CommandText = _procedureName;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }
            // Returns the rows affected as SQL Server reports them; if the procedure sets NOCOUNT
            // ON, this is -1.
            int _count = _command.ExecuteNonQuery();
            // close connection
            CloseConnection();
            return _count;
        }

        public bool IsExist(string _procedureName, SqlParameter[] _Parameters)
        {
            // open connection
            OpenConnection();

            // create datatable & parameters
            _command.CommandType = CommandType.StoredProcedure;
            _command.CommandText = _procedureName;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }

            // ExecuteScalar gives the first column of the first row. With no rows it gives null,
            // which Convert.ToInt32 turns into 0, so the method returns false; a scalar of 3
            // returns true.
            int _count = Convert.ToInt32(_command.ExecuteScalar());
            // close connection
            CloseConnection();

            if (_count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int Return_Parameter_NonExecuteQuery(string _procedureName, SqlParameter[] _Parameters, SqlParameter[] _Outputparameter)
        {
            // open connection
            OpenConnection();

            // create datatable & parameters
            SqlParameter Parm = new SqlParameter();
            _command.CommandType = CommandType.StoredProcedure;
            _command.CommandText = _procedureName;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }
            //For Through Add outputparameter In Storedprocedure

            foreach (SqlParameter param in _Outputparameter)
            {
                Parm = param;

                _command.Parameters.Add(Parm);
                // Direction is set after Add by looking the parameter up by name, so a parameter
                // passed in as Input is still turned into Output.
                _command.Parameters[Parm.ParameterName].Direction = ParameterDirection.Output;

            }

            _command.ExecuteNonQuery();
            // After the loop, Parm holds the last output parameter, so only its value is returned.
            // With outputs @Id then @Total, the method returns @Total, and @Id's value stays on
            // the caller's own SqlParameter object.
            int _InsertId = Convert.ToInt32(_command.Parameters[Parm.ParameterName].Value);
            CloseConnection();
            return _InsertId;
        }




        public int NonExecuteQueryWithoutParam(string _Query)
        {
            // open connection
            OpenConnection();

            _command.CommandType = CommandType.Text;
            _command.CommandText = _Query;

            // This overload takes no parameters, so every value must already be written into
            // _Query.
            int _count = _command.ExecuteNonQuery();
            // close connection
            CloseConnection();
            return _count;
        }

        public int NonExecuteQueryWithParam(string _Query, SqlParameter[] _Parameters)
        {
            // open connection
            OpenConnection();


            // Names in _Query, such as @Id, bind to the SqlParameter objects below by name.
            _command.CommandType = CommandType.Text;
            _command.CommandText = _Query;
            if (_command.Parameters.Count > 0) _command.Parameters.Clear();
            foreach (SqlParameter param in _Parameters)
            {
                _command.Parameters.Add(param);
            }

            int _count = _command.ExecuteNonQuery();
            // close connection
            CloseConnection();
            return _count;
        }

        
    }
}
