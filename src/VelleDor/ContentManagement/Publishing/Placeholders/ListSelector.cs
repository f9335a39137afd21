/*
 * Provides an authoring editor for picking up to MaxItems entries from an XML catalogue of
 * affinity items and for writing the picks out as placeholder XML. CreateChildControls builds the
 * child controls and Render lays them out in a table. The hosting code calls LoadForAuthoring with
 * saved XML, which fills the selected list; PopulateList then fills the available list and the
 * category dropdown from the catalogue file named by XmlDataFile. The button handlers move entries
 * between the two lists and keep arrSelectedItems in step with lstSelected. GetPlaceholderXml and
 * GetPreviewXml serialize the picks, looking up description, url and target for each entry in the
 * catalogue. Every entry is identified by a key of the form "text*category", which is split at the
 * first "*" whenever the text or category is needed again.
 */
namespace VelleDor.ContentManagement.Publishing.Placeholders
{
	using Microsoft.ContentManagement.Publishing;
	using Microsoft.ContentManagement.Publishing.Extensions.Placeholders;
	using System;
	using System.Collections;
	using System.Resources;
	using System.Text;
	using System.Xml;
	using System.ComponentModel.Design;
	using System.ComponentModel;

	/// <summary>
	/// A multiple selection listbox control for affinity items.
	/// The control is used by the AffinityItemsPlaceholder to render the placeholder on the page.
	/// </summary>
	internal class ListSelector: System.Web.UI.WebControls.WebControl, System.Web.UI.INamingContainer
	{
      /// <summary>
      /// Initial text for the title box. It is copied into txtTitle only when the child controls
      /// are created, and the getter keeps returning this field even after the author edits the
      /// box.
      /// </summary>
      private string _title;
      /// <summary>
      /// Shown in the heading label above the editor and read once, in CreateChildControls.
      /// </summary>
      private string _controlDisplayTitle = "Affinity Items";
      /// <summary>
      /// When true, the category dropdown is disabled and FilterValues keeps the configured
      /// category order instead of sorting it.
      /// </summary>
      private bool _categoryListLocked = false;
      /// <summary>
      /// Upper limit on the number of entries in lstSelected, checked by addClick and IsAddAllowed
      /// and shown in the selected-list caption; it defaults to 5.
      /// </summary>
      private int _maxItems = 5;
      /// <summary>
      /// Comma-separated category names. Empty means every category found in the catalogue is used,
      /// with an "All" entry placed first in the dropdown.
      /// </summary>
      private string _categoryList = "";
      /// <summary>
      /// Kept per ListSelector instance, so each editor and placeholder has its own. It holds item
      /// keys in the "text*category" form and mirrors the order of lstSelected.
      /// </summary>
      private System.Collections.ArrayList arrSelectedItems = new ArrayList();
      private const string mcstrCategoryCaption = "Category";
      private const string mcstrAvailableCaption = "Available";
      private const string mcstrSelectedCaption = "Selected";
      private const string mcstrAddCaption = "Add";
      private const string mcstrRemoveCaption = "Remove";
      private const string mcstrClearCaption = "Clear";
      private const string mcstrUpCaption = "+";
      private const string mcstrDownCaption = "-";
      /// <summary>
      /// The "*" is replaced by the MaxItems value, so a limit of 5 shows "Maximum 5 Items".
      /// </summary>
      private const string mcstrMESSAGE_CAPTION = "Maximum * Items";
      private const string mcstrCHECKBOX_CAPTION = "Visible";
      private System.Web.UI.WebControls.Label lblDisplayName;
      private System.Web.UI.WebControls.Label lblError;	
      private System.Web.UI.WebControls.CheckBox chkVisible;
      private System.Web.UI.WebControls.TextBox txtTitle;
      private System.Web.UI.WebControls.Label lblCategoryCaption;
      private System.Web.UI.WebControls.DropDownList lstCategories;
      private System.Web.UI.WebControls.Label lblAvailableCaption;
      private System.Web.UI.WebControls.ListBox lstAvailable;
      private System.Web.UI.WebControls.Button cmdAdd;
      private System.Web.UI.WebControls.Button cmdRemove;	
      private System.Web.UI.WebControls.Button cmdClear;
      private System.Web.UI.WebControls.Label lblMessage;
      private System.Web.UI.WebControls.Label lblSelectedCaption;
      private System.Web.UI.WebControls.ListBox lstSelected;
      private System.Web.UI.WebControls.Button cmdUp;	
      private System.Web.UI.WebControls.Button cmdDown;
      private System.Web.UI.WebControls.ListSelectionMode _selectFromMode = System.Web.UI.WebControls.ListSelectionMode.Multiple;
      private System.Web.UI.WebControls.ListSelectionMode _selectToMode = System.Web.UI.WebControls.ListSelectionMode.Multiple;
      /// <summary>
      /// Used both on the catalogue file and on saved placeholder XML, because both share the
      /// items/affinity_item layout.
      /// </summary>
      private const string mcstrXML_SELECT_ALL_ITEMS = "/items/affinity_item";
      private const string mcstrXML_TITLE_ATTRIBUTE = "title";
      private const string mcstrXML_CATEGORY_ATTRIBUTE = "category";
      private const string mcstrXML_VISIBLE_ATTRIBUTE = "visible";
      private const string mcstrXML_KEY_ATTRIBUTE = "key";
      private const string mcstrXML_ROOT_NODE = "items";
      private const string mcstrXML_AFFINITY_NODE = "affinity_item";
      private const string mcstrXML_DESCRIPTION_NODE = "description";
      private const string mcstrXML_DISPLAY_TEXT_NODE = "display_text";
      private const string mcstrXML_URL_NODE = "url";
      private const string mcstrXML_TARGET_NODE = "target";
      /// <summary>
      /// Path handed to XmlTextReader in GetXmlData. The catalogue is reread from it on every
      /// lookup.
      /// </summary>
      private string _xmlDataFile;
      /// <summary>
      /// The panel and title classes are applied in Render, and the other classes are copied to
      /// their child controls when those controls are created.
      /// </summary>
      private string _CSSTitle = "";
      private string _CSSPanel = "";
      private string _CSSAvailableList = "";
      private string _CSSSelectedList = "";
      private string _CSSCategoryList = "";
      private string _CSSMessage = "";
		#region General
      public string Title
      {
        get
        {
          return _title;
        }
        set
        {
          _title = value;
        }
      }
      public string XmlDataFile
      {
        get
        {
          return _xmlDataFile;
        }
        set 
        {
          _xmlDataFile = value;
        }
      }
      public string ControlDisplayTitle
      {
        get
        {
          return _controlDisplayTitle;
        }
        set
        {
          _controlDisplayTitle = value;
        }
      }
      public string CategoryList
      {
        get
        {
          return _categoryList;
        }
        set
        {
          _categoryList = value;
        }
      }
      public bool CategoryListLocked
      {
        get
        {
          return _categoryListLocked;
        }
        set
        {
          _categoryListLocked = value;
        }
      }
      public int MaxItems
      {
        get
        {
          return _maxItems;
        }
        set
        {
          _maxItems = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the control's title in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssTitle
      {
        get
        {
          return _CSSTitle;
        }
        set
        {
          _CSSTitle = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the control panel in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssPanel
      {
        get
        {
          return _CSSPanel;
        }
        set
        {
          _CSSPanel = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the available items listbox in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssAvailableList
      {
        get
        {
          return _CSSAvailableList;
        }
        set
        {
          _CSSAvailableList = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the selected items listbox in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssSelectedList
      {
        get
        {
          return _CSSSelectedList;
        }
        set
        {
          _CSSSelectedList = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the category listbox in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssCategoryList
      {
        get
        {
          return _CSSCategoryList;
        }
        set
        {
          _CSSCategoryList = value;
        }
      }
      [
        DescriptionAttribute("This sets the CSS class of the controls message text in authoring mode"),
        DefaultValueAttribute(""),
        CategoryAttribute("CSS")
      ]
      public string CssMessage
      {
        get
        {
          return _CSSMessage;
        }
        set
        {
          _CSSMessage = value;
        }
      }
      /// <summary>
      /// Applied to lstAvailable only when it is created, so a change made after the children exist
      /// does not reach the list.
      /// </summary>
      [
        DescriptionAttribute("Switch the From Lists selection mide between Multi and single"),
        BindableAttribute(true), 
        DefaultValueAttribute(System.Web.UI.WebControls.ListSelectionMode.Multiple), 
        CategoryAttribute("Custom")
      ]
      public System.Web.UI.WebControls.ListSelectionMode SelectFromMode
      {
        get
        {
          return _selectFromMode;
        }
        set
        {
          _selectFromMode = value;
        }
      }
      /// <summary>
      /// Applied to lstSelected only when it is created. upClick and downClick use SelectedIndex,
      /// so in multiple mode only the first highlighted entry is moved.
      /// </summary>
      [
        DescriptionAttribute("Switch the SelectToMode Lists selection mide between Multi and single"),
        BindableAttribute(true),
        DefaultValueAttribute(System.Web.UI.WebControls.ListSelectionMode.Multiple),
        CategoryAttribute("Custom")
      ]
      public System.Web.UI.WebControls.ListSelectionMode SelectToMode
      {
        get
        {
          return _selectToMode;
        }
        set
        {
          _selectToMode = value;
        }
      }
	  #endregion
	
	  #region Control Overrides
	  public override System.Web.UI.ControlCollection Controls
	  {
		get
		{
		  // Building the children before handing out the collection means outside code that reads
		  // Controls always finds the editor's controls in place.
		  EnsureChildControls();
		  return base.Controls;
		}
	  }
      protected override void CreateChildControls()
      {
        // Clearing first lets the method run again without leaving duplicate children. Property
        // values are copied into the children here, so later changes to Title, MaxItems, the CSS
        // properties or the selection modes do not affect children that already exist.
        Controls.Clear();
        lblDisplayName = new System.Web.UI.WebControls.Label();
        lblDisplayName.Text = _controlDisplayTitle;
        lblError = new System.Web.UI.WebControls.Label();
        lblError.Text = "";
        lblError.CssClass = _CSSMessage;
        chkVisible = new System.Web.UI.WebControls.CheckBox();
        chkVisible.Text = mcstrCHECKBOX_CAPTION;
        txtTitle = new System.Web.UI.WebControls.TextBox();
        txtTitle.Text = _title;
        lblCategoryCaption = new System.Web.UI.WebControls.Label();
        lblCategoryCaption.Text = mcstrCategoryCaption;
        lstCategories = new System.Web.UI.WebControls.DropDownList();
        lstCategories.CssClass = _CSSCategoryList;
        // AutoPostBack makes a change of category post back at once, so categoryChanged can refill
        // the available list.
        lstCategories.AutoPostBack = true;
        lstCategories.SelectedIndexChanged += new EventHandler(this.categoryChanged);
        // A locked category list is still shown, but the author cannot change the category.
        lstCategories.Enabled = !_categoryListLocked;
        lblAvailableCaption = new System.Web.UI.WebControls.Label();
        lblAvailableCaption.Text = mcstrAvailableCaption;
        lstAvailable = new System.Web.UI.WebControls.ListBox();
        lstAvailable.CssClass = _CSSAvailableList;
        lstAvailable.SelectionMode = _selectFromMode;
        cmdAdd = new System.Web.UI.WebControls.Button();
        cmdAdd.Click += new System.EventHandler(this.addClick);
        cmdAdd.Text = mcstrAddCaption;
        cmdAdd.Width = System.Web.UI.WebControls.Unit.Pixel(60);
        cmdRemove = new System.Web.UI.WebControls.Button();
        cmdRemove.Click += new System.EventHandler(this.removeClick);
        cmdRemove.Text = mcstrRemoveCaption;
        cmdRemove.Width = System.Web.UI.WebControls.Unit.Pixel(60);
        cmdClear = new System.Web.UI.WebControls.Button();
        cmdClear.Click += new System.EventHandler(this.clearClick);
        cmdClear.Text = mcstrClearCaption;
        cmdClear.Width = System.Web.UI.WebControls.Unit.Pixel(60);
        lblMessage = new System.Web.UI.WebControls.Label();
        lblMessage.CssClass = _CSSMessage;
        lblMessage.Text = "";
        lblSelectedCaption = new System.Web.UI.WebControls.Label();
        // With the default limit, this reads "Selected (max 5)".
        lblSelectedCaption.Text = "Selected (max " + MaxItems + ")";
        lstSelected = new System.Web.UI.WebControls.ListBox();
        // lstSelected is the only child given a fixed ID; the other children get generated IDs.
        lstSelected.ID = "lstSelected";
        lstSelected.CssClass = _CSSSelectedList;
        lstSelected.SelectionMode = _selectToMode;
        cmdUp = new System.Web.UI.WebControls.Button();
        cmdUp.Click += new System.EventHandler(this.upClick);
        cmdUp.Text = mcstrUpCaption;
        cmdUp.Width = System.Web.UI.WebControls.Unit.Pixel(25);
        cmdDown = new System.Web.UI.WebControls.Button();
        cmdDown.Click += new System.EventHandler(this.downClick);
        cmdDown.Text = mcstrDownCaption;
        cmdDown.Width = System.Web.UI.WebControls.Unit.Pixel(25);
        Controls.Add(lblDisplayName);
        Controls.Add(lblError);
        Controls.Add(chkVisible);
        Controls.Add(txtTitle);
        Controls.Add(lblCategoryCaption);
        Controls.Add(lstCategories);
        Controls.Add(lblAvailableCaption);
        Controls.Add(lstAvailable);
        Controls.Add(cmdAdd);
        Controls.Add(cmdRemove);	
        Controls.Add(cmdClear);
        Controls.Add(lblSelectedCaption);
        Controls.Add(lstSelected);
        Controls.Add(cmdUp);
        Controls.Add(cmdDown);
      }
      protected override void Render(System.Web.UI.HtmlTextWriter writer)
      {
        // AddAttributesToRender puts this control's own attributes, such as its ID and style, on
        // the table tag that is opened below.
        AddAttributesToRender(writer);
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Class, _CSSPanel);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Table);	
        //Title
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        // The title cell spans two columns to match the last row, which is the only row with two
        // cells.
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Colspan,"2");
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Class, _CSSTitle);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblDisplayName.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Error message
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblError.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Visibility
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        chkVisible.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Title
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        txtTitle.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Category caption
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblCategoryCaption.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Category dropdown
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lstCategories.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Available caption
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblAvailableCaption.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //Available Items
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lstAvailable.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag();
        //Add button
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Align, "center");
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        cmdAdd.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag();	
        //Remove button
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Align, "center");
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        cmdRemove.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag();
        //Clear button
        writer.AddAttribute(System.Web.UI.HtmlTextWriterAttribute.Align, "center");
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        cmdClear.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag(); 	
        //Message
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblMessage.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag();	
        //Selected Caption
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lblSelectedCaption.RenderControl(writer);
        writer.RenderEndTag(); 
        writer.RenderEndTag();	
        //Selected items and Up and Down buttons
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Tr);
        // The last row pairs lstSelected with a second cell that holds the up and down buttons.
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        lstSelected.RenderControl(writer);
        writer.RenderEndTag();
        //Up/down column
        writer.RenderBeginTag(System.Web.UI.HtmlTextWriterTag.Td);
        cmdUp.RenderControl(writer);
        // Writes a line break between the two buttons so they stack vertically.
        writer.WriteFullBeginTag("br/");
        cmdDown.RenderControl(writer);
        writer.RenderEndTag();
        writer.RenderEndTag();
        //End table tag
        writer.RenderEndTag();
      }
      #endregion
  
	  #region Event Handlers
      /// <summary>
      /// Moves each highlighted entry from lstAvailable to lstSelected, but only when the whole
      /// move stays within MaxItems. Example: with MaxItems 5, three entries already selected and
      /// two highlighted, IsAddAllowed counts 5, so the move happens and Add is then disabled. With
      /// three highlighted it counts 6, nothing moves and the limit message is shown.
      /// </summary>
      private void addClick(Object sender, EventArgs e)
      { 
        lblMessage.Text = "";
        int intSelectedItems = lstSelected.Items.Count;
        //check if adding more item is allowed
        if (intSelectedItems < _maxItems)
        {
          if (IsAddAllowed()) 
          {    
            System.Collections.ArrayList arrItems = new ArrayList();
            for (int i=0; i<lstAvailable.Items.Count;i++)
            {
              if (lstAvailable.Items[i].Selected) 
              {
                System.Web.UI.WebControls.ListItem li = lstAvailable.Items[i];
                // Clearing the highlight keeps the moved entry from arriving highlighted in
                // lstSelected.
                li.Selected = false;
                lstSelected.Items.Add(li) ;
                // Entries are removed only after the loop, because removing them while indexing
                // forward would shift later entries down and skip some of them.
                arrItems.Add(li);
                // Keeps arrSelectedItems in the same order as lstSelected.
                AddSelectedItem(li);
              }
            }
            foreach (System.Web.UI.WebControls.ListItem li in arrItems)
            {
              lstAvailable.Items.Remove(li);
            }
            intSelectedItems = lstSelected.Items.Count;
            // Reaching the limit disables Add until an entry is removed or the list is cleared.
            if(intSelectedItems >= _maxItems) 
            {
              lblMessage.Text = "";
              cmdAdd.Enabled = false;
            }
          }
          else
          {
            lblMessage.Text = mcstrMESSAGE_CAPTION.Replace("*",_maxItems.ToString());
            return;
          }
        }
        else
        {
          lblMessage.Text = mcstrMESSAGE_CAPTION.Replace("*",_maxItems.ToString());
          cmdAdd.Enabled = false;
        }
      }
      /// <summary>
      /// Takes each highlighted entry out of lstSelected. An entry goes back to lstAvailable only
      /// if it belongs to the category now shown, or if "All" is shown, so the available list stays
      /// matched to the filter. Other entries reappear once their category is picked, because
      /// PopulateList lists every catalogue item that is not already selected.
      /// </summary>
      private void removeClick(Object sender, EventArgs e)
      { 
        System.Collections.ArrayList arrItems = new ArrayList();
        for (int i=0; i<lstSelected.Items.Count;i++)
        {
          if (lstSelected.Items[i].Selected) 
          {
            System.Web.UI.WebControls.ListItem li = lstSelected.Items[i];
            li.Selected = false;
            if (IsInCategory(li.Value))
            {
              lstAvailable.Items.Add(li);
            }
            // Collected here and removed after the loop, for the same reason as in addClick.
            arrItems.Add(li);
          }
        }
        foreach (System.Web.UI.WebControls.ListItem li in arrItems)
        {
          lstSelected.Items.Remove(li);
          // ArrayList.Remove drops only the first key equal to this entry's key.
          RemoveSelectedItem(li);
        }
        int intSelectedItems = lstSelected.Items.Count;
        // Dropping below the limit enables Add again and clears any limit message.
        if (intSelectedItems < _maxItems) 
        {
          cmdAdd.Enabled = true;
          lblMessage.Text = "";
        }
        // Returned entries are appended at the end, so the list is sorted again.
        Sort(lstAvailable);
      }
      /// <summary>
      /// Empties lstSelected and arrSelectedItems and enables Add again. Only the entries in the
      /// category now shown are returned to lstAvailable.
      /// </summary>
      private void clearClick(Object sender, EventArgs e)
      { 
        int intItems = lstSelected.Items.Count;
        // The count is read once, and nothing is removed inside the loop, so every index stays in
        // range until Clear runs after the loop.
        for (int i=0; i<intItems;i++)
        {
          System.Web.UI.WebControls.ListItem li = lstSelected.Items[i];
          li.Selected = false;
          if (IsInCategory(li.Value))
          {
            lstAvailable.Items.Add(li);
          }
        }
        lstSelected.Items.Clear();
        ClearSelectedItems();
        cmdAdd.Enabled = true;
        lblMessage.Text = "";
        Sort(lstAvailable);
      }
      /// <summary>
      /// Moves the highlighted entry one place up by rebuilding lstSelected from its keys. Example:
      /// keys A*x, B*y, C*z with C highlighted (index 2) become A*x, C*z, B*y. The rebuilt entries
      /// come back without highlights.
      /// </summary>
      private void upClick(Object sender, EventArgs e)
      {
        // At index 0, or with nothing highlighted (index -1), there is nowhere to move, so
        // highlights are only cleared.
        if(lstSelected.SelectedIndex > 0)
        {
          System.Collections.ArrayList arrItems = new ArrayList();
          try 
          {
            foreach (System.Web.UI.WebControls.ListItem li in lstSelected.Items)
            {
              arrItems.Add(li.Value);
            }
            string strSelectedText = lstSelected.SelectedItem.Value;
            int intSelectedIndex = lstSelected.SelectedIndex;
            arrItems.RemoveAt(intSelectedIndex);
            arrItems.Insert(intSelectedIndex-1,strSelectedText);
            try
            {
              // The same move is applied to arrSelectedItems so it keeps mirroring the list. If
              // the two are out of step, the exception is ignored here and only the list box
              // changes.
              arrSelectedItems.RemoveAt(intSelectedIndex);
              arrSelectedItems.Insert(intSelectedIndex-1,strSelectedText);
            }
            catch{}
            lstSelected.Items.Clear();
            System.Web.UI.WebControls.ListItem li2;
            foreach(string s in arrItems)
            {
              // The display text is the part of the key before the first "*", the same split used
              // wherever a key is shown.
              li2 = new System.Web.UI.WebControls.ListItem(s.Substring(0,s.IndexOf("*")),s);
              lstSelected.Items.Add(li2);
            }
          }
          catch(Exception)
          {
          }
        }
        else
        {
          foreach (System.Web.UI.WebControls.ListItem li in lstSelected.Items)
          {
            li.Selected = false;
          }
        }
      }
      /// <summary>
      /// Moves the highlighted entry one place down by rebuilding lstSelected from its keys.
      /// Example: A*x, B*y, C*z with A highlighted become B*y, A*x, C*z.
      /// </summary>
      private void downClick(Object sender, EventArgs e)
      {
        // Only entries above the last one can move down; for the last entry, highlights are only
        // cleared.
        if(lstSelected.SelectedIndex < lstSelected.Items.Count - 1)
        {
          System.Collections.ArrayList arrItems = new ArrayList();
          try
          {
            foreach (System.Web.UI.WebControls.ListItem li in lstSelected.Items)
            {
              arrItems.Add(li.Value);
            }
            string strSelectedText = lstSelected.SelectedItem.Value;
            int intSelectedIndex = lstSelected.SelectedIndex;
            arrItems.RemoveAt(intSelectedIndex);
            arrItems.Insert(intSelectedIndex+1,strSelectedText);
            try
            {
              // Keeps arrSelectedItems in the same order as the rebuilt list, ignoring an
              // exception if the two are out of step.
              arrSelectedItems.RemoveAt(intSelectedIndex);
              arrSelectedItems.Insert(intSelectedIndex+1,strSelectedText);
            }
            catch{}
            lstSelected.Items.Clear();
            System.Web.UI.WebControls.ListItem li2;
            foreach(string s in arrItems)
            {
              li2 = new System.Web.UI.WebControls.ListItem(s.Substring(0,s.IndexOf("*")),s);
              lstSelected.Items.Add(li2);
            }
          }
          catch(Exception)
          {
          }
        }
        else
        {
          foreach (System.Web.UI.WebControls.ListItem li in lstSelected.Items)
          {
            li.Selected = false;
          }
        }
      }
      /// <summary>
      /// Raised by the auto-posting dropdown. UpdateItems refills the available list for the newly
      /// chosen category.
      /// </summary>
      private void categoryChanged(Object sender, EventArgs e)
      {
        UpdateItems();
      }
      #endregion
      
      /// <summary>
      /// Refills the available list from the catalogue file and leaves out any item whose key is
      /// already in lstSelected. If the query matches no nodes, every item is listed instead. The
      /// category dropdown is rebuilt here too, so its earlier selection is lost unless
      /// selectedCategory is passed. Any error, such as an item with no display_text or category,
      /// leaves the list partly filled and is shown in the error label.
      /// </summary>
      internal void PopulateList(string xPath, string selectedCategory)
      {
        // Makes sure the lists exist even when this is called before the control tree is built.
        EnsureChildControls();
        string strText = "";
        string strCategory = "";
        lstAvailable.Items.Clear();
        try
        {
          XmlDocument xmlDoc = GetXmlData();
          XmlNodeList xmlNodes = xmlDoc.SelectNodes(xPath); 
          // A category with no matching items falls back to the query for all items.
          if(xmlNodes.Count == 0)
          {
            xPath = mcstrXML_SELECT_ALL_ITEMS;
            xmlNodes = xmlDoc.SelectNodes(xPath); 
          }
          foreach(XmlNode xmlNode in xmlNodes)
          {
            strText = xmlNode.SelectSingleNode(mcstrXML_DISPLAY_TEXT_NODE).InnerText;
            strCategory = xmlNode.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].Value;
            // The key joins the display text and the category with "*"; for example, text "Home"
            // in category "News" gives "Home*News". The lists, arrSelectedItems and the saved XML
            // all refer to entries by this key.
            System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(strText, strText + "*" + strCategory);
            // Entries already in lstSelected are left out, so no item is shown in both lists.
            if(!IsItemSelected(li))
            {
              lstAvailable.Items.Add(li);
            }
          }
          // Runs after the items are loaded, so a catalogue error stops the method before the
          // dropdown is rebuilt.
          PopulateCategoryList();
          // The category is marked by its text. With null, the rebuilt dropdown has no marked
          // entry, and the caller marks it afterwards.
          if(selectedCategory != null)
          {
            foreach (System.Web.UI.WebControls.ListItem li in lstCategories.Items)
            {
              li.Selected = false;
              if(li.Text == selectedCategory)
              {
                li.Selected = true;
              }
            }
          }
          Sort(lstAvailable);
        }
        catch(Exception ex)
        {
          ReportError("PopulateList Error: " + ex.Message);
        }
      }
      /// <summary>
      /// Compares full keys, so the same text in another category counts as a different item.
      /// </summary>
      private bool IsItemSelected(System.Web.UI.WebControls.ListItem li)
      {
        bool blnSelected=false;
        string strItemInAvailable = li.Value;
        string strItemInSelected = "";
        foreach (System.Web.UI.WebControls.ListItem li2 in lstSelected.Items)
        {
          strItemInSelected = li2.Value;
          if(strItemInAvailable == strItemInSelected)
          {
            blnSelected = true;
            return blnSelected;
          }
        }
        return blnSelected;
      }
      /// <summary>
      /// Reads the category text before PopulateList because rebuilding the dropdown discards its
      /// selection, then marks that category again by text. An empty dropdown makes SelectedItem
      /// null and the read throws.
      /// </summary>
      public void UpdateItems()
      {
        string xpath = GetXpath();
        string selectedCategory = lstCategories.SelectedItem.Text;
        PopulateList(xpath,null);
        foreach (System.Web.UI.WebControls.ListItem li in lstCategories.Items)
        {
          li.Selected = false;
          if(li.Text == selectedCategory)
          {
            li.Selected = true;
            break;
          }
        }
      }
      /// <summary>
      /// Compares the category part of a key with the dropdown text exactly, including case. For
      /// example, "Home*News" matches only when "News" or "All" is shown. Throws if nothing in the
      /// dropdown is selected.
      /// </summary>
      private bool IsInCategory(string key)
      {
        bool blnResult = true;
        // Everything after the first "*" is treated as the category.
        string strCategory = key.Substring(key.IndexOf("*")+1);
        string strSelectedCategory = lstCategories.SelectedItem.Text;
        if(strCategory == strSelectedCategory || strSelectedCategory == "All")
        {
          blnResult = true;
        }
        else
        {
          blnResult = false; 
        }
        return blnResult;
      } 
      internal string GetXpath()
      {
        string strSelectedCategory = lstCategories.SelectedItem.Text;
        string strCategoryXpath="";
        if(strSelectedCategory == "All")
        {
          strCategoryXpath = mcstrXML_SELECT_ALL_ITEMS;
        }
        else
        {
          strCategoryXpath = "/items/affinity_item[@category=" + ToXPathLiteral(strSelectedCategory) + "]";
        }
        return strCategoryXpath;
      }
      //quotes a value as an XPath string literal
      private static string ToXPathLiteral(string value)
      {
        // A null value is treated as empty and gives the literal ''.
        if(value == null)
        {
          value = "";
        }
        // XPath 1.0 string literals have no escape character, so the value is wrapped in whichever
        // quote it does not contain.
        if(value.IndexOf("'") < 0)
        {
          return "'" + value + "'";
        }
        if(value.IndexOf("\"") < 0)
        {
          return "\"" + value + "\"";
        }
        // When both quote kinds appear, each apostrophe is split out and joined back with concat.
        // Example: It's "x" becomes concat('It',"'",'s "x"').
        return "concat('" + value.Replace("'", "',\"'\",'") + "')";
      }
      /// <summary>
      /// Adds the highlighted entries in lstAvailable to the entries already in lstSelected, and
      /// allows the add only while the total stays at or below MaxItems. Example: with a limit of 5
      /// and 4 entries selected, one highlighted entry is allowed but two are not.
      /// </summary>
      private bool IsAddAllowed()
      {
        int intAvailableItems = lstAvailable.Items.Count-1;
        int intSelectedItems = 0;
        for(int i=intAvailableItems; i>=0; i--)
        {
          System.Web.UI.WebControls.ListItem li = lstAvailable.Items[i];
          if(li.Selected)
          {
            intSelectedItems = intSelectedItems + 1;
          }
        }
        int intTotal = intSelectedItems + lstSelected.Items.Count;
        if(intTotal > _maxItems)
        {
          return false;
        }
        return true;
      } 
      /// <summary>
      /// Builds the comma-separated category names for the dropdown. Configured names from
      /// CategoryList are kept, in their configured spelling, only if the catalogue uses them,
      /// compared without regard to case. Example: configured "News,Foo" with a catalogue holding
      /// News and Sports gives "News".
      /// </summary>
      private string GetCategoryList(XmlDocument xmlDoc)
      {
        StringBuilder sbCategoryList = new StringBuilder();
        string items = "";
        if(_categoryList != "")
        {
          string[] strCategories = _categoryList.Split(',');
          string strCat = "";
          for(int i=0;i<strCategories.Length;i++)
          {
            strCat = strCategories[i];
            if(isValidCategory(strCat, xmlDoc))
            {
              sbCategoryList.Append(strCat);
              sbCategoryList.Append(",");
            }
          }
          // When none of the configured names occur in the catalogue, every catalogue category is
          // used instead.
          if(sbCategoryList.ToString()=="") //all categories not valid, use all from XML
          {
            items = GetAllCategories(xmlDoc);
            sbCategoryList.Append(items);
          }
        }
        else
        {
          items = GetAllCategories(xmlDoc);
          sbCategoryList.Append(items);
        }
        //trim
        string strTmpList = sbCategoryList.ToString();
        // Removes the trailing comma left by the append loops, and any leading comma.
        strTmpList = strTmpList.Trim(',');

        //filter
        string strList = FilterValues(strTmpList);
        return strList;
      }
      /// <summary>
      /// Collects the category attribute of every item, including duplicates and a trailing comma;
      /// items without the attribute are skipped. Example: items in News, News and Sports give
      /// "News,News,Sports,".
      /// </summary>
      private string GetAllCategories(XmlDocument xmlDoc)
      {
        XmlNodeList xmlItemList = xmlDoc.SelectNodes(mcstrXML_SELECT_ALL_ITEMS);
        StringBuilder sbList = new StringBuilder();
        string strCategory = "";
        foreach (XmlNode xmlItem in xmlItemList)
        {
          try
          {
            strCategory = xmlItem.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].Value;
            sbList.Append(strCategory);
            sbList.Append(",");
          } 
          catch(Exception)  
          {
          }
        }
        return sbList.ToString();
      }
      /// <summary>
      /// Wraps both the list and the name in commas and converts them to upper case, so only a
      /// whole name matches, whatever its case. Example: the list "News,Sports," becomes
      /// ",NEWS,SPORTS,,". "sports" becomes ",SPORTS," and is found, while "Sport" becomes
      /// ",SPORT," and is not. The catalogue is scanned again on every call.
      /// </summary>
      private bool isValidCategory(string sCategory, XmlDocument xmlDoc)
      {
        bool blnIsValidCategory=true;
        XmlNodeList xmlItemList = xmlDoc.SelectNodes(mcstrXML_SELECT_ALL_ITEMS);
        string strCategory = "";
        StringBuilder sbList = new StringBuilder();
        foreach (XmlNode xmlItem in xmlItemList)
        {
          try
          {
            strCategory = xmlItem.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].Value;
            sbList.Append(strCategory);
            sbList.Append(",");
          } 
          catch(Exception) 
          {
          }
        }
        string categoryList = sbList.ToString();
        string categoryName = "," + sCategory.ToUpper() + ",";
        string strCategoryList = "," + categoryList.ToUpper() + ",";
        if(strCategoryList.IndexOf(categoryName)>-1)
        {
          blnIsValidCategory = true;
        }
        else
        {
          blnIsValidCategory = false;
        }
        return blnIsValidCategory;
      }
      /// <summary>
      /// Removes duplicates, keeping the first occurrence, then sorts unless the list is locked, so
      /// a locked list keeps its configured order. Example: "Sports,News,Sports" gives
      /// "News,Sports" when unlocked and "Sports,News" when locked.
      /// </summary>
      private string FilterValues(string sList)
      {
        string[] strItems = sList.Split(',');
        StringBuilder sbList = new StringBuilder();
        ArrayList arrAL = new ArrayList();
        string strListValue="";
        for(int i=0;i<strItems.Length;i++)
        { 
          strListValue = strItems[i].ToString();
          if(!arrAL.Contains(strListValue))
          {
            arrAL.Add(strListValue);
          }
        }
        if(!CategoryListLocked)
        {
          arrAL.Sort();
        }
        foreach(string s in arrAL)
        {
          sbList.Append(s);
          sbList.Append(",");
        }
        sList = sbList.ToString();
        sList = sList.Trim(',');
        return sList;
      }
      private void PopulateCategoryList()
      {
        lstCategories.Items.Clear();
        // "All" is offered only when no category list is configured, and it goes first, ahead of
        // the names.
        if(_categoryList == "")
        {
          lstCategories.Items.Add("All");
        }
        XmlDocument xmlDoc = GetXmlData();
        string items = GetCategoryList(xmlDoc);
        // Splitting an empty string gives one empty element, so a catalogue without categories
        // leaves a single blank entry in the dropdown.
        string[] strCategories = items.Split(',');
        for(int i=0;i<strCategories.Length;i++)
        {
          lstCategories.Items.Add(strCategories[i].ToString());
        }
      }
      /// <summary>
      /// Sorts by the whole key, so entries are ordered by display text and then by category.
      /// Entries are recreated from their keys, so highlights are lost. Returns the same list box
      /// it was given.
      /// </summary>
      private System.Web.UI.WebControls.ListBox Sort(System.Web.UI.WebControls.ListBox lstItems)
      {
        ArrayList arrItems = new ArrayList();
        foreach (System.Web.UI.WebControls.ListItem listItem in lstItems.Items)
        {
          arrItems.Add(listItem.Value);
        }
        //sort arraylist
        arrItems.Sort();
        //rebuild listbox items
        lstItems.Items.Clear();
        System.Web.UI.WebControls.ListItem li2;
        foreach(string s in arrItems)
        {
          li2 = new System.Web.UI.WebControls.ListItem(s.Substring(0,s.IndexOf("*")),s);
          lstItems.Items.Add(li2);
        }
        return lstItems;
      }
      /// <summary>
      /// Serializes the editor as an items root with title, category and visible attributes. It
      /// adds one affinity_item per entry of lstSelected, in list order, each with key and category
      /// attributes and with display_text, description, url and target children. The last three are
      /// looked up through GetNodeValue, which reloads the catalogue on each call. LoadForAuthoring
      /// reads this format back.
      /// </summary>
      internal string GetPlaceholderXml()
      {
        EnsureChildControls();
        string strPlaceholderXml = "";
        //create and populate xml
        XmlDocument xmlDoc = new XmlDocument();
        XmlNode rootXmlNode= xmlDoc.CreateElement("",mcstrXML_ROOT_NODE,"");
        XmlAttribute titleAtt = xmlDoc.CreateAttribute("",mcstrXML_TITLE_ATTRIBUTE,"");
        titleAtt.Value = txtTitle.Text;
        rootXmlNode.Attributes.Append(titleAtt);
        XmlAttribute categoryAtt = xmlDoc.CreateAttribute("",mcstrXML_CATEGORY_ATTRIBUTE,"");
        categoryAtt.Value = lstCategories.SelectedItem.Text;
        rootXmlNode.Attributes.Append(categoryAtt);
        XmlAttribute visibleAtt = xmlDoc.CreateAttribute("",mcstrXML_VISIBLE_ATTRIBUTE,"");
        // bool.ToString gives "True" or "False", both of which bool.Parse in LoadForAuthoring
        // accepts.
        visibleAtt.Value = chkVisible.Checked.ToString();
        rootXmlNode.Attributes.Append(visibleAtt);
        foreach(System.Web.UI.WebControls.ListItem li in lstSelected.Items)
        {
          XmlNode afXmlNode = xmlDoc.CreateElement("",mcstrXML_AFFINITY_NODE,"");
          XmlAttribute afAtt = xmlDoc.CreateAttribute("",mcstrXML_KEY_ATTRIBUTE,"");
          afAtt.Value = li.Value;
          afXmlNode.Attributes.Append(afAtt);
          XmlAttribute afCatAtt = xmlDoc.CreateAttribute("",mcstrXML_CATEGORY_ATTRIBUTE,"");
          // The category attribute is the part of the key after the first "*".
          afCatAtt.Value = li.Value.Substring(li.Value.IndexOf("*")+1);
          afXmlNode.Attributes.Append(afCatAtt);
          XmlNode displayNode = xmlDoc.CreateElement("",mcstrXML_DISPLAY_TEXT_NODE,"");
          displayNode.InnerText = li.Text;
          afXmlNode.AppendChild(displayNode);
          XmlNode descNode = xmlDoc.CreateElement("",mcstrXML_DESCRIPTION_NODE,"");
          descNode.InnerText = GetNodeValue(li.Value, mcstrXML_DESCRIPTION_NODE);
          afXmlNode.AppendChild(descNode);
          XmlNode urlNode = xmlDoc.CreateElement("",mcstrXML_URL_NODE,"");
          urlNode.InnerText = GetNodeValue(li.Value, mcstrXML_URL_NODE);
          afXmlNode.AppendChild(urlNode);
          XmlNode targetNode = xmlDoc.CreateElement("",mcstrXML_TARGET_NODE,"");
          targetNode.InnerText = GetNodeValue(li.Value, mcstrXML_TARGET_NODE);
          afXmlNode.AppendChild(targetNode);
          rootXmlNode.AppendChild(afXmlNode);
        }
        xmlDoc.AppendChild(rootXmlNode);
        strPlaceholderXml = xmlDoc.InnerXml;
        return strPlaceholderXml;
      }
      /// <summary>
      /// Splits the key at the first "*" into text and category, then queries the catalogue items
      /// of that category. It returns the named child's text from the item whose display_text
      /// equals the text exactly. With several matches the last one wins; with none, the result is
      /// "". Example: "Home*News" searches the News items for display_text "Home".
      /// </summary>
      internal string GetNodeValue(string key, string node)
      {
        string nodeValue = "";
        XmlDocument xmlDoc = GetXmlData();
        string strSelectedCategory = key.Substring(key.IndexOf("*")+1);
        string strSelectedText = key.Substring(0, key.IndexOf("*"));
        XmlNodeList xmlNodes = xmlDoc.SelectNodes("/items/affinity_item[@category=" + ToXPathLiteral(strSelectedCategory) + "]"); 
        foreach(XmlNode xmlNode in xmlNodes)
        {
          if(xmlNode.SelectSingleNode(mcstrXML_DISPLAY_TEXT_NODE).InnerText == strSelectedText)
          {
            nodeValue = xmlNode.SelectSingleNode(node).InnerText; 
          }
        }
        return nodeValue;
      }
      /// <summary>
      /// Restores the editor from saved placeholder XML. It expects an items root with visible,
      /// title and category attributes, and affinity_item children that each have display_text and
      /// a category attribute; a missing one throws.
      /// </summary>
      internal void LoadForAuthoring(string placeholderXml)
      {
        EnsureChildControls();
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, no external DTD or entity is fetched while parsing.
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(placeholderXml);
        XmlNode rootXmlNode = xmlDoc.SelectSingleNode(mcstrXML_ROOT_NODE);
        chkVisible.Checked = bool.Parse(rootXmlNode.Attributes[mcstrXML_VISIBLE_ATTRIBUTE].InnerText);  
        txtTitle.Text = rootXmlNode.Attributes[mcstrXML_TITLE_ATTRIBUTE].InnerText;
        XmlNodeList xmlNodes = xmlDoc.SelectNodes(mcstrXML_SELECT_ALL_ITEMS);
        string strText = "";
        string strCategory = "";
        // lstSelected and arrSelectedItems are filled before PopulateList, so its IsItemSelected
        // check keeps these entries out of the available list.
        lstSelected.Items.Clear();
        ClearSelectedItems();
        foreach(XmlNode xmlNode in xmlNodes)
        {
          strText = xmlNode.SelectSingleNode(mcstrXML_DISPLAY_TEXT_NODE).InnerText;
          strCategory = xmlNode.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].InnerText;
          System.Web.UI.WebControls.ListItem li = new System.Web.UI.WebControls.ListItem(strText, strText + "*" + strCategory);
          lstSelected.Items.Add(li);
          AddSelectedItem(li);
        }
        // The saved category picks both the catalogue query and the dropdown entry, following the
        // same "All" rule as GetXpath.
        string selectedCategory = rootXmlNode.Attributes[mcstrXML_CATEGORY_ATTRIBUTE].InnerText;
        string strCategoryXpath = "";
        if(selectedCategory == "All")
        {
          strCategoryXpath = mcstrXML_SELECT_ALL_ITEMS;
        }
        else
        {
          strCategoryXpath = "/items/affinity_item[@category=" + ToXPathLiteral(selectedCategory) + "]";
        }
        PopulateList(strCategoryXpath,selectedCategory);
      }
      /// <summary>
      /// Writes the same format as GetPlaceholderXml, but builds it from the given keys instead of
      /// lstSelected, takes the display text from each key, and adds no category attribute to the
      /// root. Every element of items must be a string key containing "*", since foreach casts each
      /// element to string and the key is split there.
      /// </summary>
      internal string GetPreviewXml(ArrayList items)
      {
        EnsureChildControls();
        string strPlaceholderXml = "";
        //create and populate xml
        XmlDocument xmlDoc = new XmlDocument();
        XmlNode rootXmlNode= xmlDoc.CreateElement("",mcstrXML_ROOT_NODE,"");
        XmlAttribute titleAtt = xmlDoc.CreateAttribute("",mcstrXML_TITLE_ATTRIBUTE,"");
        titleAtt.Value = txtTitle.Text;
        rootXmlNode.Attributes.Append(titleAtt);
        XmlAttribute visibleAtt = xmlDoc.CreateAttribute("",mcstrXML_VISIBLE_ATTRIBUTE,"");
        visibleAtt.Value = chkVisible.Checked.ToString();
        rootXmlNode.Attributes.Append(visibleAtt);
        foreach(System.String items2 in items)
        {
          XmlNode afXmlNode = xmlDoc.CreateElement("",mcstrXML_AFFINITY_NODE,"");
          XmlAttribute afAtt = xmlDoc.CreateAttribute("",mcstrXML_KEY_ATTRIBUTE,"");
          afAtt.Value = items2;
          afXmlNode.Attributes.Append(afAtt);
          XmlAttribute afCatAtt = xmlDoc.CreateAttribute("",mcstrXML_CATEGORY_ATTRIBUTE,"");
          afCatAtt.Value = items2.Substring(items2.IndexOf("*")+1);
          afXmlNode.Attributes.Append(afCatAtt);
          XmlNode displayNode = xmlDoc.CreateElement("",mcstrXML_DISPLAY_TEXT_NODE,"");
          displayNode.InnerText = items2.Substring(0,items2.IndexOf("*"));
          afXmlNode.AppendChild(displayNode);
          XmlNode descNode = xmlDoc.CreateElement("",mcstrXML_DESCRIPTION_NODE,"");
          descNode.InnerText = GetNodeValue(items2, mcstrXML_DESCRIPTION_NODE);
          afXmlNode.AppendChild(descNode);
          XmlNode urlNode = xmlDoc.CreateElement("",mcstrXML_URL_NODE,"");
          urlNode.InnerText = GetNodeValue(items2, mcstrXML_URL_NODE);
          afXmlNode.AppendChild(urlNode);
          XmlNode targetNode = xmlDoc.CreateElement("",mcstrXML_TARGET_NODE,"");
          targetNode.InnerText = GetNodeValue(items2, mcstrXML_TARGET_NODE);
          afXmlNode.AppendChild(targetNode);
          rootXmlNode.AppendChild(afXmlNode);
        }
        xmlDoc.AppendChild(rootXmlNode);
        strPlaceholderXml = xmlDoc.InnerXml;
        return strPlaceholderXml;
      }
      //selected items collection
      private void AddSelectedItem(System.Web.UI.WebControls.ListItem item)
      {
        // Called wherever an entry is appended to lstSelected, so that arrSelectedItems keeps the
        // same keys in the same order.
        try
        {
          arrSelectedItems.Add(item.Value);
        }
        catch{}
      }
      private void RemoveSelectedItem(System.Web.UI.WebControls.ListItem item)
      {
        try
        {
          // Removes only the first key equal to this entry's key.
          arrSelectedItems.Remove(item.Value);
        }
        catch{}
      }
      private void ClearSelectedItems()
      {
        try
        {
          // Called together with lstSelected.Items.Clear, so both the list and its mirror end up
          // empty.
          arrSelectedItems.Clear();
        }
        catch{}
      }
      /// <summary>
      /// Returns this instance's list itself, not a copy, so changes made by the caller affect it.
      /// </summary>
      internal ArrayList GetPreviewItems()
      {
        return arrSelectedItems;
      }
      private XmlDocument GetXmlData()
      {
        // Opens XmlDataFile afresh and parses it into a new document, so changes to the catalogue
        // show up on the next call.
        XmlDocument xmlDoc = new XmlDocument();
        XmlTextReader xmlReader = new XmlTextReader(XmlDataFile); 
        // With no resolver, the reader does not fetch external DTDs or entities.
        xmlReader.XmlResolver = null;
        try
        {
          xmlDoc.Load(xmlReader);
        }
        catch(Exception ex)
        {
          // Load errors reach the caller; PopulateList, for example, shows them in the error
          // label.
          throw ex;
        }
        finally
        {
          // Closing in finally releases the file whether or not the load succeeded.
          xmlReader.Close();
        }
        return xmlDoc;
      }
      //error handling
      internal void ReportError(string error)
      {
        // Makes sure the label exists, so an error can be reported even before the children would
        // otherwise be created. Each call replaces the earlier message.
        EnsureChildControls();
        lblError.Text = error;
      }
	}
}
