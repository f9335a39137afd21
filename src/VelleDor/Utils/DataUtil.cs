/*
 * Runs SQL Server commands described by a connection string, a command text and a Hashtable
 * mapping parameter names to values. Each of the four command methods opens its own connection and
 * picks stored-procedure or plain-text mode from the instance's CmdType, which defaults to stored
 * procedures. It then binds the table's entries, runs the command and closes the connection in a
 * finally block. UpdateData runs a command for its side effects and ExecuteFunction returns the
 * procedure's return code. SelectData and SelectasForm turn an XML result into one UTF-8 XML
 * string, and ConnectionString supplies the configured dbConnection setting for callers to pass
 * in.
 */
namespace VelleDor.Utils
{
  using System;
  using System.Data;
  using System.Collections;
  using System.Data.SqlClient;
  using System.Xml;
  using System.IO;
  using System.Web;

	class DataUtil
	{
        public enum enCmdType
        {
            Stored_Proc,
            Cmd
        }

		private enCmdType m_cmdType = enCmdType.Stored_Proc;
		public DataUtil()
		{
		}
		public enCmdType CmdType
		{
			get
			{
				return m_cmdType;
			}
			set
			{
				m_cmdType = value;
			}
		}
		/// <summary>
		/// Looks up the dbConnection setting on every get; if the lookup throws, the error is
		/// logged and an empty string is returned instead.
		/// </summary>
		public string ConnectionString
		{
			get
			{
				try
				{
					string strConnection = ConfigurationUtil.GetConfiguration("dbConnection");
					return strConnection;
				}
				catch (Exception err)
				{
					ExceptionUtil.LogException(err);
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// Runs a command with no result set. Errors are logged and rethrown to the caller.
		/// </summary>
		public void UpdateData(string connectionString, string cmdString, Hashtable colParams)
		{
			// Created outside the try so the finally block can reach it; if Open throws, Close on
			// the never-opened connection does nothing.
			SqlConnection cnn = new SqlConnection();
			try
			{
				SqlCommand cmd = new SqlCommand();
				cnn.ConnectionString = connectionString;
				cnn.Open();
				cmd.Connection = cnn;
				cmd.CommandText = cmdString;

				if ( m_cmdType == enCmdType.Stored_Proc )
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
				}
				else
				{
					cmd.CommandType = System.Data.CommandType.Text;
				}

				// A null table runs the command with no parameters.
				if ( colParams != null )
				{
					IDictionaryEnumerator myEnumarator = colParams.GetEnumerator();
					while ( myEnumarator.MoveNext() )
					{
						if ( myEnumarator.Value != null )
						{
							// Keys become parameter names exactly as given, and values are sent as
							// their ToString() text, so a number or date reaches the server as a
							// string to be converted there.
							cmd.Parameters.Add(myEnumarator.Key.ToString(),myEnumarator.Value.ToString());
						}
						else
						{
							// Null values become SQL NULL here, as in ExecuteFunction.
							cmd.Parameters.Add(myEnumarator.Key.ToString(),System.DBNull.Value);
						}
					}
				}
        
				cmd.ExecuteNonQuery();
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				throw;
			}
			finally
			{
				cnn.Close();    
			}
		}

		/// <summary>
		/// Returns the procedure's integer return value, or -1 when it is NULL, so -1 cannot also
		/// be a meaningful result. A failed call is logged and rethrown.
		/// </summary>
		public int ExecuteFunction(string connectionString, string cmdString, Hashtable colParams)
		{
			SqlConnection cnn = new SqlConnection();
			try
			{
				int ret;
				SqlCommand cmd = new SqlCommand();
				cnn.ConnectionString = connectionString;
				cnn.Open();
				cmd.Connection = cnn;
				cmd.CommandText = cmdString;

				if ( m_cmdType == enCmdType.Stored_Proc )
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
				}
				else
				{
					cmd.CommandType = System.Data.CommandType.Text;
				}

				// Added before the caller's parameters so it always sits at index 0, which is read
				// back after execution.
				cmd.Parameters.Add("@return",SqlDbType.Int);
				cmd.Parameters[0].Direction = ParameterDirection.ReturnValue;

				if ( colParams != null )
				{
					IDictionaryEnumerator myEnumarator = colParams.GetEnumerator();
					while ( myEnumarator.MoveNext() )
					{
						if ( myEnumarator.Value != null )
						{
							cmd.Parameters.Add(myEnumarator.Key.ToString(),myEnumarator.Value.ToString());
						}
						else
						{
							// Null values are sent as DBNull.
							cmd.Parameters.Add(myEnumarator.Key.ToString(),System.DBNull.Value);
						}
					}
				}
        
				cmd.ExecuteNonQuery();

                // Read after ExecuteNonQuery, which is when the return value is filled in; a
                // procedure ending in RETURN 5 yields 5 here.
                if ( cmd.Parameters[0].Value != System.DBNull.Value )
                {
                    ret = (int)cmd.Parameters[0].Value;
                }
                else
                {
                    ret = -1;
                }

				return ret;
			}
			catch (Exception err)
			{
				ExceptionUtil.LogException(err);
				throw;
			}
			finally
			{
				cnn.Close();    
			}
		}        
		/// <summary>
		/// The command must return XML (for example FOR XML). The result is wrapped in a single
		/// data element so that several top-level rows still form one document. Errors are
		/// rethrown, as in the other methods.
		/// </summary>
		public string SelectData(string connectionString, string cmdString, Hashtable colParams)
		{
			SqlConnection cnn = new SqlConnection();
			try
			{
				SqlCommand cmd = new SqlCommand();
				cnn.ConnectionString = connectionString;
				cnn.Open();
				cmd.Connection = cnn;
				cmd.CommandText = cmdString;

				if ( m_cmdType == enCmdType.Stored_Proc )
				{
					cmd.CommandType = System.Data.CommandType.StoredProcedure;
				}
				else
				{
					cmd.CommandType = System.Data.CommandType.Text;
				}

				if(colParams!= null)
				{
					IDictionaryEnumerator myEnumarator = colParams.GetEnumerator();
					while (myEnumarator.MoveNext())
					{
						// Unlike UpdateData and ExecuteFunction, a null value leaves the parameter
						// out instead of sending SQL NULL.
						if (myEnumarator.Value != null )
						{
							cmd.Parameters.Add(myEnumarator.Key.ToString(),myEnumarator.Value.ToString());
						}

					}
				}
        
				MemoryStream mem = new MemoryStream();
				XmlReader returned = cmd.ExecuteXmlReader(); 
				XmlTextWriter xtwResource = new XmlTextWriter(mem, System.Text.Encoding.UTF8);
				xtwResource.WriteStartElement(null, "data", null);
				// With the reader still in its initial state, WriteNode copies every top-level
				// node through to the end, so rows <r a="1"/><r a="2"/> become <data><r a="1"/><r
				// a="2"/></data>.
				xtwResource.WriteNode(returned, true);
				xtwResource.WriteEndElement();
				xtwResource.Flush();
				// Rewinds the stream after flushing; without this ReadToEnd would start at the end
				// and return an empty string.
				mem.Position = 0;
				StreamReader theReader = new StreamReader(mem);
				String theData = theReader.ReadToEnd();
				xtwResource.Close();
				return theData;
			}
			catch (Exception err)
			{
				// Unlike the other methods, the error is passed on here without being logged.
				throw err;
			}
			finally
			{
				cnn.Close();    
			}
		}

        /// <summary>
        /// Flattens an XML result into one child element per attribute under a formdata root, so a
        /// row &lt;r id="7" name="x"/&gt; becomes
        /// &lt;formdata&gt;&lt;id&gt;7&lt;/id&gt;&lt;name&gt;x&lt;/name&gt;&lt;/formdata&gt;.
        /// Attributes of every row are written in document order, so a name repeated across rows
        /// gives repeated elements, and element text is ignored. Null parameter values are skipped,
        /// and errors are logged and rethrown.
        /// </summary>
        public string SelectasForm(string connectionString, string cmdString, Hashtable colParams)
        {
            SqlConnection cnn = new SqlConnection();
            try
            {
                SqlCommand cmd = new SqlCommand();
                cnn.ConnectionString = connectionString;
                cnn.Open();
                cmd.Connection = cnn;
                cmd.CommandText = cmdString;

                // With no else branch the command keeps SqlCommand's default Text type when
                // CmdType is Cmd.
                if( m_cmdType == enCmdType.Stored_Proc )
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                }

                if(colParams!= null)
                {
                    IDictionaryEnumerator myEnumarator = colParams.GetEnumerator();
                    while (myEnumarator.MoveNext())
                    {
                        if (myEnumarator.Value != null )
                        {
                            cmd.Parameters.Add(myEnumarator.Key.ToString(),myEnumarator.Value.ToString());
                        }

                    }
                }
        
                MemoryStream mem = new MemoryStream();
                XmlReader returned = cmd.ExecuteXmlReader(); 
                XmlTextWriter xtwResource = new XmlTextWriter(mem, System.Text.Encoding.UTF8);
                xtwResource.WriteStartElement(null, "formdata", null);
                while (returned.Read())
                {
                    for (int cnt = 0; cnt < returned.AttributeCount; cnt++)
                    {
                        returned.MoveToAttribute(cnt);
                        string name = returned.Name;
                        // Name is captured first because ReadAttributeValue moves onto the
                        // attribute's text node, whose Name is empty.
                        returned.ReadAttributeValue();

                        xtwResource.WriteElementString(name,returned.Value);
                    }
                }
                xtwResource.WriteEndElement();
                xtwResource.Flush();
                mem.Position = 0;
                StreamReader theReader = new StreamReader(mem);
                String theData = theReader.ReadToEnd();
                xtwResource.Close();

                return theData ;
            }
            catch (Exception err)
            {
                ExceptionUtil.LogException(err);
                throw;
            }
            finally
            {
                cnn.Close();    
            }
        }

		/// <summary>
		/// Doubles each single quote so the text can be placed inside a quoted SQL literal, so
		/// O'Neil becomes O''Neil; a null argument throws NullReferenceException.
		/// </summary>
		public static string cleanForSQL(string strData)
		{
			string strSafe = strData.Replace("'", "''");
			return strSafe;
		}
	}
}
