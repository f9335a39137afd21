using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.IO;
using System.Text;

namespace dalbeDor.Generic.Utils
{
	internal class DataUtil
	{
		#region Private Variables
		/// <summary>
		/// Commands run as stored procedures unless CmdType is changed.
		/// </summary>
		private enCmdType m_cmdType = enCmdType.Stored_Proc;
		#endregion
		internal DataUtil()
		{
		}
		#region Methods
		#region Public
		/// <summary>
		/// Gets or sets the command type, a stored procedure or a database command
		/// </summary>
		internal enCmdType CmdType 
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
		/// Retrieves the value for the connection string from the web.config file
		/// </summary>
		internal string ConnectionString
		{
			get
			{
				try
				{
					// Any failure is logged and turned into an empty string instead of being
					// thrown.
					return ConfigurationUtil.GetConfiguration("dbConnection");
				}
				catch(Exception ex)
				{
					ExceptionUtil.LogException(ex);
					return String.Empty;
				}
			}
		}
		#endregion
		#region Internal
		/// <summary>
		/// Executes the specified command on the database
		/// </summary>
		/// <param name="connectionString">String to connect to the database</param>
		/// <param name="cmdString">Name of the stored procedure/Command string to be executed</param>
		/// <param name="colParams">Parameters of the stored procedure</param>
		internal void UpdateData(string connectionString, string cmdString, Hashtable colParams)
		{
			// The connection is created outside the try so the finally block can always close it,
			// even when Open fails.
			SqlConnection objConn = new SqlConnection();
			try
			{
				SqlCommand objCmd		= new SqlCommand();
				
				objConn.ConnectionString		= connectionString;
				objConn.Open();
				
				/*
					the open connection is set as the SQLCommand's connection
					and the command parameters are passed
				*/
				objCmd.Connection	= objConn;
				objCmd.CommandText	= cmdString;
				if (m_cmdType == enCmdType.Stored_Proc)
				{
					objCmd.CommandType = CommandType.StoredProcedure;
				}
				else
				{
					objCmd.CommandType = CommandType.Text;
				}
				
				// Every parameter value is sent as a string, and a null value is sent as DBNull.
				if (colParams != null)
				{
					IDictionaryEnumerator objResults = colParams.GetEnumerator();
						
						while (objResults.MoveNext())
						{
							if (objResults.Value != null)
							{
								objCmd.Parameters.Add(objResults.Key.ToString(), objResults.Value.ToString());
							}
							else
							{
									objCmd.Parameters.Add(objResults.Key.ToString(), DBNull.Value);
							}
						}
				}
				objCmd.ExecuteNonQuery();
			}
			catch(Exception exc)
			{
				// Errors are logged and passed on, so callers know the update failed.
				ExceptionUtil.LogException(exc);
				throw;
			}
			finally	
			{
				objConn.Close();
			}
		}
		/// <summary>
		/// Executes the specified function on the database
		/// </summary>
		/// <param name="connectionString">String to connect to the database</param>
		/// <param name="cmdString">Name of the stored procedure/Command string to be executed</param>
		/// <param name="colParams">Parameters of the stored procedure</param>
		internal int ExecuteFunction(string connectionString, string cmdString, Hashtable colParams)
		{
			SqlConnection objConn = new SqlConnection();
			try
			{
				int iReturn;
				SqlCommand objCmd		= new SqlCommand();

				objConn.ConnectionString		= connectionString;
				objConn.Open();
				
				/*
					the open connection is set as the SQLCommand's connection
					and the command parameters are passed
				*/
				objCmd.Connection	= objConn;
				objCmd.CommandText	= cmdString;
				if (m_cmdType == enCmdType.Stored_Proc)
				{
					objCmd.CommandType = CommandType.StoredProcedure;
				}
				else
				{
					objCmd.CommandType = CommandType.Text;
				}
				
				// The return-value parameter is added before the others so it is always at index
				// 0, where it is read after execution.
				objCmd.Parameters.Add("@return", SqlDbType.Int);
				objCmd.Parameters[0].Direction = ParameterDirection.ReturnValue;
				
				if (colParams != null)
				{
					IDictionaryEnumerator objResults = colParams.GetEnumerator();
						
					while (objResults.MoveNext())
					{
						if (objResults.Value != null)
						{
							objCmd.Parameters.Add(objResults.Key.ToString(), objResults.Value.ToString());
						}
						else
						{
							// As in UpdateData, a null value is sent as DBNull.
							objCmd.Parameters.Add(objResults.Key.ToString(), DBNull.Value);
						}
					}
				}
				objCmd.ExecuteNonQuery();

				// A missing return value gives -1, so callers cannot tell it apart from a procedure
				// that returns -1; an error is passed on.
				if (objCmd.Parameters[0].Value != System.DBNull.Value)
				{
					iReturn = (int) objCmd.Parameters[0].Value;
				}
				else
				{
					iReturn = -1;
				}
				return iReturn;
				
			}
			catch(Exception exc)
			{
				ExceptionUtil.LogException(exc);
				throw;
			}
			finally	
			{
				objConn.Close();
			}
		}
		/// <summary>
		/// Retrieves records from the specified stored procedure in XML format
		/// </summary>
		/// <param name="connectionString">String to connect to the database</param>
		/// <param name="cmdString">Name of the stored procedure</param>
		/// <param name="colParams">HashTable of the parameters to pass to the stored procedure</param>
		/// <returns>A string containing XML of the records accessed from the database</returns>
		internal string SelectData(string connectionString, string cmdString, Hashtable colParams)
		{
			SqlConnection objConn = new SqlConnection();
			try
			{
				SqlCommand objCmd = new SqlCommand();

				objConn.ConnectionString = connectionString;
				objConn.Open();

				objCmd.Connection = objConn;
				objCmd.CommandText = cmdString;
				if (m_cmdType == enCmdType.Stored_Proc)
				{
					objCmd.CommandType = CommandType.StoredProcedure;
				}
				else
				{
					objCmd.CommandType = CommandType.Text;
				}
				IDictionaryEnumerator objResults;
				// Null values are left out of the parameters altogether, so the procedure's
				// defaults apply.
				if (colParams != null)
				{
					objResults = colParams.GetEnumerator();
					while (objResults.MoveNext())
					{
						if (objResults.Value != null)
						{
							objCmd.Parameters.Add(objResults.Key.ToString(), objResults.Value.ToString());
						}
					}
				}
				MemoryStream memXml = new MemoryStream();
				// The command has to return XML (such as a FOR XML query), otherwise
				// ExecuteXmlReader fails.
				XmlReader xmlReader = objCmd.ExecuteXmlReader();
				XmlTextWriter twXml = new XmlTextWriter(memXml, Encoding.UTF8);
				// The results are wrapped in a single "data" root, because FOR XML output can have
				// several top-level elements.
				twXml.WriteStartElement(null,"data",null);
				twXml.WriteNode(xmlReader, true);
				twXml.WriteEndElement();
				twXml.Flush();
				// The stream is rewound after flushing so the reader sees every byte that was
				// written.
				memXml.Position = 0;
				StreamReader stReader = new StreamReader(memXml);
				string strXml = stReader.ReadToEnd();
				twXml.Close();
				return strXml;
			}
			catch(InvalidOperationException)
			{
				throw new VelleDor.Web.UI.NewsConfigException("SelectData", "'NewsDb' key value is invalid in &lt;appSettings&gt; section of configuration file.");
			}
			catch(Exception exc)
			{
				ExceptionUtil.LogException(exc);
				throw;
			}
			finally
			{
				objConn.Close();
			}
		}
		
		/// <summary>
		/// Creates XML from the recordset after retrieving the records from the database
		/// </summary>
		/// <param name="connectionString">String to connect to the database</param>
		/// <param name="cmdString">Name of the stored procedure</param>
		/// <param name="colParams">HashTable of the parameters to pass to the stored procedure</param>
		/// <returns>XML in a string formatted as a form</returns>
		internal string SelectasForm(string connectionString, string cmdString, Hashtable colParams)
		{
			SqlConnection objConn = new SqlConnection();
			try
			{
				SqlCommand objCmd = new SqlCommand();

				objConn.ConnectionString = connectionString;
				objConn.Open();

				objCmd.Connection = objConn;
				objCmd.CommandText = cmdString;
				// CommandType is left at its default when CmdType is not Stored_Proc.
				if (m_cmdType == enCmdType.Stored_Proc)
				{
					objCmd.CommandType = CommandType.StoredProcedure;
				}
				IDictionaryEnumerator objResults;
				if (colParams != null)
				{
					objResults = colParams.GetEnumerator();
					while (objResults.MoveNext())
					{
						if (objResults.Value != null)
						{
							objCmd.Parameters.Add(objResults.Key.ToString(), objResults.Value.ToString());
						}
					}
				}
				MemoryStream memXml = new MemoryStream();
				XmlReader xmlReader = objCmd.ExecuteXmlReader();
				XmlTextWriter twXml = new XmlTextWriter(memXml, Encoding.UTF8);
				twXml.WriteStartElement(null,"formdata",null);
				// Every attribute of every node becomes a child element of "formdata", named after
				// the attribute, so repeated names produce repeated elements.
				while (xmlReader.Read())
				{
					for (int i = 0; i < xmlReader.AttributeCount; i++)
					{
					
						xmlReader.MoveToAttribute(i);
						string strAttrName = xmlReader.Name;
						xmlReader.ReadAttributeValue();
						twXml.WriteElementString(strAttrName, xmlReader.Value);
					}
				}
				twXml.WriteEndElement();
				twXml.Flush();
				memXml.Position = 0;
				StreamReader stReader = new StreamReader(memXml);
				string strXml = stReader.ReadToEnd();
				twXml.Close();
				return strXml;
			}
			catch(Exception exc)
			{
				ExceptionUtil.LogException(exc);
				throw;
			}
			finally
			{
				objConn.Close();
			}
		}

		/// <summary>
		/// Replaces the ' from quotes with '' so that is does not cause problem in the database
		/// </summary>
		/// <param name="strData">String for the parameter to a sql command</param>
		/// <returns>Clean string</returns>
		internal static string cleanForSQL(string strData)
		{
			// Only single quotes are doubled; this applies only when values are built into command
			// text.
			string strReturn = strData.Replace("'","''");
			return strReturn;
		}
		#endregion
		#endregion
		#region Specific to this module
		#region Common Enumerations
		/// <summary>
		/// Enumerates the command type which can be for a stored procedure or a database command
		/// </summary>
		internal enum enCmdType
		{
			/// <summary>
			/// When the command is for a stored procedure
			/// </summary>
			Stored_Proc,
			/// <summary>
			/// When the command needs to be executed on the database
			/// </summary>
			Cmd
		}
		#endregion
		#endregion
	}
}
