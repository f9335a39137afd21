using System;
using System.Collections;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.ContentManagement.Publishing;
namespace VelleDor.Utilities {
    /// <summary>
    /// Builds a channel tree on the server from an XML document whose first element is a wrapper
    /// and whose nested elements carry name, display_name and an optional hiddenWhenPublished
    /// attribute.
    /// </summary>
    internal class InformationArchitectureBuilder {

        private string _BaseChannel;
        internal string BaseChannel {
            // The base channel onto which the navigation structure will be built
            // If the channel already exists, the navigation structure will be 
            // built on that channel. If that channel does not exist, however,
            // the process will try to create that channel under its immediate
            // parent. If the immediate parent does not exist, all channels will
            // be created under root.
            // If a new instance of CMS is to be published, only root needs to be published.
            get {return _BaseChannel; }
            set {
                // An empty value is ignored, so the previous base channel stays in place.
                if (value.Length > 0 ) {
                    _BaseChannel = value;
                }
            }
        }
        private string _BuildRoot = "";
        internal string BuildRoot {
            // Optional User defined root channel to start building from. Default is Root
            get {return _BuildRoot; }

            set {
                if (value.Length > 0 ) {
                    _BuildRoot = value;
                }
            }
        } 

        private string _UserName;
        internal string UserName {
            set {
                _UserName = value;
                // The ticket is a struct field, so the value is written into the field itself;
                // assigning through a copy would be lost.
                m_cmsUser.UserName = _UserName;
            }
        }
        private string _Domain;
        internal string Domain {
            set {
                _Domain = value;
                m_cmsUser.Domain = _Domain;
            }
        }
        private string _Password;
        internal string Password {
            set {
                _Password = value;
                m_cmsUser.Password = _Password;
            }
        }

        private string _DefaultPostingTemplate;
        internal string DefaultPostingTemplate {
            get {return _DefaultPostingTemplate;}
            set {_DefaultPostingTemplate = value;}
        }

        private bool _GenerateDefaultPosting = true;
        internal bool GenerateDefaultPosting {
            get {return _GenerateDefaultPosting; }
            set {_GenerateDefaultPosting = value;} 
        }

        private bool _DeleteExistingChannels = false;
        internal bool DeleteExistingChannels {
            get {return _DeleteExistingChannels;}
            set {_DeleteExistingChannels = value;}
        }

        private bool _rootIsHidden = false;
        internal bool rootIsHidden {
            get {return _rootIsHidden;}
            set {_rootIsHidden = value;}
        }

        private string _XMLFile;
        internal string XMLFile {
            get{return _XMLFile;}
            set {
                // A path that does not exist is ignored silently, leaving the previous file and
                // document in place.
                if (File.Exists(value)) {
                    _XMLFile = value;
                    try {
                        // Loading into the existing document keeps its null resolver, so external
                        // entities and DTDs are not fetched.
                        XMLDoc.Load(_XMLFile);
                    } catch (Exception ex) {
                        throw ex; //XML file caused an error
                    }
                }
            }
        }

        private XmlDocument _XMLDoc;
        internal XmlDocument XMLDoc {
            get {
                if (_XMLDoc == null) {
                    _XMLDoc = new XmlDocument();
                    // No resolver, so external references in the file are never resolved while
                    // loading.
                    _XMLDoc.XmlResolver = null;
                    // Only a document created here is loaded from XMLFile; a document set directly
                    // is returned as given.
                    if (XMLFile != null) {
                        _XMLDoc.Load(XMLFile);
                    }
                }
                return _XMLDoc;
            }
            set {
                _XMLDoc = value;
            }
        }

        private Hashtable _customProperties;

        private bool _inheritParentCustomProperties = false;
        internal bool inheritParentCustomProperties {
            get {return _inheritParentCustomProperties;}
            set {_inheritParentCustomProperties = value;}
        }

        private int _ChannelsCreated = 0;
        internal int ChannelsCreated {
            get {return _ChannelsCreated;}
        }

        internal InformationArchitectureBuilder() {}
        /// <summary>
        /// Order matters only in that XMLFile comes last, so the document loads once the other
        /// settings are in place.
        /// </summary>
        internal InformationArchitectureBuilder(string sBaseChannel, string sUserName, string sPassword, string sDomain, string sXMLFile) {
            BaseChannel = sBaseChannel;
            UserName = sUserName;
            Password = sPassword;
            Domain = sDomain;
            XMLFile = sXMLFile;
        }

        internal struct userTicket {
            private const string cstrWINNT = "WINNT://";
            private string _UserName;
            internal string UserName {
                set {
                    _UserName = value;
                }
            }
            private string _Domain;
            internal string Domain {
                set {
                    _Domain = value.ToUpper().Replace(cstrWINNT,"");
                }
            }
            private string _Password;
            internal string Password {
                set {
                    _Password = value;
                }
                get {
                    return _Password;
                }
            }
            internal string LogonID {
                get {
                    return cstrWINNT + _Domain + "/" + _UserName;
                }
            }
        }
        private userTicket m_cmsUser;
        /// <summary>
        /// Every call adds one to ChannelsCreated, including the base channel made by getRoot, and
        /// a null or empty display name falls back to the channel name.
        /// </summary>
        private Channel createChannel(Channel cmsParentChannel, string strChannelName, string strDisplayName, bool blnHiddenWhenPublished, Hashtable customProperties) {
            Channel cmsChannel = cmsParentChannel.CreateChannel();
            cmsChannel.Name = strChannelName;
            cmsChannel.DisplayName = (strDisplayName != null && strDisplayName.Length >0)?strDisplayName:strChannelName;
            cmsChannel.IsHiddenModePublished = blnHiddenWhenPublished;
             _ChannelsCreated++;
            return cmsChannel;
        }


        internal void addCustomProperties(Channel cmsParent, Channel cmsChannel) {
            if (inheritParentCustomProperties) {
                foreach (CustomProperty prop in cmsParent.CustomProperties) {
                }
            }
        }



        internal bool authenticateUser(CmsApplicationContext cmsApp) {
            /* Authenticates user with username and password from object userTicket
             * This function needs to be called in any function that requires Authentication
             * If cmsApp is already authenticated, it re-authenticates the user and hence will cause 
             * no harm.
             */
            return authenticateUser(cmsApp, m_cmsUser, true);
        }


        /// <summary>
        /// With blnRaiseError false, a failed sign-in returns false instead of throwing.
        /// </summary>
        internal bool authenticateUser(CmsApplicationContext cmsApp, userTicket cmsUser, bool blnRaiseError) {
            bool bln_return = false;
            try {
                // Update mode is needed so that channels can be created and committed.
                cmsApp.AuthenticateAsUser(cmsUser.LogonID,cmsUser.Password,PublishingMode.Update);
                bln_return = true;
            } catch (Exception ex) {
                if (blnRaiseError) {
                    throw ex;
                }
            }
            return bln_return;
        }
        
        /// <summary>
        /// Returns the channel the tree is built under: BaseChannel if found, otherwise a new
        /// channel under its parent, or the server root if the parent is missing or its lookup throws.
        /// </summary>
        private Channel getRoot(CmsApplicationContext cmsApp) {
            string channel = BaseChannel;
            Channel cmsChannel = null;
            try {
                // Check if BaseChannel exists
                cmsChannel = getChannel(cmsApp , channel);
            } catch {
            }
            // A null result also happens when the parent exists but the lookup of BaseChannel
            // returned null; if the parent is also null, the root channel is returned.
            if (cmsChannel == null) {
                // BaseChannel does not exist!
                // Try to create BaseChannel under it's immediate parent
                int pos;
                int childLength;
                // A trailing slash is skipped, so "/Site/News/" and "/Site/News" both split into
                // parent "/Site/" and child "News".
                if (channel.EndsWith("/")) {
                    pos = channel.LastIndexOf("/", channel.Length - 2); // Last '/' position
                    // For "/Site/News/": pos is 5, childLength is 11-5-2 = 4, giving "News".
                    childLength = channel.Length - pos - 2;
                } else {
                    pos = channel.LastIndexOf("/"); // Last '/' position
                    childLength = channel.Length - pos - 1;
                }
                string child = channel.Substring(pos + 1, childLength);
                string parent = channel.Substring(0, pos + 1);
                try {
                    // Check if immediate parent Exists
                    Channel parentChannel = getChannel(cmsApp, parent);
                    if (parentChannel != null) {
                        // Create Channel
                        cmsChannel = createChannel(parentChannel, child, null, false, null);
                    } else {
                        cmsChannel = cmsApp.RootChannel;
                    }
                } catch (Exception) {
                    // Something is wong. Unable to create under immediate parent
                    // Let channels be created under root, instead
                    cmsChannel = cmsApp.RootChannel;
                }
            }
            return cmsChannel;
        }

        /// <summary>
        /// Names that lack "/Channels/" are prefixed with it, and a doubled slash is collapsed, so
        /// "/Site" becomes "/Channels/Site".
        /// </summary>
        private Channel getChannel(CmsApplicationContext cmsApp, string strChannelName) {

            Channel cmsChannel;
            string strFolderPath = strChannelName;
            if (strFolderPath.ToUpper().IndexOf("/CHANNELS/") < 0) {
                strFolderPath = ("/Channels/" + strFolderPath).Replace("//","/");
            }
            // The cast throws if the path resolves to an item that is not a channel.
            cmsChannel = (Channel) cmsApp.Searches.GetByPath(strFolderPath);
            return cmsChannel;
        }

        /// <summary>
        /// Nothing is saved until CommitAll, so an exception part way through leaves no channels
        /// committed by this call.
        /// </summary>
        internal void beginBuild() {
            CmsApplicationContext cmsApp = new CmsApplicationContext();
            try {
                if (authenticateUser(cmsApp)) {
                    Channel cmsParent = getRoot(cmsApp);


                    // First Childnode under document is root node
                    XmlNode xmlNode = XMLDoc.FirstChild;
                    XmlNode node = null;
                    // Skips the leading non-element nodes, such as an XML declaration and
                    // comments, to the root element.
                    if (xmlNode.NodeType == XmlNodeType.Element) {
                        node = xmlNode;
                    } else {
                        node = XMLDoc.DocumentElement;
                    }
                    foreach (XmlNode childNode in node.ChildNodes) {
                        publishNode(cmsApp, cmsParent, childNode);
                    }

                    cmsApp.CommitAll();
                }
            } catch (CmsAccessDeniedException ex) {
                // Only access-denied errors are caught and shown; any other exception reaches the
                // caller.
                MessageBox.Show(ex.InnerException.Message + "\n\nPlease re-enter your details on the 'Security' tab.","Login failed");
            } finally {
                // The context and its server connection are released after every build.
                cmsApp.Dispose();
            }
        }

        private void publishNode(CmsApplicationContext cmsApp, Channel cmsParentChannel, XmlNode xmlNode) {
            string strChannelName, strDisplayName;
            bool blnHiddenWhenPublished;

            // Comments and other nodes that are no elements hold no channel.
            if (xmlNode.NodeType != XmlNodeType.Element) {
                return;
            }

            // name and display_name are required; a missing attribute throws a
            // NullReferenceException.
            strChannelName = xmlNode.Attributes["name"].InnerText;
            strDisplayName = xmlNode.Attributes["display_name"].InnerText;
            try {
                // A missing or non-boolean hiddenWhenPublished value becomes false.
                blnHiddenWhenPublished = bool.Parse(xmlNode.Attributes["hiddenWhenPublished"].InnerText);
            } catch {
                blnHiddenWhenPublished = false;
            }
            Channel newChannel = createChannel(cmsParentChannel, strChannelName, strDisplayName,blnHiddenWhenPublished,null);

            // Process all child nodes
            foreach (XmlNode nextXmlNode in xmlNode.ChildNodes) {
                publishNode(cmsApp, newChannel, nextXmlNode);
            }
        }

        internal void beginBuild(string strBaseChannel, string strUserName, string strDomain, string strPassword, string strXMLFile) {
            BaseChannel = strBaseChannel;
            UserName = strUserName;
            Domain = strDomain;
            Password = strPassword;
            XMLFile = strXMLFile;
            beginBuild();
        }

        internal void beginBuild(string strXMLFile) {
            XMLFile = strXMLFile;
            beginBuild();
        }

        internal void beginBuild(XmlDocument xmlChannelDataDoc) {
            XMLDoc = xmlChannelDataDoc;
            beginBuild();
        }
    }
}
