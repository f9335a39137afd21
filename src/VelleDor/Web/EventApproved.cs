/*
 * An HTTP module that, when a CMS posting is approved, writes event details from that posting's
 * XML placeholders to a database through the stored procedure sp_UpdateEvent. Init reads the
 * connection string from the "msibEventDB" app setting and subscribes Current_Approved to the
 * shared PostingEvents.Current.Approved event, and Dispose unsubscribes it. For each XML
 * placeholder, Current_Approved calls LoadPHDataXmlDocument on its raw content and then sends the
 * posting's Guid plus the instance event fields as parameters.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.Caching;
using System.ComponentModel;
using System.Drawing.Imaging;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Events;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using Microsoft.ContentManagement.WebControls;
using System.Web.UI;
using System.Data.SqlClient;

namespace VelleDor.Web
{
    public partial class EventApproved : IHttpModule
    {
        private const string xmlRootNode = "VelleDorEventPlaceHolderData";
        /// <summary>
        /// These six fields are read only inside the lock below, and their values are what the
        /// instance holds after LoadPHDataXmlDocument returns.
        /// </summary>
        private string EventTitle;
        private DateTime StartDate;
        private DateTime EndDate;
        private string Category;
        private string Location;
        private string Description;

        /// <summary>
        /// Stays empty until Init runs, so Init must come before any approval is handled.
        /// </summary>
        private string sDBConn = "";

        public EventApproved()
        {
        }

        public void Dispose()
        {
            // The handler leaves the shared CMS event source with its module.
            PostingEvents.Current.Approved -= new Microsoft.ContentManagement.Publishing.Events.ChangedEventHandler(Current_Approved);
        }

        public void Init(HttpApplication context)
        {
            sDBConn = System.Configuration.ConfigurationSettings.AppSettings["msibEventDB"];
            // Each call to Init adds another handler to the shared CMS event source; Dispose
            // removes it.
            PostingEvents.Current.Approved += new Microsoft.ContentManagement.Publishing.Events.ChangedEventHandler(Current_Approved);
        }

        private void Current_Approved(object sender, Microsoft.ContentManagement.Publishing.Events.ChangedEventArgs e)
        {
            // Only postings are handled, and a target of any other type ends the handler without
            // work.
            if (((PublishingEventArgs)e).Target is Posting)
            {
                Posting post = ((PublishingEventArgs)e).Target as Posting;

                // Every XML placeholder is written separately, so a posting with two of them makes
                // two sp_UpdateEvent calls with the same @PGUID.
                foreach (Placeholder ph in post.Placeholders)
                {
                    if (ph is XmlPlaceholder)
                    {
                        // The event fields used below are instance state, so a call is only made
                        // when loading the placeholder XML reports success, and one approval at a
                        // time fills and writes them.
                        lock (this)
                        if (LoadPHDataXmlDocument(ph.Datasource.RawContent))
                        {
                            // Each placeholder gets its own connection, opened just before the
                            // query and closed in finally, so it is released even if building a
                            // parameter or the query throws.
                            SqlConnection cnConn = new SqlConnection();
                            cnConn.ConnectionString = sDBConn;
                            try
                            {
                                SqlCommand cmdUpdateEvent = new SqlCommand();
                                cmdUpdateEvent.CommandText = "sp_UpdateEvent";
                                cmdUpdateEvent.CommandType = CommandType.StoredProcedure;
                                cmdUpdateEvent.Connection = cnConn;

                                // The posting's Guid is the key passed to the procedure.
                                SqlParameter paramPGUID = new SqlParameter("@PGUID", SqlDbType.NVarChar, 50);
                                paramPGUID.Value = post.Guid;
                                cmdUpdateEvent.Parameters.Add(paramPGUID);

                                SqlParameter paramEventTitle = new SqlParameter("@EventTitle", SqlDbType.NVarChar, 100);
                                paramEventTitle.Value = EventTitle;
                                cmdUpdateEvent.Parameters.Add(paramEventTitle);

                                // SqlDbType.DateTime covers only years 1753 to 9999, so an earlier
                                // date such as DateTime.MinValue fails when the command runs and
                                // lands in the catch below.
                                SqlParameter paramStartDT = new SqlParameter("@StartDT", SqlDbType.DateTime);
                                paramStartDT.Value = StartDate;
                                cmdUpdateEvent.Parameters.Add(paramStartDT);

                                SqlParameter paramEndDT = new SqlParameter("@EndDT", SqlDbType.DateTime);
                                paramEndDT.Value = EndDate;
                                cmdUpdateEvent.Parameters.Add(paramEndDT);

                                SqlParameter paramLocation = new SqlParameter("@Location", SqlDbType.NVarChar, 100);
                                paramLocation.Value = Location;
                                cmdUpdateEvent.Parameters.Add(paramLocation);

                                SqlParameter paramCategory = new SqlParameter("@Category", SqlDbType.NVarChar, 100);
                                paramCategory.Value = Category;
                                cmdUpdateEvent.Parameters.Add(paramCategory);

                                // For input strings, ADO.NET cuts a value longer than the given
                                // size, so a 4000-character description is sent as its first 3200
                                // characters.
                                SqlParameter paramDescription = new SqlParameter("@Description", SqlDbType.NVarChar, 3200);
                                paramDescription.Value = Description;
                                cmdUpdateEvent.Parameters.Add(paramDescription);

                                cnConn.Open();

                                // The affected row count is not checked; success means only that
                                // no exception was thrown.
                                cmdUpdateEvent.ExecuteNonQuery();

                            }
                            catch (Exception err)
                            {
                                // A failure only skips this placeholder's update and is shown to
                                // the author. The loop carries on and the approval itself is not
                                // affected.
                                WebAuthorContext.Current.RaiseErrorEvent(new WebAuthorErrorEventArgs("FailedUpdateEvent", err));
                            }
                            finally
                            {
                                // Close is also called when Open never ran or failed, and it does
                                // not throw on a connection that is not open.
                                cnConn.Close();
                            }
                        }
                    }
                }
            }
        }
    }
}
