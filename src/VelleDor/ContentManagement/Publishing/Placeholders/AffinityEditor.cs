/*
 * A composite web control that shows five text boxes and a button, and on click appends the
 * entered values as one new entry to the XML file named by XmlDataFile. CreateChildControls builds
 * the controls and keeps references to them in the fields that AddItem reads. AddItem calls
 * EnsureChildControls first, so it also works when called directly rather than from the button.
 * The Css properties are copied into the child controls when those are created, so a change made
 * afterwards does not reach them.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace VelleDor.ContentManagement.Publishing.Placeholders
{
    /// <summary>
    /// The panel beside the selector that adds an item to the affinity catalogue (XmlDataFile),
    /// so that the selector offers it from then on.
    /// </summary>
    internal class AffinityEditor : WebControl, INamingContainer
    {
        /// <summary>
        /// Shape of the file: a root 'items' element, and under it one 'affinity_item' per entry,
        /// carrying a 'category' attribute and the child elements display_text, description, url
        /// and target.
        /// </summary>
        private const string mcstrTITLE = "Add an affinity item";
        private const string mcstrXML_ROOT_NODE = "items";
        private const string mcstrXML_AFFINITY_NODE = "affinity_item";
        private const string mcstrXML_CATEGORY_ATTRIBUTE = "category";

        /// <summary>
        /// Null until CreateChildControls has run.
        /// </summary>
        private TextBox txtDisplayText;
        private TextBox txtCategory;
        private TextBox txtDescription;
        private TextBox txtUrl;
        private TextBox txtTarget;
        private Label lblError;

        /// <summary>
        /// The same path is loaded and then saved back. The file must already exist, with 'items'
        /// as its root element.
        /// </summary>
        private string _xmlDataFile = "";
        public string XmlDataFile
        {
            get { return _xmlDataFile; }
            set { _xmlDataFile = value; }
        }

        private string _CSSError = "";
        public string CssError
        {
            get { return _CSSError; }
            set { _CSSError = value; }
        }

        private string _CSSPanel = "";
        public string CssPanel
        {
            get { return _CSSPanel; }
            set { _CSSPanel = value; }
        }

        private string _CSSTitle = "";
        public string CssTitle
        {
            get { return _CSSTitle; }
            set { _CSSTitle = value; }
        }

        protected override void CreateChildControls()
        {
            Panel pnlEditor = new Panel();
            pnlEditor.CssClass = _CSSPanel;
            Label lblTitle = new Label();
            lblTitle.CssClass = _CSSTitle;
            lblTitle.Text = mcstrTITLE;
            pnlEditor.Controls.Add(lblTitle);
            txtDisplayText = AddField(pnlEditor, "txtDisplayText", "Display text");
            txtCategory = AddField(pnlEditor, "txtCategory", "Category");
            txtDescription = AddField(pnlEditor, "txtDescription", "Description");
            txtUrl = AddField(pnlEditor, "txtUrl", "Url");
            txtTarget = AddField(pnlEditor, "txtTarget", "Target");
            Button cmdAddItem = new Button();
            // INamingContainer prefixes these IDs with this control's own ID, so two editors on
            // one page do not clash, and the posted values and the click map back to these
            // controls on postback.
            cmdAddItem.ID = "cmdAddItem";
            cmdAddItem.Text = "Add item";
            cmdAddItem.Click += new EventHandler(cmdAddItem_Click);
            pnlEditor.Controls.Add(cmdAddItem);
            lblError = new Label();
            lblError.CssClass = _CSSError;
            pnlEditor.Controls.Add(lblError);
            Controls.Add(pnlEditor);
        }

        private TextBox AddField(Panel pnlEditor, string strId, string strCaption)
        {
            Label lblCaption = new Label();
            // The leading '<br>' puts each field on its own line; Label renders its Text without
            // encoding, so the markup takes effect.
            lblCaption.Text = "<br>" + strCaption + " ";
            pnlEditor.Controls.Add(lblCaption);
            TextBox txtField = new TextBox();
            txtField.ID = strId;
            pnlEditor.Controls.Add(txtField);
            return txtField;
        }

        private void cmdAddItem_Click(object sender, EventArgs e)
        {
            AddItem();
        }

        /// <summary>
        /// Appends the entered item to the catalogue file; display text, category and url are
        /// required, and the error is shown instead when one is missing or the file can't be
        /// written.
        /// </summary>
        internal void AddItem()
        {
            EnsureChildControls();
            // Only these three are required; an empty description or target is still written, as
            // an empty element.
            if (txtDisplayText.Text.Trim() == "" || txtCategory.Text.Trim() == "" || txtUrl.Text.Trim() == "")
            {
                lblError.Text = "Enter the display text, category and url of the item.";
                return;
            }
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(_xmlDataFile);
                // Empty prefix and namespace, so the new elements are unqualified, like the name
                // 'items' used by SelectSingleNode below.
                XmlElement xmlItem = xmlDoc.CreateElement("", mcstrXML_AFFINITY_NODE, "");
                xmlItem.SetAttribute(mcstrXML_CATEGORY_ATTRIBUTE, txtCategory.Text.Trim());
                AddNode(xmlItem, "display_text", txtDisplayText.Text.Trim());
                AddNode(xmlItem, "description", txtDescription.Text.Trim());
                AddNode(xmlItem, "url", txtUrl.Text.Trim());
                AddNode(xmlItem, "target", txtTarget.Text.Trim());
                // Finds the root only when it is named 'items'. Otherwise SelectSingleNode returns
                // null, the exception is caught below, and the file is not saved.
                xmlDoc.SelectSingleNode(mcstrXML_ROOT_NODE).AppendChild(xmlItem);
                // Save rewrites the whole file. The inputs are cleared only after it succeeds, so
                // a failure keeps what the user typed.
                xmlDoc.Save(_xmlDataFile);
                lblError.Text = "";
                txtDisplayText.Text = txtCategory.Text = txtDescription.Text = txtUrl.Text = txtTarget.Text = "";
            }
            catch (Exception ex)
            {
                // Any load, lookup or save failure ends up here, and the text boxes keep their
                // values.
                lblError.Text = "Unable to add the item: " + ex.Message;
            }
        }

        private static void AddNode(XmlElement xmlItem, string strName, string strValue)
        {
            // The child is created by the item's owner document so that it belongs to the same
            // document and can be appended.
            XmlElement xmlNode = xmlItem.OwnerDocument.CreateElement("", strName, "");
            xmlNode.InnerText = strValue;
            xmlItem.AppendChild(xmlNode);
        }
    }
}
