/*
 * Runs SQL Server commands for the data layer, and each call opens its own connection from the
 * passed connection string and closes it in a finally block. The CmdType setting, stored procedure
 * by default, decides how all four executors treat the command text. Hashtable entries become
 * named parameters. Results come back as nothing, an int return value, an XML string wrapped in
 * data, or the row attributes flattened into formdata. Failures are logged and turned into a
 * neutral result instead of an exception.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Xml;

namespace VelleDor.Utils {
  internal class DataUtil {
    public enum enCmdType {
      Stored_Proc = 0,
      Cmd = 1
    }

    /// <summary>
    /// This setting is shared by every call on the instance, so switching to Cmd affects later
    /// calls until it is set back.
    /// </summary>
    private enCmdType m_cmdType = enCmdType.Stored_Proc;
    public DataUtil() {
    }

    public enCmdType CmdType {
      get {
        return m_cmdType;
      }
      set {
        m_cmdType = value;
      }
    }

    /// <summary>
    /// A failed config lookup is logged and yields an empty string. The executors take their
    /// connection string as an argument rather than reading this property.
    /// </summary>
    public string ConnectionString {
      get {
        try {
          string strConnection = ConfigurationUtil.GetConfiguration("dbConnection");
          return strConnection;
        } catch (Exception e) {
          ExceptionUtil.LogException(e);
          return String.Empty;
        }
      }
    }

    /// <summary>
    /// Execute a command on the SQL Server
    /// </summary>
    /// <param name="connectionString">
    /// Connection to the database where the command runs
    /// </param>
    /// <param name="cmdString">
    /// The stored procedure name or command text
    /// </param>
    /// <param name="colParams">
    /// Parameters collection
    /// </param>
    public void UpdateData(string connectionString, string cmdString, Hashtable colParams) {
      SqlConnection thisConnection = new SqlConnection();
      try {
        SqlCommand thisCommand = new SqlCommand();

        thisConnection.ConnectionString = connectionString;
        thisConnection.Open();

        thisCommand.Connection = thisConnection;
        thisCommand.CommandText = cmdString;

        if ((m_cmdType == enCmdType.Stored_Proc))
          thisCommand.CommandType = CommandType.StoredProcedure;
        else
          thisCommand.CommandType = CommandType.Text;

        // Each key is used as the parameter name and each value is sent as its string form, with
        // null values sent as DBNull. SqlClient binds parameters by name, so Hashtable order does
        // not matter.
        if (colParams != null) {
          IDictionaryEnumerator e = colParams.GetEnumerator();
          while (e.MoveNext()) {
            if (e.Value != null)
              thisCommand.Parameters.Add(e.Key.ToString(),
                e.Value.ToString());
            else
              thisCommand.Parameters.Add(e.Key.ToString(),
                System.DBNull.Value);
          }
        }
        thisCommand.ExecuteNonQuery();
      } catch (Exception e) {
        // The error is logged and not rethrown, so the caller cannot tell a failed update from a
        // successful one.
        ExceptionUtil.LogException(e);
      } finally {
        // Close runs even when Open threw, and closing a connection that was never opened does
        // nothing.
        thisConnection.Close();
      }
    }

    public int ExecuteFunction(string connectionString, string cmdString, Hashtable colParams) {
      SqlConnection thisConnection = new SqlConnection();
      try {
        int iReturn;
        SqlCommand thisCommand = new SqlCommand();

        thisConnection.ConnectionString = connectionString;
        thisConnection.Open();

        thisCommand.Connection = thisConnection;
        thisCommand.CommandText = cmdString;

        if (m_cmdType == enCmdType.Stored_Proc)
          thisCommand.CommandType = CommandType.StoredProcedure;
        else
          thisCommand.CommandType = CommandType.Text;

        // This is added first so that Parameters[0] is always the procedure's return value.
        thisCommand.Parameters.Add("@return", SqlDbType.Int);
        thisCommand.Parameters[0].Direction = ParameterDirection.ReturnValue;

        if (colParams != null) {
          IDictionaryEnumerator e = colParams.GetEnumerator();
          while (e.MoveNext()) {
            if (e.Value != null)
              thisCommand.Parameters.Add(e.Key.ToString(),
                e.Value.ToString());
            else
              thisCommand.Parameters.Add(e.Key.ToString(),
                System.DBNull.Value);
          }
        }
        thisCommand.ExecuteNonQuery();
        // -1 stands for both a null return value and any exception below.
        if ((thisCommand.Parameters[0].Value != System.DBNull.Value))
          iReturn = (int)thisCommand.Parameters[0].Value;
        else
          iReturn = -1;

        return iReturn;
      } catch (Exception e) {
        ExceptionUtil.LogException(e);
        return -1;
      } finally {
        thisConnection.Close();
      }
    }

    public string SelectData(string connectionString, string cmdString, Hashtable colParams) {
      SqlConnection thisConnection = new SqlConnection();
      try {
        SqlCommand thisCommand = new SqlCommand();

        thisConnection.ConnectionString = connectionString;
        thisConnection.Open();

        thisCommand.Connection = thisConnection;
        thisCommand.CommandText = cmdString;

        if (m_cmdType == enCmdType.Stored_Proc)
          thisCommand.CommandType = CommandType.StoredProcedure;
        else
          thisCommand.CommandType = CommandType.Text;

        // Null values are skipped here rather than sent as DBNull, so the procedure's own default
        // applies.
        if (colParams != null) {
          IDictionaryEnumerator e = colParams.GetEnumerator();
          while (e.MoveNext()) {
            if (e.Value != null) thisCommand.Parameters.Add(e.Key.ToString(),
              e.Value.ToString());
          }
        }
        MemoryStream xmlStream = new MemoryStream();
        // ExecuteXmlReader needs a result produced as XML, such as from a FOR XML query. The rows
        // form a fragment, so they are wrapped in one root: two row elements become the two
        // children of a single data element.
        XmlReader resultReader = thisCommand.ExecuteXmlReader();
        XmlTextWriter xmlWriter = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
        xmlWriter.WriteStartElement(null, "data", null);
        xmlWriter.WriteNode(resultReader, true);
        xmlWriter.WriteEndElement();
        xmlWriter.Flush();
        xmlStream.Position = 0;

        StreamReader reader = new StreamReader(xmlStream);
        string xmlReturn = reader.ReadToEnd();
        xmlWriter.Close();

        return xmlReturn;
      } catch (Exception e) {
        ExceptionUtil.LogException(e);
        return string.Empty;
      } finally {
        thisConnection.Close();
      }
    }

    public string SelectasForm(string connectionString, string cmdString, Hashtable colParams) {
      SqlConnection thisConnection = new SqlConnection();
      try {
        SqlCommand thisCommand = new SqlCommand();

        thisConnection.ConnectionString = connectionString;
        thisConnection.Open();

        thisCommand.Connection = thisConnection;
        thisCommand.CommandText = cmdString;

        // With Cmd, the command keeps SqlCommand's default type of Text.
        if (m_cmdType == enCmdType.Stored_Proc)
          thisCommand.CommandType = CommandType.StoredProcedure;


        if (colParams != null) {
          IDictionaryEnumerator e = colParams.GetEnumerator();
          while (e.MoveNext()) {
            if (e.Value != null) thisCommand.Parameters.Add(e.Key.ToString(),
              e.Value.ToString());
          }
        }
        MemoryStream xmlStream = new MemoryStream();
        XmlReader resultReader = thisCommand.ExecuteXmlReader();
        XmlTextWriter xmlWriter = new XmlTextWriter(xmlStream, System.Text.Encoding.UTF8);
        xmlWriter.WriteStartElement(null, "formdata", null);
        // Every attribute of every element read becomes a child element of formdata, so a row with
        // id 3 and name x gives an id element holding 3 and a name element holding x. Rows are not
        // kept apart, so several rows run together, and element text is dropped.
        while (resultReader.Read()) {
          for (int i = 0; i < resultReader.AttributeCount; i++) {
            resultReader.MoveToAttribute(i);
            string Name = resultReader.Name;
            resultReader.ReadAttributeValue();
            xmlWriter.WriteElementString(Name, resultReader.Value);
          }
        }
        xmlWriter.WriteEndElement();
        xmlWriter.Flush();
        xmlStream.Position = 0;

        StreamReader reader = new StreamReader(xmlStream);
        string xmlReturn = reader.ReadToEnd();
        xmlWriter.Close();

        return xmlReturn;
      } catch (Exception e) {
        ExceptionUtil.LogException(e);
        return string.Empty;
      } finally {
        thisConnection.Close();
      }
    }

    /// <summary>
    /// Doubles each single quote for use inside a SQL string literal, so it's becomes it''s. A null
    /// argument throws.
    /// </summary>
    public static string cleanForSQL(string strData) {
      string strReturn = strData.Replace("\'", "\'\'");
      return strReturn;
    }
  }
}
