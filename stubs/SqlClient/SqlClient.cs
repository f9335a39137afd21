// Stand-in for SQL Server's client (System.Data.SqlClient): the members the product calls,
// handing on to PostgreSQL through Npgsql. A stored procedure P with parameters @a, @b runs as
// "select * from p(a => @a, b => @b)"; a ReturnValue parameter gets the first column of the
// first row; ExecuteXmlReader reads the rows of a function returning setof xml as one
// fragment. Compiled into each assembly that uses it, so its types are internal.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using Npgsql;
using NpgsqlTypes;

namespace System.Data.SqlClient
{
	internal class SqlConnection : IDisposable
	{
		internal readonly NpgsqlConnection Npgsql = new NpgsqlConnection();

		public SqlConnection()
		{
		}

		public SqlConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get { return Npgsql.ConnectionString; }
			set { Npgsql.ConnectionString = value; }
		}

		public ConnectionState State
		{
			get { return Npgsql.State; }
		}

		public void Open()
		{
			Npgsql.Open();
		}

		public void Close()
		{
			Npgsql.Close();
		}

		public void Dispose()
		{
			Npgsql.Dispose();
		}
	}

	internal class SqlParameter
	{
		public SqlParameter()
		{
		}

		public SqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public SqlParameter(string parameterName, SqlDbType dbType) : this(parameterName, dbType, 0)
		{
		}

		public SqlParameter(string parameterName, SqlDbType dbType, int size)
		{
			ParameterName = parameterName;
			SqlDbType = dbType;
			Size = size;
		}

		public string ParameterName { get; set; }
		public SqlDbType SqlDbType { get; set; }
		public int Size { get; set; }
		public object Value { get; set; }
		public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

		/// <summary>
		/// SqlDbType and Size are never read here: a string or null goes untyped and other values
		/// take the type Npgsql infers. System.Data.SqlClient instead sends the parameter with its
		/// declared type and size.
		/// </summary>
		internal NpgsqlParameter ToNpgsql()
		{
			NpgsqlParameter parameter = new NpgsqlParameter();
			parameter.ParameterName = ParameterName.TrimStart('@');
			object value = Value ?? DBNull.Value;
			if (value is string || value is DBNull)
			{
				// untyped, so that PostgreSQL converts it to the parameter's type
				parameter.NpgsqlDbType = NpgsqlDbType.Unknown;
			}
			parameter.Value = value;
			return parameter;
		}
	}

	internal class SqlParameterCollection : IEnumerable
	{
		private readonly ArrayList list = new ArrayList();

		public SqlParameter this[int index]
		{
			get { return (SqlParameter)list[index]; }
		}

		/// <summary>
		/// An unknown name gives null in this stub; System.Data.SqlClient's indexer throws an
		/// IndexOutOfRangeException instead.
		/// </summary>
		public SqlParameter this[string parameterName]
		{
			get
			{
				foreach (SqlParameter parameter in list)
				{
					if (string.Compare(parameter.ParameterName, parameterName, true) == 0)
					{
						return parameter;
					}
				}
				return null;
			}
		}

		public int Count
		{
			get { return list.Count; }
		}

		public SqlParameter Add(SqlParameter parameter)
		{
			list.Add(parameter);
			return parameter;
		}

		public SqlParameter Add(string parameterName, object value)
		{
			return Add(new SqlParameter(parameterName, value));
		}

		public SqlParameter Add(string parameterName, SqlDbType dbType)
		{
			return Add(new SqlParameter(parameterName, dbType));
		}

		public SqlParameter Add(string parameterName, SqlDbType dbType, int size)
		{
			return Add(new SqlParameter(parameterName, dbType, size));
		}

		/// <summary>
		/// Removing a parameter the collection does not hold does nothing here, whereas
		/// System.Data.SqlClient's collection throws an ArgumentException.
		/// </summary>
		public void Remove(object parameter)
		{
			list.Remove(parameter);
		}

		public void Clear()
		{
			list.Clear();
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	internal class SqlCommand : IDisposable
	{
		private readonly SqlParameterCollection parameters = new SqlParameterCollection();

		public SqlCommand()
		{
		}

		public SqlCommand(string commandText, SqlConnection connection)
		{
			CommandText = commandText;
			Connection = connection;
		}

		public SqlConnection Connection { get; set; }
		public string CommandText { get; set; }
		public CommandType CommandType { get; set; } = CommandType.Text;

		public SqlParameterCollection Parameters
		{
			get { return parameters; }
		}

		/// <summary>The PostgreSQL command this one runs as.</summary>
		private NpgsqlCommand Build()
		{
			NpgsqlCommand command = new NpgsqlCommand();
			command.Connection = Connection.Npgsql;
			StringBuilder call = new StringBuilder();
			foreach (SqlParameter parameter in parameters)
			{
				if (parameter.Direction == ParameterDirection.ReturnValue)
				{
					continue;
				}
				NpgsqlParameter npgsqlParameter = parameter.ToNpgsql();
				command.Parameters.Add(npgsqlParameter);
				if (call.Length > 0)
				{
					call.Append(", ");
				}
				call.Append('"').Append(npgsqlParameter.ParameterName.ToLowerInvariant()).Append("\" => @").Append(npgsqlParameter.ParameterName);
			}
			command.CommandText = CommandType == CommandType.StoredProcedure
				? "select * from \"" + CommandText.ToLowerInvariant() + "\"(" + call + ")"
				: CommandText;
			return command;
		}

		public int ExecuteNonQuery()
		{
			using (NpgsqlCommand command = Build())
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				object first = reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : DBNull.Value;
				foreach (SqlParameter parameter in parameters)
				{
					if (parameter.Direction == ParameterDirection.ReturnValue)
					{
						parameter.Value = first;
					}
				}
				while (reader.Read())
				{
				}
				return reader.RecordsAffected;
			}
		}

		public SqlDataReader ExecuteReader()
		{
			return new SqlDataReader(Build().ExecuteReader());
		}

		public SqlDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqlDataReader(Build().ExecuteReader(behavior));
		}

		/// <summary>The rows of the result, each an XML fragment, read as one.</summary>
		public XmlReader ExecuteXmlReader()
		{
			StringBuilder xml = new StringBuilder();
			using (NpgsqlCommand command = Build())
			using (NpgsqlDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					if (!reader.IsDBNull(0))
					{
						xml.Append(reader.GetValue(0).ToString());
					}
				}
			}
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			return XmlReader.Create(new StringReader(xml.ToString()), settings);
		}

		public void Dispose()
		{
		}
	}

	internal class SqlDataReader : IDisposable
	{
		private readonly NpgsqlDataReader reader;

		internal SqlDataReader(NpgsqlDataReader reader)
		{
			this.reader = reader;
		}

		public bool Read()
		{
			return reader.Read();
		}

		public int GetOrdinal(string name)
		{
			return reader.GetOrdinal(name);
		}

		public string GetString(int ordinal)
		{
			return reader.GetString(ordinal);
		}

		public int GetInt32(int ordinal)
		{
			return reader.GetInt32(ordinal);
		}

		public DateTime GetDateTime(int ordinal)
		{
			return reader.GetDateTime(ordinal);
		}

		public void Close()
		{
			reader.Close();
		}

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
