/*
 * Records content publishing events in a SQL audit store as an ASP.NET HTTP module. Init checks
 * the license, reads three appSettings, attaches handlers to the shared PostingEvents.Current
 * source and opens one SqlConnection, which the module keeps until Dispose detaches the handlers
 * and closes it. Each handler checks the license again and passes the event to LogEvent. LogEvent
 * builds a call to the AuditEvent stored procedure: helpers add channel, posting, placeholder or
 * property parameters for the action, then the action, client, user and pre/post parameters are
 * added last. The license and its check date are static, so all module instances share one daily
 * validation.
 */
using System;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Microsoft.ContentManagement.Publishing;
using Microsoft.ContentManagement.Publishing.Events; 
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using braveno.ComponentModel.LicenseProvider;

namespace VelleDor.Web
{
    /// <summary>
    /// LicenseManager.Validate in ValidateLicense finds its license provider through this
    /// attribute.
    /// </summary>
    [System.ComponentModel.LicenseProvider(typeof(PlusPackLicenseProvider))]
    public class ContentAuditing : IHttpModule 
    {
        /// <summary>
        /// Returns normally only for a Valid or Trial license, and every other path ends in an
        /// exception. Init and both handlers call it first, so a failed check stops them before
        /// they subscribe or log.
        /// </summary>
        private void ValidateLicense()
        {
            try
            {
                // True when the license is fetched on this call, which happens when none is cached
                // or the cached check date is not today.
                bool m_newlyValidate = false;
                if (license == null)
                {
                    m_newlyValidate = true; //Validate this session.
                }
                else if (lastDate != DateTime.Today) //Revalidate once per day.
                {
                    m_newlyValidate = true;
                }

                if (m_newlyValidate)
                {
                    // The result is cached in static fields, so later calls on the same day and
                    // from any instance skip this lookup.
                    license = (PlusPackLicense)System.ComponentModel.LicenseManager.Validate(typeof(ContentAuditing), this);
                    lastDate = DateTime.Today;
                }

                switch (license.Validity)
                {
                    case MSIBLicenseValidator.LicenseState.Valid:
                        return; //Best scenario, return as quickly as possible.

                    case MSIBLicenseValidator.LicenseState.Trial:
                        if (m_newlyValidate)
                        {
                            // Example: a trial that expires on the 10th and is checked on the 4th
                            // gives 6 days, plus one makes 7, so the warning is thrown. Checked on
                            // the 3rd, the count is 8 and no warning is thrown. The check runs
                            // only on the first validation of the day.
                            TimeSpan trialTimeLeft = license.ExpiryDate.Date.Subtract(lastDate);
                            int daysLeftInTrial = (int)trialTimeLeft.Days + 1; //e.g. last day of trial expires at 23:59 not 00:00
                            if (daysLeftInTrial <= 7)
                            {
                                throw new Exception(string.Format("Warning: Your trial license of MSIB Plus Pack will run out in {0} days. This component will function normally for the remainder of today.", daysLeftInTrial));
                            }
                        }
                        return;
                    case MSIBLicenseValidator.LicenseState.ExpiredTrial:
                        throw new Exception("Your trial MSIB Plus Pack trial license has expired. To continue using this component please purchase the relevant license(s).");
                }
            }
            catch { }
            // Reached for any state other than Valid or Trial, and whenever the try block throws.
            throw new Exception("You need a valid MSIB Plus Pack license. Please purchase the relevant license(s)."); //The licence must be invalid
        }

        #region Class Variables
        /// <summary>
        /// Both flags stay false when their appSetting is missing or does not parse as a bool.
        /// </summary>
        private bool AuditChangingEvents = false;
        private bool AuditPlaceholderPropertyChangeEvents = false;
        /// <summary>
        /// Opened once in Init and held open until Dispose. Every audit command from this module
        /// instance runs on it.
        /// </summary>
        private SqlConnection auditSqlConnection;
        /// <summary>
        /// The application this module was initialised for. LogEvent compares it with the current
        /// request's application, and the remote address and host are read from its Request.
        /// </summary>
        private HttpApplication httpApplicationContext;
        /// <summary>
        /// Static, so it is shared by every module instance in the process and drives the
        /// once-per-day revalidation.
        /// </summary>
        private static DateTime lastDate;
        private static PlusPackLicense license = null;
        #endregion

        #region constructors 
		public ContentAuditing() : base()
		{
		}
        #endregion

        #region IHttpModule Dispose handlers
		/// <summary>
		/// Removing the Changing handler does no harm when Init never added it. The connection is
		/// closed only if it is currently open.
		/// </summary>
		public void Dispose()
		{
            PostingEvents publishingEvents = PostingEvents.Current;
            publishingEvents.Changing  -= new ChangingEventHandler(AuditChangingEventHandler);
            publishingEvents.Changed -= new ChangedEventHandler(AuditChangedEventHandler);
            if ((auditSqlConnection != null) && ((ConnectionState.Open).Equals(auditSqlConnection.State)))
                auditSqlConnection.Close();
		}
        #endregion

        #region IHttpModule Initializer and event handlers
		public void Init(HttpApplication httpApplicationContext)
		{
            // This runs first, so an invalid license throws before any handler is attached or any
            // connection is opened.
            ValidateLicense();

            PostingEvents publishingEvents = PostingEvents.Current;
            publishingEvents.Changed += new ChangedEventHandler(AuditChangedEventHandler);

            object oappSetting = ConfigurationSettings.AppSettings["AuditChangingEvents"];
            if (oappSetting != null)
            {
                try
                {
                    // "True" or "false" parse in any letter case. Any other value throws, the
                    // exception is ignored and the flag stays false.
                    AuditChangingEvents = bool.Parse(oappSetting.ToString());
                }
                catch { }
            }
            
            // Pre-change events are audited only when this is enabled, while post-change events
            // are always audited.
            if (AuditChangingEvents)
                publishingEvents.Changing += new ChangingEventHandler(AuditChangingEventHandler);

            object oappSetting2 = ConfigurationSettings.AppSettings["AuditPlaceholderPropertyChangeEvents"];
            if (oappSetting2 != null)
            {
                try
                {
                    AuditPlaceholderPropertyChangeEvents = bool.Parse(oappSetting2.ToString());
                }
                catch { }
            }
            this.httpApplicationContext = httpApplicationContext;
            object osetting = ConfigurationSettings.AppSettings["AuditConnectionString"];
            // A missing AuditConnectionString leaves osetting null, so ToString throws and the
            // exception is raised again with a message naming the setting.
            try
            {
                auditSqlConnection = new SqlConnection(osetting.ToString());
            }
            catch (NullReferenceException)
            {
                throw new NullReferenceException(this.ToString() + " Error: AuditConnectionString appSetting not defined in web.config");
            }
            auditSqlConnection.Open();
		}

		/// <summary>
		/// Raised before a change. Passing true makes the row record "Pre".
		/// </summary>
		void AuditChangingEventHandler(Object source, ChangingEventArgs e)
		{
            ValidateLicense();
            LogEvent(e, true);
		}

        /// <summary>
        /// Raised after a change. Passing false makes the row record "Post".
        /// </summary>
        void AuditChangedEventHandler(Object source, ChangedEventArgs e)
		{
            ValidateLicense();
            LogEvent(e, false);
		}
        #endregion


        #region SqlCommand Event Logging Methods
        private void LogEvent(string strAction)
        {
            SqlCommand cmdAudit = new SqlCommand();
            cmdAudit.CommandText = "insert into Audit (ActionType) values( @ActionType)";
            cmdAudit.Connection = auditSqlConnection;
            SqlParameter param = new SqlParameter();
            param.ParameterName = "@ActionType";
            param.SqlDbType = SqlDbType.VarChar;
            param.Size = 50;
            param.Value = strAction;
            cmdAudit.Parameters.Add(param);
            cmdAudit.ExecuteNonQuery();
            System.Diagnostics.Trace.Flush();
        }

        /// <summary>
        /// Builds and runs one AuditEvent call for each event. Actions not listed in the switch
        /// still produce a row that carries only the standard parameters.
        /// </summary>
        private void LogEvent(PublishingEventArgs e, bool IsPre)
        {
            // Every application instance registers on the one set of events: only the instance
            // serving the request logs it, with its own connection and that request.
            if (HttpContext.Current == null || HttpContext.Current.ApplicationInstance != httpApplicationContext)
                return;
            SqlCommand cmdAudit = GetAuditSqlCommand();
            switch (e.Action)
            {
                case PublishingAction.Approve:
                case PublishingAction.Decline:
                case PublishingAction.Delete:
                case PublishingAction.Move:
                case PublishingAction.Submit:
                    // These actions target a posting, or a channel that is deleted or moved.
                    if (e.Target is Channel)
                        AddChannelParameterCollection(cmdAudit.Parameters, (Channel)e.Target);
                    else
                        AddPostingParameterCollection(cmdAudit.Parameters, ((Posting)e.Target));
                    break;
                // Placeholder edits produce no row at all unless
                // AuditPlaceholderPropertyChangeEvents is set.
                case PublishingAction.PlaceholderPropertyChange:
                    if (!this.AuditPlaceholderPropertyChangeEvents)
                    {
                        return;
                    }
                    AddPlaceholderParameterCollection(cmdAudit.Parameters, ((Placeholder)e.Target)); 
                    break;
                // IsPre selects the overload that matches the real type of the event args:
                // ChangedEventArgs after a change and ChangingEventArgs before it.
                case PublishingAction.Create:
                   if (!IsPre)
                       LogEventSwitch((ChangedEventArgs)e, cmdAudit);
                   else
                       LogEventSwitch((ChangingEventArgs)e, cmdAudit);
                   break;
                case PublishingAction.PropertyChange:
                case PublishingAction.CustomPropertyChange:
                   if (!IsPre)
                       LogEventSwitch((ChangedEventArgs)e, cmdAudit);
                   else
                       LogEventSwitch((ChangingEventArgs)e, cmdAudit);
                   break;
                
            }
            // The standard parameters are added after the target parameters, so every branch
            // shares one set of them.
            AddStandardParameterCollection(cmdAudit.Parameters, e, IsPre);
            cmdAudit.ExecuteNonQuery();
        }

        /// <summary>
        /// Adds the target and property parameters for a change that has already happened.
        /// </summary>
        private void LogEventSwitch(ChangedEventArgs e, SqlCommand cmdAudit)
        {
            switch (e.Action)
            {   
                case PublishingAction.Create:
                    // A new channel is logged with its own path and GUID.
                    if (e.Target is Channel)
                    {
                        AddChannelParameterCollection(cmdAudit.Parameters,(Channel)e.Target);
                        break;
                    }
                    // A created posting is recorded by its channel and its GUID: the @Posting name
                    // parameter that this call adds is removed again on the next line.
                    AddPostingParameterCollection(cmdAudit.Parameters,(Posting)e.Target);
                    cmdAudit.Parameters.Remove(cmdAudit.Parameters["@Posting"]);
                    break;
                case PublishingAction.CustomPropertyChange:
                    AddPropertyChangedParameterCollection(cmdAudit.Parameters, ((PropertyChangedEventArgs)e),true);
                    break;
                case PublishingAction.PropertyChange:
                    AddPropertyChangedParameterCollection(cmdAudit.Parameters, ((PropertyChangedEventArgs)e),false);
                    break;
            }
        }
        /// <summary>
        /// Adds the target and property parameters for a change that is about to happen. For
        /// Create, the target is cast to Channel.
        /// </summary>
        private void LogEventSwitch(ChangingEventArgs e, SqlCommand cmdAudit)
        {
            switch (e.Action)
            {
                case PublishingAction.Create:
                    AddChannelParameterCollection(cmdAudit.Parameters,(Channel)e.Target);
                    break;
                case PublishingAction.CustomPropertyChange:
                    AddPropertyChangingParameterCollection(cmdAudit.Parameters, ((PropertyChangingEventArgs)e),true);
                    break;
                case PublishingAction.PropertyChange:
                    AddPropertyChangingParameterCollection(cmdAudit.Parameters, ((PropertyChangingEventArgs)e),false);
                    break;
            }
            // For a property change on a posting whose name still equals its template's name,
            // @Posting is dropped, and the channel and GUID identify the posting instead.
            if (e.Action == PublishingAction.PropertyChange)
            {
                Posting post = e.Target as Posting;
                if ((null != post) && (post.Name == post.Template.Name))
                    cmdAudit.Parameters.Remove(cmdAudit.Parameters["@Posting"]);
            }
        }
        #endregion

        /// <summary>
        /// Each event gets a new command bound to the shared connection. The helpers below fill in
        /// its parameters.
        /// </summary>
        private SqlCommand GetAuditSqlCommand()
        {
            SqlCommand cmdAudit = new SqlCommand("AuditEvent", auditSqlConnection);
            cmdAudit.CommandType = CommandType.StoredProcedure;
            return cmdAudit;
        }

        /// <summary>
        /// The check compares exact types, so only a Posting instance gets posting parameters. Any
        /// other target is cast to Channel.
        /// </summary>
        private void AddPropertyChangedParameterCollection(SqlParameterCollection paramsproperty,PropertyChangedEventArgs e, bool isCustomProperty)
        {
            if (e.Target.GetType().Equals(typeof(Posting)))
                AddPostingParameterCollection(paramsproperty, ((Posting)e.Target));
            else
                AddChannelParameterCollection(paramsproperty, ((Channel)e.Target));

            paramsproperty.Add(GetPropertyNameChangedParameter("@PropertyName", e));
            paramsproperty.Add(GetPropertyValueChangedParameter("@PropertyValue", e, isCustomProperty));
        }
        private void AddPropertyChangingParameterCollection(SqlParameterCollection paramsproperty, PropertyChangingEventArgs e, bool isCustomProperty)
        {
            if (e.Target.GetType().Equals(typeof(Posting)))
                AddPostingParameterCollection(paramsproperty, ((Posting)e.Target));
            else
                AddChannelParameterCollection(paramsproperty, ((Channel)e.Target));

            paramsproperty.Add(GetPropertyNameChangingParameter("@PropertyName", e));
            paramsproperty.Add(GetPropertyValueChangingParameter("@PropertyValue", e, isCustomProperty));
        }

        /// <summary>
        /// Adds the five parameters that every logged event carries, whatever its action.
        /// </summary>
        private void AddStandardParameterCollection(SqlParameterCollection paramsStandard, PublishingEventArgs e, bool IsPre)
        {
            paramsStandard.Add(GetPublishingActionParameter("@ActionType", e));
            paramsStandard.Add(GetRemoteAddrParameter("@RemoteAddr"));
            paramsStandard.Add(GetRemoteHostParameter("@RemoteHost"));
            paramsStandard.Add(GetCmsUserParameter("@CmsUser", e));
            paramsStandard.Add(GetPublishingPrePostParameter("@ActionPrePost", IsPre));
        }
        private void AddChannelParameterCollection(SqlParameterCollection paramsChannel, Channel c)
        {
            paramsChannel.Add(GetChannelPathParameter("@ChannelPath", c));
            paramsChannel.Add(GetChannelGuidParameter("@ChannelGuid", c));
        }
        /// <summary>
        /// A posting is recorded with its parent channel's path and GUID as well as its own name
        /// and GUID.
        /// </summary>
        private void AddPostingParameterCollection(SqlParameterCollection paramsPosting, Posting p)
        {
            AddChannelParameterCollection(paramsPosting, p.Parent);
            paramsPosting.Add(GetPostingParameter("@Posting", p));
            paramsPosting.Add(GetPostingGuidParameter("@PostingGuid", p));
        }
        /// <summary>
        /// Builds the full chain for a placeholder: the channel, then the posting, then the
        /// placeholder's name and content.
        /// </summary>
        private void AddPlaceholderParameterCollection(SqlParameterCollection paramsPlaceholder, Placeholder ph)
        {
            AddPostingParameterCollection(paramsPlaceholder, ph.Posting);
            paramsPlaceholder.Add(GetPlaceholderNameParameter("@PlaceholderName", ph));
            paramsPlaceholder.Add(GetPlaceholderContentParameter("@PlaceholderContent", ph));
        }

        #region Parameter Methods

        private SqlParameter GetPublishingPrePostParameter(string strParameterName, bool IsPre)
        {
            // A size of 5 fits "Post", the longer of the two values.
            SqlParameter paramPublishingPrePost = new SqlParameter(strParameterName, SqlDbType.VarChar, 5);
            if (IsPre)
            {
                paramPublishingPrePost.Value = "Pre";
            }
            else
            {
                paramPublishingPrePost.Value = "Post";
            }
            return paramPublishingPrePost;
        }
        private SqlParameter GetCmsUserParameter(string strParameterName, PublishingEventArgs e)
        {
            SqlParameter paramCmsUser = new SqlParameter(strParameterName, SqlDbType.VarChar, 50);
            // Records the server account name of the user in the event's publishing context, not
            // the name of the web request's user.
            paramCmsUser.Value = e.Context.User.ServerAccountName;
            return paramCmsUser;
        }
        private SqlParameter GetPublishingActionParameter(string strParameterName, PublishingEventArgs e)
        {
            SqlParameter paramActionType = new SqlParameter(strParameterName, SqlDbType.VarChar, 50);
            paramActionType.Value = e.Action.ToString();
            return paramActionType;
        }
        private SqlParameter GetRemoteAddrParameter(string strParameterName)
        {
            SqlParameter paramRemoteAddr = new SqlParameter(strParameterName, SqlDbType.VarChar, 50);
            // The address comes from the request of the HttpApplication given to Init, which is the
            // request that raised the event.
            paramRemoteAddr.Value = httpApplicationContext.Request.ServerVariables["REMOTE_ADDR"];
            return paramRemoteAddr;
        }
        private SqlParameter GetRemoteHostParameter(string strParameterName)
        {
            SqlParameter paramRemoteHost = new SqlParameter(strParameterName, SqlDbType.VarChar, 50);
            // Taken from the same request as REMOTE_ADDR and stored in the same way.
            paramRemoteHost.Value = httpApplicationContext.Request.ServerVariables["REMOTE_HOST"];
            return paramRemoteHost;
        }
        private SqlParameter GetPostingParameter(string strParameterName, Posting p)
        {
            // Keeps only the text after the last slash. Example: "/Channels/News/Story" gives
            // "Story", and a path with no slash is used whole.
            SqlParameter paramPosting = new SqlParameter(strParameterName, SqlDbType.VarChar, 511);
            string strPostingName = p.Path;
            int idxChannelStart = strPostingName.LastIndexOf("/");
            if (-1 != idxChannelStart)
            {
                strPostingName = strPostingName.Substring(idxChannelStart + 1);
            }
            paramPosting.Value = strPostingName;
            return paramPosting;
        }
        private SqlParameter GetPostingGuidParameter(string strParameterName, Posting p)
        {
            SqlParameter paramGuid = new SqlParameter(strParameterName, SqlDbType.UniqueIdentifier);
            // p.Guid is a string that is parsed into a Guid here. A string that is not in a GUID
            // format makes the constructor throw.
            paramGuid.Value = new Guid(p.Guid);
            return paramGuid;
        }
        private SqlParameter GetChannelPathParameter(string strParameterName, Channel c)
        {
            // The channel's full path is stored, unlike the posting parameter, which keeps only
            // the last segment.
            SqlParameter paramChannelPath = new SqlParameter(strParameterName, SqlDbType.VarChar, 511);
            paramChannelPath.Value = c.Path;
            return paramChannelPath;
        }
        private SqlParameter GetChannelGuidParameter(string strParameterName, Channel c)
        {
            SqlParameter paramChannelGuid = new SqlParameter(strParameterName, SqlDbType.UniqueIdentifier);
            paramChannelGuid.Value = new Guid(c.Guid);
            return paramChannelGuid;
        }
        private SqlParameter GetPlaceholderNameParameter(string strParameterName, Placeholder ph)
        {
            SqlParameter paramPhName = new SqlParameter(strParameterName, SqlDbType.VarChar, 255);
            paramPhName.Value = ph.Name;
            return paramPhName;
        }
        private SqlParameter GetPlaceholderContentParameter(string strParameterName, Placeholder ph)
        {
            // Types are matched exactly, so a placeholder of any other type, including a subclass
            // of these four, leaves the parameter without a value.
            SqlParameter paramPhText = new SqlParameter(strParameterName, SqlDbType.Text);
            if (ph.GetType().Equals(typeof(HtmlPlaceholder)))
            {
                HtmlPlaceholder php = (HtmlPlaceholder)ph;
                paramPhText.Value = php.Html;
            }
            else if (ph.GetType().Equals(typeof(XmlPlaceholder)))
            {
                XmlPlaceholder php = (XmlPlaceholder)ph;
                paramPhText.Value = php.XmlAsString;
            }
            else if (ph.GetType().Equals(typeof(AttachmentPlaceholder)))
            {
                AttachmentPlaceholder php = (AttachmentPlaceholder)ph;
                paramPhText.Value = php.Url;
            }
            else if (ph.GetType().Equals(typeof(ImagePlaceholder)))
            {
                ImagePlaceholder php = (ImagePlaceholder)ph;
                paramPhText.Value = php.Src;
            }
            return paramPhText;
        }
        private SqlParameter GetPropertyNameChangedParameter(string strParameterName, PropertyChangedEventArgs e)
        {
            SqlParameter paramPropertyName = new SqlParameter(strParameterName, SqlDbType.VarChar, 255);
            paramPropertyName.Value = e.PropertyName;
            return paramPropertyName;
        }
        /// <summary>
        /// Custom properties are looked up by name in CustomProperties. Built-in ones are read by
        /// reflection on the target's runtime type, so the name must match a public property, or
        /// GetProperty returns null and GetValue throws. The value recorded is the one the target
        /// holds when the event is raised.
        /// </summary>
        private SqlParameter GetPropertyValueChangedParameter(string strParameterName, PropertyChangedEventArgs e, bool isCustomProperty)
        {
            SqlParameter paramPropertyValue = new SqlParameter(strParameterName, SqlDbType.VarChar, 255);
            ChannelItem p = (ChannelItem)(((PublishingEventArgs)e).Target);
            if (isCustomProperty)
                paramPropertyValue.Value = ((ChannelItem)p).CustomProperties[e.PropertyName].Value;
            else
            {
                System.Reflection.PropertyInfo pi = p.GetType().GetProperty(e.PropertyName);
                paramPropertyValue.Value = pi.GetValue(p, null);
            }
            return paramPropertyValue;
        }

        private SqlParameter GetPropertyNameChangingParameter(string strParameterName, PropertyChangingEventArgs e)
        {
            SqlParameter paramPropertyName = new SqlParameter(strParameterName, SqlDbType.VarChar, 255);
            paramPropertyName.Value = e.PropertyName;
            return paramPropertyName;
        }
        /// <summary>
        /// Follows the same logic as the changed version, applied to the args raised before the
        /// change.
        /// </summary>
        private SqlParameter GetPropertyValueChangingParameter(string strParameterName, PropertyChangingEventArgs e, bool isCustomProperty)
        {
            SqlParameter paramPropertyValue = new SqlParameter(strParameterName, SqlDbType.VarChar, 255);
            ChannelItem p = (ChannelItem)(((PublishingEventArgs)e).Target);
            if (isCustomProperty)
                paramPropertyValue.Value = ((ChannelItem)p).CustomProperties[e.PropertyName].Value;
            else
            {
                System.Reflection.PropertyInfo pi = p.GetType().GetProperty(e.PropertyName);
                paramPropertyValue.Value = pi.GetValue(p, null);
            }
            return paramPropertyValue;
        }

        #endregion
	}
}
