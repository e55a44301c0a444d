// Stand-in for System.Data.OleDb with Jet's provider, which Mono lacks: the SQL goes, as given, to
// Mono.Data.Sqlite on the file that the connection string's Data Source names (an SQLite file).
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	public class OleDbException : Exception
	{
		public OleDbException(string message) : base(message)
		{
		}
		/// <summary>
		/// Here Errors is an array holding this exception itself, unlike System.Data.OleDb, whose
		/// Errors is an OleDbErrorCollection.
		/// </summary>
		public Exception[] Errors
		{
			get
			{
				return new Exception[] { this };
			}
		}
	}

	public class OleDbConnection
	{
		internal SqliteConnection Connection;
		private string mFile = "";

		public OleDbConnection(string connectionString)
		{
			foreach(string part in connectionString.Split(';'))
			{
				if(part.Trim().StartsWith("Data Source=", StringComparison.OrdinalIgnoreCase))
					mFile = part.Trim().Substring(12).Replace('\\', Path.DirectorySeparatorChar);
			}
		}
		public void Open()
		{
			if(!File.Exists(mFile))
				throw new OleDbException("Could not find file '" + mFile + "'.");
			Connection = new SqliteConnection("Data Source=" + mFile);
			Connection.Open();
		}
	}

	public class OleDbParameterCollection
	{
		private SqliteCommand mCommand;

		internal OleDbParameterCollection(SqliteCommand command)
		{
			mCommand = command;
		}
		public void AddWithValue(string name, object value)
		{
			// Jet binds ? by position; Mono.Data.Sqlite does so only for unnamed parameters.
			mCommand.Parameters.Add(new SqliteParameter { Value = value });
		}
	}

	public class OleDbCommand
	{
		private SqliteCommand mCommand;
		public OleDbParameterCollection Parameters;

		public OleDbCommand(string sql, OleDbConnection connection)
		{
			// Takes the Sqlite connection now, so a command made before Open has none, unlike
			// OleDbCommand, which uses its connection when it executes.
			mCommand = new SqliteCommand(sql, connection.Connection);
			Parameters = new OleDbParameterCollection(mCommand);
		}
		public OleDbDataReader ExecuteReader()
		{
			try
			{
				return new OleDbDataReader(mCommand.ExecuteReader());
			}
			catch(SqliteException x)
			{
				throw new OleDbException(x.Message);
			}
		}
		public int ExecuteNonQuery()
		{
			try
			{
				return mCommand.ExecuteNonQuery();
			}
			catch(SqliteException x)
			{
				throw new OleDbException(x.Message);
			}
		}
	}

	public class OleDbDataReader
	{
		private SqliteDataReader mReader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			mReader = reader;
		}
		public bool Read()
		{
			return mReader.Read();
		}
		public object GetValue(int ordinal)
		{
			return mReader.GetValue(ordinal);
		}
		public void Close()
		{
			mReader.Close();
		}
	}
}
