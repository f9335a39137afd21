/*
 * Builds an XML document that describes CMS channels, their postings and chosen placeholder
 * contents, then renders it as HTML through an optional XSLT stylesheet. Render calls getHTML,
 * which calls getXML. getXML takes either the comma list in search_Channels or the current
 * channel, and searchChannel, searchPost and getPlaceholderData nest channel, post and placeholder
 * elements in that order. The _ItemCount field is shared across that walk: it numbers the posts
 * and enforces MaxReturn. The finished document is kept in _xmlResult, so addItem and
 * reprocessResult work only after getHTML has run, as from preTransform or reprocessReady
 * handlers.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.ContentManagement.Publishing;
using System.Xml;
using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
using System.Xml.Xsl;
using Microsoft.ContentManagement.WebControls;

namespace VelleDor.Utilities
{
	/// <summary>
	/// Returns XML Feed of Postings
	/// </summary>
	[DefaultProperty("Text")]
	internal class postList : System.Web.UI.WebControls.WebControl
	{
        /// <summary>
        /// ToString turns these member names into the attribute names, as written in lower case, on
        /// post elements and on elements added through addItem.
        /// </summary>
        public enum cmsPostProperties
        {
            name = 1,
            displayname = 2,
            url = 3,
            guid = 4,
            number =5
        }
        const string m_cstrROOT_NODE="root";
		const bool m_blnVALIDATE_CHANNEL=false;
        const bool m_blnRETURN_XML_IF_BLANK=false;
        const string m_cstrEXTERNAL_ITEM="externalitem";
        const string m_cstrXML_NODE_POST="post";
        const string m_cstrXML_NODE_PLACEHOLDER="placeholder";
        const string m_cstrXML_NODE_NAME="name";
        const string m_cstrXML_NODE_VALUE="value";
        /// <summary>
        /// Default for replaceList. cleanItem splits it on commas, so each fragment is replaced on
        /// its own, and a listed fragment cannot itself contain a comma.
        /// </summary>
        const string m_cstrREPLACE_VALUES="<br>,&nbsp;";
        /// <summary>
        /// Default replacement text, so "a&lt;br&gt;b" becomes "a b" under the default list.
        /// </summary>
        const string m_cstrREPLACE_VALUE=" ";

        private string _search_Channels="";
        private string _search_Placeholders="";
        private string _XSLT_Stylesheet="";
        private string _TemplateName="";
        private string _RootNodeName=m_cstrROOT_NODE;
        /// <summary>
        /// Running count of emitted posts. searchPost increments it before getPostData stamps the
        /// number attribute, and searchChannel compares it with _MaxReturn to stop appending.
        /// </summary>
        private int _ItemCount=0;
        /// <summary>
        /// Zero means no limit. A positive value caps the posts appended across all channels,
        /// unless _MaxPerChannel resets the count for each channel.
        /// </summary>
        private int _MaxReturn=0;
        private bool _MaxPerChannel=false;
        private bool _SaveXml=false;
        /// <summary>
        /// Passed to the stylesheet by transFormResult and may stay null. Only a setter exists, so
        /// the value cannot be read back through the property.
        /// </summary>
        private XsltArgumentList _XSL_Args=null;
        /// <summary>
        /// Backs the validateChannel property, which validateChannelForRender reads.
        /// </summary>
        private bool _validatePostings=false;
        private bool _ReturnXml=false;
        private string _externalItemNodeName=m_cstrEXTERNAL_ITEM;

        private string _replaceList=m_cstrREPLACE_VALUES;
        private string _replacementValue=m_cstrREPLACE_VALUE;
        /// <summary>
        /// Raised at the end of getHTML, after _xmlResult is built, so a handler can call
        /// reprocessResult or addItem on the stored document.
        /// </summary>
        public event System.EventHandler reprocessReady;
        protected void OnReprocessReady()
        {
            if (reprocessReady !=null)
                reprocessReady(this, new EventArgs());
        }
        /// <summary>
        /// Raised in getHTML after the XML is built and before the stylesheet runs, so elements a
        /// handler adds with addItem reach the transform.
        /// </summary>
        public event System.EventHandler preTransform;
        protected void PreTransform()
        {
            if (preTransform != null)
                preTransform(this, new EventArgs());
        }
       
        private string text;

        /// <summary>
        /// Set only by getHTML and read by addItem and reprocessResult, so those two need a prior
        /// render.
        /// </summary>
        private XmlDocument _xmlResult;

       

        [
        Category("Appearance"),
        Bindable(true),
        DefaultValue("")
        ]
        public string Text
        {
            get
            {
                return this.text;
            }

            set
            {
                this.text = value;
            }
        }
        /// <summary>
        /// Entries may start with "/", and gain a "/channels" prefix if they lack one. They may
        /// start with "..", which resolves relative to the current channel. A plain name becomes a
        /// child of the current channel, and "*" means the current channel.
        /// </summary>
        [Category("Custom"),
        Browsable(true),
        DefaultValue(""),
        Description("A comma delimted list of channels to search, if left blank the current channel will be used")]
        public string search_Channels
        {
            get
            {
                return this._search_Channels;
            }
            set
            {
                this._search_Channels= value;
            }
        }
        /// <summary>
        /// When empty, posts carry no placeholder children. "*" includes every placeholder, and
        /// otherwise names are matched whole and case-insensitively.
        /// </summary>
        [Category("Custom"),
        Description("A comma delimted list of placeholders to search, if left blank all placeholders will be left blank"),
        Browsable(true),
        DefaultValue("")]
        public string search_Placeholders
        {
            get
            {
                return this._search_Placeholders;
            }
            set
            {
                this._search_Placeholders= value;
            }
        }
        [Category("Custom"),
        Description("Set this to change the presentation style of the control. Using XSLT"),
        Editor(typeof(System.Web.UI.Design.XslUrlEditor), typeof (System.Drawing.Design.UITypeEditor)),
        DefaultValue("")]
        public string XSLT_Stylesheet
        {
            get
            {
                return this._XSLT_Stylesheet;
            }
            set
            {
                this._XSLT_Stylesheet= value;
            }
        }
        [Category("Custom"),
        Description("A comma delimted list of templates to search, if left blank all templates will be considered valid"),
        Browsable(true),
        DefaultValue("")]
        public string TemplateName
        {
            get
            {
                return this._TemplateName;
            }
            set
            {
                this._TemplateName= value;
            }
        }
        [Category("Custom"),
        Browsable(true),
        DefaultValue("root"),
        Description("Use this to change the name of the root XML node")]
        public string RootNodeName
        {
            get
            {
                return this._RootNodeName;
            }
            set
            {
                this._RootNodeName= value;
            }
        }
        /// <summary>
        /// Read in getHTML. Any failure while saving is swallowed.
        /// </summary>
        [Browsable(true),
        Category("Debug"),
        Description("If set to true the control will attempt to save a copy of the XmlDocument to C:\\Temp\\sampleXml.xml"),
        DefaultValue(false)]
        public bool SaveXml
        {
            get
            {
                return this._SaveXml;
            }
            set
            {
                this._SaveXml= value;
            }
        }
        [Category("Custom"),
        Browsable(true),
        DefaultValue(0),
        Description("Set this if you wish to limit the number of items returned")]
        public int MaxReturn
        {
            get
            {
                return this._MaxReturn;
            }
            set
            {
                this._MaxReturn= value;
            }
        }
        [Category("Custom"),
        Browsable(true),
        DefaultValue(false),
        Description("If true then the Max Return is reset for each Channel")]
        public bool MaxPerChannel
        {
            get
            {
                return this._MaxPerChannel;
            }
            set
            {
                this._MaxPerChannel= value;
            }
        }
        public XsltArgumentList XSL_Args
        {
            set
            {
                this._XSL_Args= value;
            }
        }
        /// <summary>
        /// Has effect only in the presentation and preview modes checked by
        /// validateChannelForRender.
        /// </summary>
        [
        Category("Custom"),
        Browsable(true),
        DefaultValue(false),
        Description("If true a channel requires a posting to be rendered in production and preview mode.")
        ]
        public bool validateChannel
        {
            get
            {
                return this._validatePostings;
            }
            set
            {
                this._validatePostings= value;
            }
        }
        /// <summary>
        /// Applies when no stylesheet is set or the transform yields an empty string. In that case
        /// the XML is shown as escaped, bolded tags.
        /// </summary>
        [Category("Custom"),
        Browsable(true),
        DefaultValue(false),
        Description("If true the Xml result will be returned if the transform returns nothing.")]
        public bool ReturnXml
        {
            get
            {
                return this._ReturnXml;
            }
            set
            {
                this._ReturnXml= value;
            }
        }
        [Category("Custom"),
        DefaultValue(m_cstrEXTERNAL_ITEM),
        Description("Programatically Items Are Added with the following node name")]
        public string externalItemNodeName
        {
            get
            {
                return this._externalItemNodeName;
            }
            set
            {
                this._externalItemNodeName= value;
            }
        }
        [Category("Custom"),
        DefaultValue(m_cstrREPLACE_VALUES),
        Description("Comma delimited list of Items to replace within value text")]
        public string replaceList
        {
            get
            {
                return this._replaceList;
            }
            set
            {
                this._replaceList= value;
            }
        }
        [Category("Custom"),
        DefaultValue(m_cstrREPLACE_VALUE),
        Description("The value used to replace those items featured on the replaceList.")]
        public string replacementValue
        {
            get
            {
                return this._replacementValue;
            }
            set
            {
                this._replacementValue= value;
            }
        }
        public XmlDocument getXML(string searchChannels, string searchPlaceHolders)
        {
            // The overloads overwrite the properties before building, so later renders of the same
            // control keep these values.
            search_Channels =searchChannels;
            search_Placeholders =searchPlaceHolders;
            return getXML();
        }
        public XmlDocument getXML(string searchPlaceHolders)
        {
            search_Placeholders =searchPlaceHolders;
            return getXML();
        }
        /// <summary>
        /// Output shape is root, then channels with one channel per search entry, or a single
        /// channel when search_Channels is empty. Each run numbers its items from one.
        /// </summary>
        public XmlDocument getXML()
        {
            // Resetting here also restarts the MaxReturn budget for each build.
            _ItemCount=0;
            XmlDocument newDoc=new XmlDocument();
            XmlElement rootNode =newDoc.CreateElement("",this._RootNodeName ,"");
            XmlElement channelNode = (this._search_Channels.Length > 0)? searchChannels(newDoc) : searchChannel(newDoc, CmsHttpContext.Current.Channel) ;
            rootNode.AppendChild(channelNode);
            newDoc.AppendChild(rootNode);
            return newDoc;
        }
        public XmlElement searchChannels(XmlDocument xmlDoc)
        {
            // Entries are not trimmed. In "news, events" the second entry is " events" with a
            // leading space, which takes the plain-name path under the current channel.
            string[] aryChannels= this._search_Channels.Split(',');
            XmlElement channelsNode =xmlDoc.CreateElement("","channels","");

            for (int iC=0; iC <aryChannels.Length ; iC ++)
            {
                // With MaxReturn 2 and channels "a,b", each holding three matching posts: when
                // MaxPerChannel is false, a yields posts 1 and 2 and b yields none. When it is
                // true, the count resets, and each channel yields posts numbered 1 and 2.
                _ItemCount = (this._MaxReturn > 0 && _MaxPerChannel)? 0: _ItemCount;
                string strChannel=aryChannels[iC];
                Channel cmsChannel;
                if (strChannel !="*") 
                {
                    cmsChannel=getChannel(strChannel);
                }
                else
                {
                    cmsChannel =getChannel();
                }
                // An entry whose lookup yields null is skipped and leaves no channel element.
                if (cmsChannel != null)
                {
                    if(validateChannelForRender(cmsChannel))
                    {
                        channelsNode.AppendChild(searchChannel(xmlDoc, cmsChannel));
                    }
                }
            }
            return channelsNode;
        }
        /// <summary>
        /// Returns true unless validateChannel is set and the mode is published presentation,
        /// unpublished preview or authoring preview. In those modes a channel with no postings is
        /// dropped. In any other mode, empty channels still appear.
        /// </summary>
        protected virtual bool validateChannelForRender(Channel cmsChannel)
        {
            bool blnValid=true;
            if (this.validateChannel)
            {
                // only validate in production and preview modes
                if (WebAuthorContext.Current.Mode == WebAuthorContextMode.PresentationPublished || WebAuthorContext.Current.Mode == WebAuthorContextMode.PresentationUnpublishedPreview || WebAuthorContext.Current.Mode == WebAuthorContextMode.AuthoringPreview )
                {
                    blnValid=cmsChannel.Postings.Count >0 ; 
                }
                
            }
            
            return blnValid;
        }
        /// <summary>
        /// Every posting is visited, but once a positive _MaxReturn is reached the rest are not
        /// appended. Posts rejected by isValidPost never use up the count. Example: with MaxReturn
        /// 2 and three matching posts, only posts numbered 1 and 2 are appended.
        /// </summary>
        protected virtual XmlElement searchChannel(XmlDocument xmlDoc, Channel cmsChannel)
        {
            XmlElement channelNode = getChannelData(xmlDoc, cmsChannel);
            foreach(Posting cmsPost in cmsChannel.Postings)
            {
                if (isValidPost(cmsPost)) 
                {
                    //Do not return more than maximum number
                    if (_MaxReturn==0 || _ItemCount < _MaxReturn )
                    {
                        channelNode.AppendChild(searchPost(xmlDoc,cmsPost));
                    }

                }
            }
            return channelNode;
        }
        /// <summary>
        /// The postcount attribute counts all postings in the channel, not only those passing
        /// isValidPost or the MaxReturn limit.
        /// </summary>
        protected virtual XmlElement getChannelData(XmlDocument xmlDoc, Channel cmsChannel)
        {
            
            XmlElement channelNode = xmlDoc.CreateElement("","channel","");
            // The attribute serialiser escapes ampersands, so "A&B" serialises as "A&amp;B".
            channelNode.Attributes.Append(getAttribute(xmlDoc,m_cstrXML_NODE_NAME,cmsChannel.DisplayName ));
            channelNode.Attributes.Append(getAttribute(xmlDoc,"url",cmsChannel.UrlModePublished));
            channelNode.Attributes.Append(getAttribute(xmlDoc,"postcount",cmsChannel.Postings.Count.ToString()));
            return channelNode;
        }
        /// <summary>
        /// Increments _ItemCount first so getPostData stamps the new number. Placeholder children
        /// are added only when search_Placeholders is non-empty.
        /// </summary>
        protected virtual XmlElement searchPost(XmlDocument xmlDoc, Posting cmsPost)
        {
            _ItemCount ++;
            XmlElement postNode=getPostData(xmlDoc ,cmsPost);
            if (this._search_Placeholders.Length >0)
            {
                foreach(Placeholder cmsPH in cmsPost.Placeholders)
                {
                    if (isValidPlaceHolder(cmsPH))
                    {
                        postNode.AppendChild(getPlaceholderData(xmlDoc, cmsPH));

                    }
                }
            }
            return postNode;
        }
         /// <summary>
         /// Attribute names come from cmsPostProperties, so renaming a member changes the XML that
         /// stylesheets read.
         /// </summary>
         protected virtual XmlElement getPostData(XmlDocument xmlDoc, Posting cmsPost)
        {
            XmlElement postNode = xmlDoc.CreateElement("","post","");
            postNode.Attributes.Append(getAttribute(xmlDoc,postList.cmsPostProperties.name.ToString(),cmsPost.Name));
            postNode.Attributes.Append(getAttribute(xmlDoc,postList.cmsPostProperties.displayname.ToString(),cmsPost.DisplayName));
            postNode.Attributes.Append(getAttribute(xmlDoc,postList.cmsPostProperties.url.ToString(),cmsPost.Url));
            postNode.Attributes.Append(getAttribute(xmlDoc,postList.cmsPostProperties.guid.ToString(),cmsPost.Guid));
            postNode.Attributes.Append(getAttribute(xmlDoc,postList.cmsPostProperties.number.ToString(),_ItemCount.ToString()));
           
            return postNode;
        }
        /// <summary>
        /// A placeholder counts as an image when "Image" occurs after the first character of its
        /// runtime type's full name, and it contributes its Src. Every other placeholder
        /// contributes its data source's raw content.
        /// </summary>
        protected virtual XmlElement getPlaceholderData(XmlDocument xmlDoc, Placeholder cmsPH)
        {
            XmlElement placeholderNode = xmlDoc.CreateElement("","placeholder","");
            Type t = cmsPH.GetType();
            string strValue= ( t.UnderlyingSystemType.ToString().IndexOf("Image") > 0)? ((ImagePlaceholder) cmsPH).Src : cmsPH.Datasource.RawContent;
            placeholderNode.AppendChild(getElement(xmlDoc,m_cstrXML_NODE_NAME ,cmsPH.Name));
            placeholderNode.AppendChild(getElement(xmlDoc,m_cstrXML_NODE_VALUE ,strValue));
            return placeholderNode;
        }
        protected XmlAttribute getAttribute(XmlDocument xmlDoc, string sName, string sValue)
        {
            XmlAttribute itemAttribute =xmlDoc.CreateAttribute(sName);
            itemAttribute.Value = sValue;
            return itemAttribute;
        }
        /// <summary>
        /// The value is cleaned, then parsed as markup so HTML fragments become child nodes. If
        /// parsing throws, the cleaned text is stored as escaped text. Under the default list,
        /// "&amp;nbsp;" is replaced first, since it is not a predefined XML entity and would
        /// otherwise make InnerXml throw.
        /// </summary>
        protected XmlElement getElement(XmlDocument xmlDoc, string sName, string sValue)
        {
            XmlElement itemElement=xmlDoc.CreateElement("","" + sName,"");
            sValue =cleanItem(sValue);
            try
            {
                itemElement.InnerXml=sValue;
            }
            catch 
            {
                itemElement.InnerText=sValue;
            }
            return itemElement;
        }
        /// <summary>
        /// Matches whole names of the comma list, case-insensitively, so template "FAQ" does not
        /// match a list holding "FAQList".
        /// </summary>
        protected virtual bool isValidPost(Posting cmsPost)
        {
            bool blnValid=true;
            if (this._TemplateName.Length > 0)
            {
                string strTemplate="," + cmsPost.Template.Name.ToUpper() + ",";
                blnValid=(("," + this._TemplateName.ToUpper() + ",").IndexOf(strTemplate) > -1);
                
            }
            return blnValid;
        }
        /// <summary>
        /// Uses the same comma-wrapped, upper-cased whole-name match as isValidPost. Example: the
        /// list "body,Title" becomes ",BODY,TITLE,", which contains ",TITLE," but not ",BODY2,".
        /// </summary>
        protected virtual bool isValidPlaceHolder(Placeholder cmsPH)
        {
            bool blnValid=true;
            if (this._search_Placeholders.Length > 0)
            {
               string strPH="," + cmsPH.Name.ToUpper() + ",";
               string strList="," + _search_Placeholders.ToUpper() + ",";
               blnValid=(strList.IndexOf(strPH) > -1 || this._search_Placeholders =="*");
            }

            return blnValid;
        }
        /// <summary>
        /// The current request's channel from the CMS context. It is used for "*" entries and as
        /// the base for plain names.
        /// </summary>
        private Channel getChannel()
        {
            CmsHttpContext context =CmsHttpContext.Current;
            return context.Channel;
        }
        /// <summary>
        /// Examples with current channel path "/channels/site": "/news" becomes "/channels/news",
        /// "/Channels/news" is kept as given, and "news" becomes "/channels/site/news".
        /// </summary>
        private Channel getChannel(string sChannel)
        {

            //if starts with .. then we are navigating relatively from the current channel
            if (sChannel.IndexOf("..") == 0)
            {
                return getChannelRelative(sChannel);

            }
            string sPath;
            if (sChannel.IndexOf("/") ==0)
            {
                if (sChannel.ToLower().IndexOf("/channels") != 0 )
                {
                    sPath="/channels" + sChannel ;
                }
                else
                {
                    sPath=sChannel;
                }
            }
            else
            {
                sPath=getChannel().Path + "/"  + sChannel ;
            }

            // Collapses a doubled slash produced by the joins, e.g. "/channels//news" becomes
            // "/channels/news".
            sPath =sPath.Replace("//","/") ;
            // The search returns a general hierarchy item. A path that names a non-channel item
            // makes this cast throw.
            Channel channel= (Channel) CmsHttpContext.Current.Searches.GetByPath(sPath);
            return channel;
        }
        private Channel getChannelRelative(string sPath)
        {
            // Paths starting with ".." are passed to the CMS to resolve against the current
            // channel, not rebuilt as absolute paths.
            Channel channel =(Channel) CmsHttpContext.Current.Channel .GetByRelativePath(sPath);
            return channel;
        }
        /// <summary>
        /// Each fragment is replaced as written and in upper case. With the default list,
        /// "&lt;br&gt;" and "&lt;BR&gt;" both become a space, while "&lt;Br&gt;" is left as it is.
        /// </summary>
        protected virtual string cleanItem(string sValue)
        {
            // Empty entries, as from a doubled or trailing comma, replace nothing.
            string[] aryFind = this.replaceList.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);
            string result=sValue;
            for (int i=0; i < aryFind.Length ; i ++)
            {
                result=result.Replace(aryFind[i],this.replacementValue);
                result=result.Replace(aryFind[i].ToUpper(),this.replacementValue);
            }
            return result;
        }
		/// <summary>
		/// Order matters: the XML is built, optionally saved, preTransform fires, the stylesheet
		/// runs, the XML fallback applies, and then reprocessReady fires.
		/// </summary>
		private string getHTML()
		{		
            _xmlResult= getXML();

			// Writes to a fixed local path. Any failure, such as a missing folder, is ignored so
			// rendering continues.
			if(_SaveXml)
			{
				try
				{
					_xmlResult.Save(@"C:\temp\sampleXML.xml");
				}catch{}
			}
			string strResult="";
			string strOutput ="";
            PreTransform();

            //Transform The Output if XSL is set

            if (this.XSLT_Stylesheet.Length > 0)
            
                strResult=transFormResult(this.XSLT_Stylesheet, _xmlResult);

            //Otherwise convert the XML to an HTML friendly string
            if (strResult.Length==0 && ReturnXml)
            {
                
                
                // Without ReturnXml the control renders an empty string here. displayAsHTML shows
                // each tag escaped and bolded on its own line.
                strResult=postHelper.displayAsHTML(_xmlResult.InnerXml);
            }
            OnReprocessReady();	
            return strResult + strOutput;	
		}
        /// <summary>
        /// Maps the virtual path to a file, loads it as the stylesheet and applies it with
        /// _XSL_Args. Any failure, including a missing file or a bad stylesheet, becomes a bold
        /// HTML fragment carrying the message, so the page still renders. The reader is closed on
        /// both paths.
        /// </summary>
        private string transFormResult(string strXSL_Path, XmlDocument XML_Data)
        {
            XmlTextReader xmlXSL=null;
            string strOutput="";
            try
            {
                string strXSLPath=HttpContext.Current.Server.MapPath(strXSL_Path);
                xmlXSL = new XmlTextReader(strXSLPath);	
                strOutput =postHelper.transformXML(XML_Data, xmlXSL,  this._XSL_Args);
                xmlXSL.Close();
            }
            catch (Exception e)
            {
                string sHTML="<br><b>";
                sHTML +="<error>";
                sHTML +="<message>";
                sHTML +=e.Message;
                sHTML +="</message>";
                sHTML +="</b>";
                if (xmlXSL  != null) xmlXSL.Close();
                strOutput +=sHTML;
			}
            return strOutput ;
        }
     
        /// <summary>
        /// A null path returns the stored XML unformatted. Any other path reruns the transform over
        /// the same document, including elements added with addItem. It must follow getHTML, which
        /// sets _xmlResult.
        /// </summary>
        public string reprocessResult(string XSL_Path)
        {
            if (XSL_Path==null) return _xmlResult.InnerXml;
            return transFormResult(XSL_Path, _xmlResult);
        }
        /// <summary>
        /// Appends an element directly under the root, beside the channels or channel element, with
        /// the same attributes as a post. A null or empty node name falls back to
        /// externalItemNodeName. Numbering continues from _ItemCount, so after five posts the item
        /// is number 6.
        /// </summary>
        public virtual void addItem(string sName, string sDisplayName, string sUrl,string sGUID, string sText, string sNodeName)
        {
            sNodeName=(sNodeName == null || sNodeName=="")? externalItemNodeName : sNodeName;
            XmlElement objElement=getElement(this._xmlResult, sNodeName, cleanItem(sText));
            objElement.Attributes.Append(getAttribute(this._xmlResult, cmsPostProperties.name.ToString(), sName));
            objElement.Attributes.Append(getAttribute(this._xmlResult, cmsPostProperties.displayname.ToString(), sDisplayName));
            objElement.Attributes.Append(getAttribute(this._xmlResult, cmsPostProperties.url.ToString(), sUrl));
            objElement.Attributes.Append(getAttribute(this._xmlResult, cmsPostProperties.guid.ToString(), sGUID));
            objElement.Attributes.Append(getAttribute(this._xmlResult, cmsPostProperties.number.ToString(), (++_ItemCount).ToString()));
            _xmlResult.FirstChild.AppendChild(objElement);
        }
        
        /// <summary>
        /// Rebuilds and transforms the whole document on each render call.
        /// </summary>
        protected override void Render(HtmlTextWriter output)
		{
			output.Write(getHTML());
		}
    }
}
