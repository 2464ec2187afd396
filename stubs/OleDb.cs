// Stand-in for the Jet OLE DB provider (Microsoft.Jet.OLEDB.4.0), which runs on Windows only:
// the System.Data.OleDb types that DBAccess uses, with only the members it calls, handing the
// work to SQLite through Mono.Data.Sqlite. The data file named by the connection string's Data
// source is created from the schema script of the same name (.sql) beside it when it is missing.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal class OleDbConnection
	{
		internal readonly SqliteConnection inner;

		public OleDbConnection(string connString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connString;
			string file = ((string)builder["Data source"]).Replace('\\', Path.DirectorySeparatorChar);
			inner = new SqliteConnection("Data Source=" + file);
			if(!File.Exists(file))
			{
				inner.Open();
				using(SqliteCommand create = new SqliteCommand(File.ReadAllText(Path.ChangeExtension(file, ".sql")), inner))
					create.ExecuteNonQuery();
				inner.Close();
			}
		}

		public ConnectionState State
		{
			get{return inner.State;}
		}

		public void Open()
		{
			inner.Open();
		}

		public void Close()
		{
			inner.Close();
		}
	}

	internal class OleDbCommand
	{
		internal readonly SqliteCommand inner = new SqliteCommand();
		private OleDbConnection connection;

		public OleDbCommand()
		{ }

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			Connection = connection;
		}

		public OleDbConnection Connection
		{
			get{return connection;}
			set{connection = value; inner.Connection = value.inner;}
		}

		public CommandType CommandType
		{
			get{return inner.CommandType;}
			set{inner.CommandType = value;}
		}

		// Jet's @@IDENTITY is the key of the last insert on the connection.
		public string CommandText
		{
			get{return inner.CommandText;}
			set{inner.CommandText = value.Replace("@@IDENTITY", "last_insert_rowid()");}
		}

		public OleDbParameterCollection Parameters
		{
			get{return new OleDbParameterCollection(inner.Parameters);}
		}

		public int ExecuteNonQuery()
		{
			try
			{
				return inner.ExecuteNonQuery();
			}
			catch(SqliteException ex)
			{
				throw new OleDbException(ex);
			}
		}

		// AutoNumber and Long Integer values come back as Int32, as they do from Jet.
		public object ExecuteScalar()
		{
			try
			{
				object result = inner.ExecuteScalar();
				return result is long ? (object)Convert.ToInt32(result) : result;
			}
			catch(SqliteException ex)
			{
				throw new OleDbException(ex);
			}
		}
	}

	// "?" placeholders are bound by position, so the names given are not passed on.
	internal class OleDbParameterCollection
	{
		private readonly SqliteParameterCollection inner;

		internal OleDbParameterCollection(SqliteParameterCollection inner)
		{
			this.inner = inner;
		}

		public void AddWithValue(string parameterName, object value)
		{
			SqliteParameter parameter = new SqliteParameter();
			parameter.Value = value;
			inner.Add(parameter);
		}

		public void Clear()
		{
			inner.Clear();
		}
	}

	internal class OleDbDataAdapter
	{
		internal readonly SqliteDataAdapter inner;
		public readonly OleDbCommand SelectCommand;
		public event OleDbRowUpdatedEventHandler RowUpdated;

		public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
		{
			SelectCommand = new OleDbCommand(selectCommandText, new OleDbConnection(selectConnectionString));
			inner = new SqliteDataAdapter(SelectCommand.inner);
			inner.RowUpdated += delegate(object sender, RowUpdatedEventArgs e)
			{
				if(RowUpdated != null)
					RowUpdated(this, new OleDbRowUpdatedEventArgs(e, new OleDbCommand(e.Command.CommandText, SelectCommand.Connection)));
			};
		}

		public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType, string srcTable)
		{
			return inner.FillSchema(dataSet, schemaType, srcTable);
		}

		public int Fill(DataSet dataSet, string srcTable)
		{
			return inner.Fill(dataSet, srcTable);
		}

		public int Update(DataTable dataTable)
		{
			return inner.Update(dataTable);
		}
	}

	// Makes the INSERT, UPDATE and DELETE that the adapter's Update runs.
	internal class OleDbCommandBuilder
	{
		public OleDbCommandBuilder(OleDbDataAdapter adapter)
		{
			new SqliteCommandBuilder(adapter.inner);
		}
	}

	internal delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

	internal class OleDbRowUpdatedEventArgs
	{
		public readonly UpdateStatus Status;
		public readonly StatementType StatementType;
		public readonly OleDbCommand Command;

		internal OleDbRowUpdatedEventArgs(RowUpdatedEventArgs e, OleDbCommand command)
		{
			Status = e.Status;
			StatementType = e.StatementType;
			Command = command;
		}
	}

	internal class OleDbException : DbException
	{
		internal OleDbException(Exception inner) : base(inner.Message, inner)
		{ }
	}
}
