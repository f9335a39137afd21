/*
 * Converts a delimited text file into a nested XML channel tree. Each row names one channel in its
 * first non-empty field, and that field's column gives its depth. getChannel parses a row into a
 * cmsChannel, and convertFile turns the run of depths into nested channel elements under one root
 * element, keeping a stack of open depths. The name and display_name attributes it writes are the
 * ones InformationArchitectureBuilder.publishNode reads.
 */
using System;
using System.IO;
using System.Xml;
namespace VelleDor.Utilities {
    internal class csvToXML {
        /// <summary>
        /// Holds one parsed row: a name made usable as a channel name, the text shown to users, and
        /// the zero-based column the name came from.
        /// </summary>
        private struct cmsChannel {
            /// <summary>
            /// The setter stores the safe form of the value and copies the raw value into
            /// DisplayName.
            /// </summary>
            internal string Channelname {
                get {return _ChannelName;}
                set {
                _ChannelName = getSafeName(value);
                DisplayName = value;
                }
            }
            private string _ChannelName;
            private int _Depth;
            internal int Depth {
                get {return _Depth;}
                set {_Depth = value;}
            }
            private string getSafeName(string strName) {
                // Trims the name, then replaces each character that is not a letter, digit or
                // underscore with an underscore, so 'News & Events' becomes 'News___Events'.
                strName = strName.Trim();
                System.Text.RegularExpressions.Regex config = new System.Text.RegularExpressions.Regex("\\W" ,System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return config.Replace(strName, "_");	
            }
            private string _DisplayName;
            internal string DisplayName {
                get {return _DisplayName;}
                set {_DisplayName = value;}
            }
        }

        private string _CSVFile;
        internal string CSVFile {
            get {return _CSVFile;}
            set {_CSVFile = value;}
        }
        private const string m_cstrCSV_DELIMITER_DEFAULT = ",";
        private const string m_cstrXML_OUTPUT_DEFAULT = "cmsXMLNav.xml";
        private const string m_cstrROOT_NODE_NAME_DEFAULT = "nav";
        private string _XMLFile = m_cstrXML_OUTPUT_DEFAULT;
        internal string XMLFile {
            get {return _XMLFile;}
            set {_XMLFile = value;}
        }
        private string _FileDelimiter = m_cstrCSV_DELIMITER_DEFAULT;
        internal string FileDelimiter {
            get {return _FileDelimiter;}
            set {_FileDelimiter = value;}
        }
        private int _MaxDepth = 0;
        internal int MaxDepth {
            get {return _MaxDepth;}
            set{_MaxDepth = value;}
        }

        private string _RootNode = m_cstrROOT_NODE_NAME_DEFAULT;
        internal string RootNode {
            get {return _RootNode;}
            // Null or empty values are ignored, so the root element keeps the name nav.
            set {
                if (value != null && value.Length > 0) {
                    _RootNode = value;
                }
            }
        }

        internal csvToXML() {
        }

        internal csvToXML(string sCSVFile, string sXMLFile) {
            CSVFile = sCSVFile;
            XMLFile = sXMLFile;
        }

        internal csvToXML(string sCSVFile, string sXMLFile,string sFileDelimiter) {
            CSVFile = sCSVFile;
            XMLFile = sXMLFile;
            FileDelimiter = sFileDelimiter;
        }

        internal csvToXML(string sCSVFile, string sXMLFile,string sFileDelimiter, int iMaxDepth) {
            CSVFile = sCSVFile;
            XMLFile = sXMLFile;
            FileDelimiter = sFileDelimiter;
            MaxDepth = iMaxDepth;
        }

        internal csvToXML(string sCSVFile, string sXMLFile,string sFileDelimiter, string sRootNode) {
            CSVFile = sCSVFile;
            XMLFile = sXMLFile;
            FileDelimiter = sFileDelimiter;
            RootNode = sRootNode;
        }

        internal csvToXML(string sCSVFile, string sXMLFile,string sFileDelimiter, int iMaxDepth,string sRootNode) {
            CSVFile = sCSVFile;
            XMLFile = sXMLFile;
            FileDelimiter = sFileDelimiter;
            MaxDepth = iMaxDepth;
            RootNode = sRootNode;
        }

        /// <summary>
        /// Throws when CSVFile does not exist; otherwise it overwrites XMLFile with the converted
        /// tree. No XML declaration is written, only the root element and its contents.
        /// </summary>
        internal void convertFile() {
            if (File.Exists(CSVFile)) {
                StreamReader objCSVFile = null;
                XmlTextWriter objXMLFile = null;
                try {
                    objCSVFile = new StreamReader(_CSVFile);
                    objXMLFile = new XmlTextWriter(this._XMLFile, null);
                    objXMLFile.IndentChar = '\t';
                    objXMLFile.Indentation = 1;
                    // The depths of the channels open now, the innermost on top.
                    System.Collections.Stack openDepths = new System.Collections.Stack();
                    objXMLFile.WriteStartElement("", _RootNode, "");
                    while (objCSVFile.Peek() > -1) {
                        string strRow = objCSVFile.ReadLine();
                        // A blank row still yields a channel at depth 0 with no name set.
                        cmsChannel upnode = getChannel(strRow);
                        // A row closes each open channel at its depth or deeper. Going from depth 2 to
                        // depth 0 closes three elements when all three levels were opened.
                        for(;openDepths.Count > 0 && (int)openDepths.Peek() >= upnode.Depth;openDepths.Pop()){
                            objXMLFile.WriteEndElement();
                        }
                        // The gap between depths is not checked, so a jump from 0 to 2 nests the
                        // depth-2 channel directly inside the depth-0 one.
                        openDepths.Push(upnode.Depth);
                        objXMLFile.WriteStartElement("", "channel", "");
                        objXMLFile.WriteAttributeString("", "name", "", upnode.Channelname);
                        objXMLFile.WriteAttributeString("", "display_name", "", upnode.DisplayName);
                    }
                    // Closes the open channels and the root element; an empty file has only the
                    // root.
                    for(;openDepths.Count > 0;openDepths.Pop()){
                        objXMLFile.WriteEndElement();
                    }
                    objXMLFile.WriteEndElement();
                    objCSVFile.Close();
                    objXMLFile.Flush();
                    objXMLFile.Close();
                }
                catch (Exception ex) {
                    throw ex;
                }
                finally {
                    // Both files are closed also when the conversion fails.
                    if (objCSVFile != null) objCSVFile.Close();
                    if (objXMLFile != null) objXMLFile.Close();
                }
            } else {
                Exception csvFileMissing = new Exception("The provided CSV file does not exist");
                throw csvFileMissing;
            }

        }

        /// <summary>
        /// FileDelimiter must hold exactly one character, because char.Parse throws on any other
        /// length. For the row ',,Sports|Sport news' the fields are '', '' and 'Sports|Sport news',
        /// which gives depth 2, name Sports and display name Sport news.
        /// </summary>
        private cmsChannel getChannel(string sRow) {
            string[] fullrow = sRow.Split(char.Parse(FileDelimiter));
            // Loop through to determine depth
            cmsChannel thisChannel = new cmsChannel();
            for (int i=0;i < fullrow.Length;i++) {
                if (fullrow[i].Length > 0) {
                    string currName = fullrow[i];
                    string[] nameparts = currName.Split(('|'));
                    string name = nameparts[0];
                    string display_name = ((nameparts.Length>1)?nameparts[1]:"");
                    // Channelname must be set before DisplayName, because its setter overwrites
                    // DisplayName with the raw field.
                    thisChannel.Channelname =name;
                    if (display_name != "") {
                        thisChannel.DisplayName = display_name;
                    }
                    thisChannel.Depth = i;
                    // Setting i past the end stops the loop, so only the first non-empty field
                    // counts and any later fields in the row are ignored.
                    i = fullrow.Length;
                }
            }
            return thisChannel;
        }
    }
}
