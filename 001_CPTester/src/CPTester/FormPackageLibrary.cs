/*
 * Loads the package library description from super\super_info.xml and shows it in four checkbox
 * grids, one per package type, so the user can tick packages and install them. The constructor
 * builds one DataTable and BindingSource per grid; RefreshPackageList then reads each package
 * node, works out authorisation through Permissions and adds a row to the table chosen by the
 * package type. DataBindingComplete handlers colour rows by authorisation and installed version.
 * Clicks in the tick column go through ContentClick, which ticks a package's dependencies in every
 * grid or unticks the packages that depend on a cleared one. Install gathers the ticked rows,
 * requires a package named base, writes install.xml and hands the single .bip file in the super
 * folder to FormMain.InstallBIP.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using System.Data;
using ICSharpCode.SharpZipLib.Zip;

namespace CPTester
{
   /// <summary>
   /// Column names in every table and grid are the localized header strings, so all code finds
   /// columns through m_dictColumns rather than fixed text. SetLanguage must therefore fill the
   /// dictionary before any table or grid is built.
   /// </summary>
   public class FormPackageLibrary : Form
   {
      /// <summary>
      /// Keys for m_dictColumns. The enum order is not the table column order:
      /// InitializeDataGridView adds DESCRIPTION before INSTALLED_VERSION, and the dev child table
      /// puts Package ID second.
      /// </summary>
      enum COLUMNS
      {
         /// <summary>
         /// The bool tick column. ContentClick treats grid column index 0 as this column, so it
         /// must stay the first column added to each table.
         /// </summary>
         COLUMN_0,
         STATUS,
         TITLE,
         NAME,
         VERSION,
         DATE,
         CONTACT,
         CONTACTLESS,
         MOBILE,
         INSTALLED_VERSION,
         INSTALLED_DATE,
         AUTH,
         DEPENDENCIES,
         AUTHORISED,
         DESCRIPTION,
         DEVELOPMENT
      }

      /// <summary>
      /// One table per tab, indexed 0 global, 1 domestic, 2 functionality, 3 miscellaneous,
      /// matching the switch in RefreshPackageList. m_iTables is a compile-time constant, so using
      /// it before its declaration is legal.
      /// </summary>
      DataTable[] packagetable = new System.Data.DataTable[m_iTables];
      /// <summary>
      /// Each BindingSource sits between its table and its grid; InitializeDataGridView creates it
      /// only when the slot is still null.
      /// </summary>
      BindingSource[] bindingSource1 = new BindingSource[m_iTables];

      /// <summary>
      /// Parent table for the development view: one row per XML file found under super\dev.
      /// </summary>
      DataTable packagetableDev = new System.Data.DataTable("DevContainer");
      /// <summary>
      /// Child table for the development view: the package rows of each dev file, linked to the
      /// parent by Package ID.
      /// </summary>
      DataTable packagetableDevChild = new System.Data.DataTable("DevPackages");
      /// <summary>
      /// Holds both dev tables so a DataRelation can join them; a relation only works between
      /// tables in the same DataSet.
      /// </summary>
      DataSet DevDataSet = new DataSet();
      BindingSource bindingSourceDev = new System.Windows.Forms.BindingSource();

      /// <summary>
      /// Number of category tables. The arrays above, the clearing loop in RefreshPackageList and
      /// the four InitializeDataGridView calls all assume this is 4, and the type switch only
      /// yields indices 0 to 3.
      /// </summary>
      const int m_iTables = 4;
      /// <summary>
      /// Loads the dongle number, produces the installation code shown in the read-only text box,
      /// and checks the authorisation code when Apply is pressed.
      /// </summary>
      CEnabler ena = new CEnabler();

      private const bool m_fDevMode = false;

      List<string> m_Status;
      /// <summary>
      /// Maps each column key to its localized header text, which is also the DataColumn name.
      /// Dictionary.Add throws on a repeated key, so SetLanguage can run only once per form.
      /// </summary>
      Dictionary<COLUMNS, string> m_dictColumns;

      /// <summary>
      /// In install mode the Remove button and the installed-version columns are hidden, authorised
      /// packages start ticked, and DataBinding colours every authorised row black.
      /// </summary>
      private bool m_fInstallMode = true;

      /// <summary>
      /// Set only after InstallSuper succeeds, from the authorisation text box, and returned to
      /// callers by GetAuthCode.
      /// </summary>
      private string m_AppliedAuthCode = string.Empty;

      private Language m_language;
      private string dongleNumber;

      private System.ComponentModel.IContainer components = null;
      private System.Windows.Forms.DataGridView dataGridViewMiscellaneous;
      private System.Windows.Forms.DataGridView dataGridViewFunctionality;
      private System.Windows.Forms.TabPage tabPageFuncitonality;
      private System.Windows.Forms.DataGridView dataGridViewDomestic;
      private System.Windows.Forms.TabPage tabPageGlobal;
      private System.Windows.Forms.DataGridView dataGridViewGlobal;
      private System.Windows.Forms.TabPage tabPageDomestic;
      private System.Windows.Forms.TabControl tabControl1;
      private System.Windows.Forms.TabPage tabPageMiscellaneous;
      private System.Windows.Forms.GroupBox groupBoxAuthCode;
      private System.Windows.Forms.Label labelAuthorisationCode;
      private System.Windows.Forms.TextBox textBoxInstallationCode;
      private System.Windows.Forms.Label labelInstallationCode;
      private System.Windows.Forms.TextBox textBoxAuthorisationCode;
      private System.Windows.Forms.Button buttonAuthApply;
      private System.Windows.Forms.Label labelSuperDateUser;
      private System.Windows.Forms.Label labelSuperVersionUser;
      private System.Windows.Forms.Label labelSuperDate;
      private System.Windows.Forms.Label labelSuperVersion;
      private System.Windows.Forms.GroupBox groupBoxSuperPackageControls;
      private System.Windows.Forms.Button buttonUpdateLibrary;
      private System.Windows.Forms.Button buttonRemove;
      private System.Windows.Forms.Button buttonInstall;
      private System.Windows.Forms.Panel panelBottom;
      private System.Windows.Forms.Panel panelTop;
      private System.Windows.Forms.Panel panelCentre;
      private System.Windows.Forms.TabPage tabPageDevelopment;
      private System.Windows.Forms.Button buttonAdd;
      private System.Windows.Forms.DataGridView dataGridViewDevelopment;
      private System.Windows.Forms.DataGridView dataGridViewDevDetails;

      /// <summary>
      /// The order of steps matters: the dictionary must exist before SetLanguage fills it,
      /// SetLanguage must run before the grids take their column names from it, and the grids must
      /// be bound before RefreshPackageList writes rows into packagetable.
      /// </summary>
      public FormPackageLibrary(Language language, String dongleNumber, bool fInstallMode = true)
      {
         m_language = language;
         m_dictColumns = new Dictionary<COLUMNS, string>();
         m_fInstallMode = fInstallMode;

         // The dongle number has to be loaded before RefreshPackageList asks ena for the
         // installation code.
         ena.LoadDongleNumber(dongleNumber);

         // Creates the grids, tabs and buttons that every later step in this constructor touches.
         InitializeComponent();

         SetLanguage();

         InitializeDataGridView(dataGridViewGlobal, 0);
         InitializeDataGridView(dataGridViewDomestic, 1);
         InitializeDataGridView(dataGridViewFunctionality, 2);
         InitializeDataGridView(dataGridViewMiscellaneous, 3);
         // The dev tables are built and bound here even though the development tab is removed just
         // below, so they stay empty unless RefreshPackageListDev fills them.
         InitializeDataGridViewDev();

         // In install mode this can enable the Install button while rows are added; the line at
         // the end of the constructor turns it off again until the user ticks a row.
         RefreshPackageList();

         tabPageDevelopment.Hide();
         // Removing the page from the TabControl is what actually takes the development view away
         // from the user; Hide alone does not remove a tab.
         tabControl1.TabPages.Remove(tabPageDevelopment);

         
         // Remove is offered only when the form is opened outside install mode.
         if (m_fInstallMode)
         {
            buttonRemove.Visible = false;
         }

         buttonInstall.Enabled = false;
      }

      /// <summary>
      /// Fills m_dictColumns with one localized header per column key and sets the window title.
      /// Because these strings become DataColumn names, two messages with the same text would make
      /// DataTable.Columns.Add throw a duplicate-name error when the grids are built.
      /// </summary>
      private void SetLanguage()
      {
         Text = m_language.GetMessage((int)Lang.Message.MINFO_600_LIBRARYWINDOW100);

         m_dictColumns.Add(COLUMNS.COLUMN_0, m_language.GetMessage((int)Lang.Message.MINFO_601_LIBRARYWINDOW200));
         m_dictColumns.Add(COLUMNS.STATUS, m_language.GetMessage((int)Lang.Message.MINFO_602_LIBRARYWINDOW201));
         m_dictColumns.Add(COLUMNS.TITLE, m_language.GetMessage((int)Lang.Message.MINFO_603_LIBRARYWINDOW202));
         m_dictColumns.Add(COLUMNS.NAME, m_language.GetMessage((int)Lang.Message.MINFO_604_LIBRARYWINDOW203));
         m_dictColumns.Add(COLUMNS.VERSION, m_language.GetMessage((int)Lang.Message.MINFO_605_LIBRARYWINDOW204));
         m_dictColumns.Add(COLUMNS.DATE, m_language.GetMessage((int)Lang.Message.MINFO_606_LIBRARYWINDOW205));
         m_dictColumns.Add(COLUMNS.CONTACT, m_language.GetMessage((int)Lang.Message.MINFO_607_LIBRARYWINDOW206));
         m_dictColumns.Add(COLUMNS.CONTACTLESS, m_language.GetMessage((int)Lang.Message.MINFO_608_LIBRARYWINDOW207));
         m_dictColumns.Add(COLUMNS.MOBILE, m_language.GetMessage((int)Lang.Message.MINFO_609_LIBRARYWINDOW208));
         m_dictColumns.Add(COLUMNS.INSTALLED_VERSION, m_language.GetMessage((int)Lang.Message.MINFO_610_LIBRARYWINDOW209));
         m_dictColumns.Add(COLUMNS.INSTALLED_DATE, m_language.GetMessage((int)Lang.Message.MINFO_611_LIBRARYWINDOW210));
         m_dictColumns.Add(COLUMNS.AUTH, m_language.GetMessage((int)Lang.Message.MINFO_612_LIBRARYWINDOW211));
         m_dictColumns.Add(COLUMNS.DEPENDENCIES, m_language.GetMessage((int)Lang.Message.MINFO_613_LIBRARYWINDOW212));
         m_dictColumns.Add(COLUMNS.AUTHORISED, m_language.GetMessage((int)Lang.Message.MINFO_614_LIBRARYWINDOW213));
         m_dictColumns.Add(COLUMNS.DESCRIPTION, m_language.GetMessage((int)Lang.Message.MINFO_615_LIBRARYWINDOW214));
         m_dictColumns.Add(COLUMNS.DEVELOPMENT, m_language.GetMessage((int)Lang.Message.MINFO_616_LIBRARYWINDOW215));

         return;
      }

      /// <summary>
      /// Builds the 16-column schema for table iNumber, binds it to the grid through its
      /// BindingSource, then hides, sizes and styles the columns. RefreshPackageList passes values
      /// to Rows.Add in exactly this column order, so the two lists must change together.
      /// </summary>
      void InitializeDataGridView(DataGridView datagrid, int iNumber)
      {
         // Tables are created on first use; a later call reuses the same table and only rebuilds
         // its columns.
         if (packagetable[iNumber] == null)
         {
            packagetable[iNumber] = new DataTable();
         }

         // Clearing first lets the method be called again on an existing table without
         // duplicate-name errors.
         packagetable[iNumber].Columns.Clear();

         // Typed as bool so the grid generates a checkbox column; columns added by name alone hold
         // strings.
         packagetable[iNumber].Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.COLUMN_0], typeof(bool)));
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.STATUS]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.TITLE]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.NAME]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.VERSION]);
         // DATE and INSTALLED_DATE are DateTime columns, so the grid shows date values rather than
         // the raw text from the XML.
         packagetable[iNumber].Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.DATE], typeof(System.DateTime)));
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.CONTACT]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.CONTACTLESS]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.MOBILE]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.DESCRIPTION]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.INSTALLED_VERSION]);
         packagetable[iNumber].Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.INSTALLED_DATE], typeof(System.DateTime)));
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.AUTH]);
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.DEPENDENCIES]);
         // AUTHORISED is a bool column because DataBinding, ContentClick and the dependency checks
         // cast its cell value straight to bool.
         packagetable[iNumber].Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.AUTHORISED], typeof(bool)));
         packagetable[iNumber].Columns.Add(m_dictColumns[COLUMNS.DEVELOPMENT]);

         if (bindingSource1[iNumber] == null)
         {
            bindingSource1[iNumber] = new BindingSource();
         }
         // Setting the grid's DataSource generates its columns from the table, which is why the
         // lookups by column name below only work after this assignment.
         bindingSource1[iNumber].DataSource = packagetable[iNumber];
         datagrid.DataSource = bindingSource1[iNumber];

         // These columns are hidden but still hold data that ContentClick, the dependency checks,
         // DataBinding and GatherPackagesSelect read from the row cells.
         datagrid.Columns[m_dictColumns[COLUMNS.NAME]].Visible = false;
         datagrid.Columns[m_dictColumns[COLUMNS.STATUS]].Visible = false;
         datagrid.Columns[m_dictColumns[COLUMNS.AUTHORISED]].Visible = false;
         datagrid.Columns[m_dictColumns[COLUMNS.DEPENDENCIES]].Visible = false;
         datagrid.Columns[m_dictColumns[COLUMNS.AUTH]].Visible = false;
         datagrid.Columns[m_dictColumns[COLUMNS.DEVELOPMENT]].Visible = false;

         // Install mode hides the installed version and date, since DataBinding does not compare
         // them in that mode.
         if (m_fInstallMode)
         {
            datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].Visible = false;
            datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].Visible = false;
         }
         // Index 2 is the functionality grid, which drops the three interface columns.
         if(iNumber == 2)
         {
            datagrid.Columns[m_dictColumns[COLUMNS.CONTACT]].Visible = false;
            datagrid.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].Visible = false;
            datagrid.Columns[m_dictColumns[COLUMNS.MOBILE]].Visible = false;
         }

         // The grids are designed with AutoSizeColumnsMode Fill; switching these columns to None
         // lets the fixed widths set below take effect.
         datagrid.Columns[m_dictColumns[COLUMNS.COLUMN_0]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.STATUS]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.TITLE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACT]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.MOBILE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.VERSION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.DATE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

         datagrid.Columns[m_dictColumns[COLUMNS.COLUMN_0]].Width = 50;
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACT]].Width = 30;
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].Width = 30;
         datagrid.Columns[m_dictColumns[COLUMNS.MOBILE]].Width = 30;
         datagrid.Columns[m_dictColumns[COLUMNS.STATUS]].Width = 100;
         datagrid.Columns[m_dictColumns[COLUMNS.TITLE]].Width = 300;
         datagrid.Columns[m_dictColumns[COLUMNS.VERSION]].Width = 50;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].Width = 300;
         datagrid.Columns[m_dictColumns[COLUMNS.DATE]].Width = 70;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].Width = 70;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].Width = 70;
         

         // Interface cells hold either a space or "a" and are drawn in 14-point Webdings, so the
         // cell shows a glyph rather than the letter.
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACT]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);
         datagrid.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);
         datagrid.Columns[m_dictColumns[COLUMNS.MOBILE]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);

      
         datagrid.Columns[m_dictColumns[COLUMNS.COLUMN_0]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.TITLE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.DATE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.AUTH]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.DEPENDENCIES]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.AUTHORISED]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         datagrid.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
      
         // Header visual styles must be off for the header colours set below to be used instead of
         // the system theme.
         datagrid.EnableHeadersVisualStyles = false;
         datagrid.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
         datagrid.BackgroundColor = System.Drawing.SystemColors.Control;
         datagrid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         datagrid.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Black;
         datagrid.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;
   
         datagrid.RowHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         datagrid.RowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         datagrid.GridColor = System.Drawing.Color.Black;
         datagrid.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
         dataGridViewCellStyle.BackColor = SystemColors.Control;
         dataGridViewCellStyle.Font = new System.Drawing.Font("Arial", 12f);
         // Replaces the whole header style object, so only the properties set on this new style
         // apply to the headers from here on.
         datagrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;

         datagrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
         // A 96-pixel header leaves room for the vertical header text drawn by the CellPainting
         // handlers.
         datagrid.ColumnHeadersHeight = 96;
         datagrid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         // The Fill mode set two lines down is the one that stays, so the description column takes
         // the remaining width while wrapped text and AllCells row sizing make each row tall
         // enough for its description.
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
         datagrid.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         datagrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
         datagrid.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].Width = 300;

         return;
      }

      /// <summary>
      /// Builds the development view: a parent table with one row per dev XML file and a child
      /// table with the category columns plus Package ID in second place, joined by a relation on
      /// Package ID. The method can run only once per form, because a second call would add the
      /// child columns again and re-add tables already in the DataSet.
      /// </summary>
      void InitializeDataGridViewDev()
      {

      packagetableDev.Columns.Clear();


         // Package ID is an int in both tables so the relation can match parent and child values.
         packagetableDev.Columns.Add("Package ID", typeof(int));
         packagetableDev.Columns.Add("Name");
         packagetableDev.Columns.Add(new System.Data.DataColumn("Date", typeof(System.DateTime)));
         packagetableDev.Columns.Add("Version");

          // Same columns and order as the category tables except for Package ID;
          // RefreshPackageListDev passes its values to Rows.Add in this order.
          packagetableDevChild.Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.COLUMN_0], typeof(bool)));
          packagetableDevChild.Columns.Add("Package ID", typeof(int));
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.STATUS]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.TITLE]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.NAME]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.VERSION]);
          packagetableDevChild.Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.DATE], typeof(System.DateTime)));
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.CONTACT]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.CONTACTLESS]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.MOBILE]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.DESCRIPTION]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.INSTALLED_VERSION]);
          packagetableDevChild.Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.INSTALLED_DATE], typeof(System.DateTime)));
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.AUTH]);
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.DEPENDENCIES]);
          packagetableDevChild.Columns.Add(new System.Data.DataColumn(m_dictColumns[COLUMNS.AUTHORISED], typeof(bool)));
          packagetableDevChild.Columns.Add(m_dictColumns[COLUMNS.DEVELOPMENT]);

         DevDataSet.Tables.Add(packagetableDev);
         DevDataSet.Tables.Add(packagetableDevChild);

         // Adding the relation also creates a foreign-key constraint, so every child row must name
         // a Package ID that already exists in the parent table; RefreshPackageListDev adds each
         // file's parent row before its packages for this reason.
         DevDataSet.Relations.Add("PackagerRelation", packagetableDev.Columns["Package ID"],
                                                      packagetableDevChild.Columns["Package ID"]);

         // This local BindingSource follows the current row of the DevContainer table, which the
         // details grid shows.
         BindingSource bindingSourceDev = new BindingSource();
         bindingSourceDev.DataSource = DevDataSet;
         bindingSourceDev.DataMember = "DevContainer";

         // Binding to the relation name makes dataGridViewDevelopment list only the child rows of
         // the parent row currently selected in dataGridViewDevDetails.
         // Mono gives the relation's list no columns while DevContainer is empty, so the grid is
         // bound while the source still holds the child table and keeps its columns.
         BindingSource packageBindingSource = new BindingSource();
         packageBindingSource.DataSource = packagetableDevChild;
         dataGridViewDevelopment.DataSource = packageBindingSource;
         
         packageBindingSource.DataSource = bindingSourceDev;
         packageBindingSource.DataMember = "PackagerRelation";
         
         dataGridViewDevDetails.DataSource = bindingSourceDev;


         // The numeric key only links the two tables and is not shown.
         dataGridViewDevDetails.Columns["Package ID"].Visible = false;


         dataGridViewDevDetails.Columns["Name"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevDetails.Columns["Date"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevDetails.Columns["Version"].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;

         dataGridViewDevDetails.EnableHeadersVisualStyles = false;
         dataGridViewDevDetails.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
         dataGridViewDevDetails.BackgroundColor = System.Drawing.SystemColors.Control;
         // The SystemColors.Control value assigned further down replaces this Black setting, so
         // alternating rows end up in the control colour.
         dataGridViewDevDetails.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.Black;

         dataGridViewDevDetails.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Black;
         dataGridViewDevDetails.ColumnHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         dataGridViewDevDetails.RowHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewDevDetails.RowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         dataGridViewDevDetails.GridColor = System.Drawing.Color.Black;
         dataGridViewDevDetails.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
         dataGridViewCellStyle.BackColor = SystemColors.Control;
         dataGridViewCellStyle.ForeColor = System.Drawing.Color.Black;
         dataGridViewCellStyle.Font = new System.Drawing.Font("Arial", 12f);
         dataGridViewDevDetails.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;

         dataGridViewDevDetails.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
         dataGridViewDevDetails.ColumnHeadersHeight = 96;
         dataGridViewDevDetails.DefaultCellStyle.WrapMode = DataGridViewTriState.True;

         dataGridViewDevDetails.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         dataGridViewDevDetails.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;


         // The child grid always hides Package ID and the installed version and date, whatever the
         // install mode.
         dataGridViewDevelopment.Columns["Package ID"].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.NAME]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.STATUS]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.AUTHORISED]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DEPENDENCIES]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.AUTH]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DEVELOPMENT]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].Visible = false;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].Visible = false;

         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.COLUMN_0]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.STATUS]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.TITLE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACT]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.MOBILE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.VERSION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DATE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;

         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.COLUMN_0]].Width = 50;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACT]].Width = 30;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].Width = 30;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.MOBILE]].Width = 30;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.STATUS]].Width = 100;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.TITLE]].Width = 300;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.VERSION]].Width = 50;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].Width = 300;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DATE]].Width = 70;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].Width = 70;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].Width = 70;

         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACT]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.CONTACTLESS]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.MOBILE]].DefaultCellStyle.Font = new System.Drawing.Font("Webdings", 14f);


         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.COLUMN_0]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.TITLE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DATE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_DATE]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.AUTH]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DEPENDENCIES]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.AUTHORISED]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.INSTALLED_VERSION]].HeaderCell.Style.Alignment = DataGridViewContentAlignment.BottomLeft;

         dataGridViewDevelopment.EnableHeadersVisualStyles = false;
         dataGridViewDevelopment.CellBorderStyle = DataGridViewCellBorderStyle.SingleHorizontal;
         dataGridViewDevelopment.BackgroundColor = System.Drawing.SystemColors.Control;
         dataGridViewDevelopment.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         dataGridViewDevelopment.ColumnHeadersDefaultCellStyle.ForeColor = System.Drawing.Color.Black;
         dataGridViewDevelopment.ColumnHeadersDefaultCellStyle.BackColor = SystemColors.Control;

         dataGridViewDevelopment.RowHeadersDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewDevelopment.RowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;

         dataGridViewDevelopment.GridColor = System.Drawing.Color.Black;
         dataGridViewDevelopment.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.SystemColors.Control;
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
         dataGridViewCellStyle1.BackColor = SystemColors.Control;
         dataGridViewCellStyle1.Font = new System.Drawing.Font("Arial", 12f);
         dataGridViewDevelopment.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;

         dataGridViewDevelopment.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing;
         dataGridViewDevelopment.ColumnHeadersHeight = 96;
         dataGridViewDevelopment.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
         dataGridViewDevelopment.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
         dataGridViewDevelopment.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
         // Same description sizing as the category grids: Fill width, wrapped text and rows sized
         // to their content.
         dataGridViewDevelopment.Columns[m_dictColumns[COLUMNS.DESCRIPTION]].Width = 300;


         return;
      }
      /// <summary>
      /// Clears the four category tables and refills them from super\super_info.xml, also setting
      /// the installation code and the library version and date labels. It returns "Error" when the
      /// file cannot be loaded and "Ok" otherwise; the shown callers ignore the result.
      /// </summary>
      private string RefreshPackageList()
      {
         // Refreshes the installed-script version data before GetVersionAndDate is asked for each
         // package below.
         FormMain.currentInstance.scriptVersions.Refresh();
         XmlNodeList nodeList1 = null;

         string sInstallationCode = ena.GetInstallationCode();

         textBoxInstallationCode.Text = sInstallationCode;

         // Every refresh replaces all rows, so the tables are emptied before any are added.
         for (int i = 0; i < m_iTables; i++)
         {
            packagetable[i].Rows.Clear();
         }

         int iIndex = 0;

         XmlDocument xmlContents;

         try
         {
            xmlContents = new XmlDocument();
            // The relative path is resolved against the process's current directory. Any load or
            // parse failure shows a message and returns with the tables left empty.
            xmlContents.Load("super\\super_info.xml");
         }
         catch
         {
            MessageBox.Show("No Package library infomration available", "Package Library Error");
            return "Error";
         }

         // GetElementsByTagName searches the whole document, so this takes the first version
         // element in document order, which is the library's own only if it comes before any
         // package's version element; the same holds for date below.
         nodeList1 = xmlContents.GetElementsByTagName("version");
         string SuperVersion = nodeList1[0].InnerText;

         nodeList1 = xmlContents.GetElementsByTagName("date");
         string SuperDate = nodeList1[0].InnerText;

         labelSuperVersionUser.Text = SuperVersion;
         labelSuperDateUser.Text = SuperDate;

         nodeList1 = xmlContents.GetElementsByTagName("package");

         string sDate;
         string sName;
         string sTitle;
         string sAuth;
         string sDependencies;
         string sInterfaces;
         string sType;

         string sInstalled = "Unknown";
         System.DateTime? dateInstalled = null;

         string sDescription = "";
         string sDevelopment = string.Empty;
         int iTable;
         bool fInstalled = false;

         // One pass per package element; the installed, date and tick values are reset so nothing
         // carries over from the previous package.
         for (int iLoop = 0; iLoop < nodeList1.Count; iLoop++)
         {
            sInstalled = "None";
            dateInstalled = null;
            fInstalled = false;

            bool fAuthorised = false;

            // The title, name, date, auth, dependencies, interfaces and type children must exist;
            // these reads sit outside the inner try, so a missing one throws out of the method.
            sTitle = nodeList1[iLoop].SelectSingleNode("title").InnerText;
            sName = nodeList1[iLoop].SelectSingleNode("name").InnerText;
            sDate = nodeList1[iLoop].SelectSingleNode("date").InnerText;
            sAuth = nodeList1[iLoop].SelectSingleNode("auth").InnerText;
            sDependencies = nodeList1[iLoop].SelectSingleNode("dependencies").InnerText;
            sInterfaces = nodeList1[iLoop].SelectSingleNode("interfaces").InnerText;
            sType = nodeList1[iLoop].SelectSingleNode("type").InnerText.ToLower();
            try
            {
               // The development element is optional. A value of "1" turns the type into
               // "development", which the switch below sends to the miscellaneous table through
               // its default branch.
               sDevelopment = nodeList1[iLoop].SelectSingleNode("development").InnerText.ToLower();
               if(sDevelopment == "1")
               {
                  sType = "development";
               }
            }
            catch
            {
               sDevelopment = string.Empty;
            }

            try
            {
               // The description element is optional and becomes an empty string when it is
               // absent.
               sDescription = nodeList1[iLoop].SelectSingleNode("description").InnerText;
            }
            catch
            {
               sDescription = string.Empty;
            }

            
            // The type was lowercased on reading, so "Global" and "global" both map to table 0;
            // any type not listed, including "development", goes to table 3.
            switch (sType)
            {
               case "global":
                  iTable = 0;
                  break;
               case "domestic":
                  iTable = 1;
                  break;
               case "functionality":
                  iTable = 2;
                  break;
               case "miscellaneous":
                  iTable = 3;
                  break;
               default:
                  iTable = 3;
                  break;
            }

            System.DateTime dateValue;

            // "Unknown" stands for a missing date and is replaced by the current time; any other
            // text must parse as a date under the current culture.
            if (sDate != "Unknown")
            {
               dateValue = System.DateTime.Parse(sDate);
            }
            else
            {
               dateValue = System.DateTime.Now;
            }

            string sVersion = nodeList1[iLoop].SelectSingleNode("version").InnerText;

            try
            {
               
               // The installed version and date are looked up by the package title, not its name.
               sInstalled = FormMain.currentInstance.scriptVersions.GetVersionAndDate(sTitle, out dateInstalled);


               // Authorisation has two levels: CE_AUTHORISED must report 1 first, and then the
               // package is authorised when its auth value is "None" or Permissions reports 1 for
               // that value. With CE_AUTHORISED at 0 no package is authorised, whatever its auth
               // value.
               if (Permissions.Authorised("CE_AUTHORISED") == 1)
               {
                  if (sAuth == "None")
                  {
                     fAuthorised = true;
                  }
                  else
                  {
                     if (Permissions.Authorised(sAuth) == 1)
                     {
                        fAuthorised = true;
                     }
                  }
               }

               // In install mode every authorised package starts ticked, and the Install button is
               // enabled as soon as one such row is found.
               if ((fAuthorised) && (m_fInstallMode))
               {
                  fInstalled = true;

                  if (m_fInstallMode)
                  {
                     buttonInstall.Enabled = true;
                  }
               }
               
               string sUntested = "Unknown";

               // Interfaces are a '|'-separated list. For example "CT|Mobile" becomes ct and
               // mobile, so the contact and mobile cells get "a" and the contactless cell stays a
               // space.
               string[] sInterfacesStringArray = sInterfaces.ToLower().Split('|');

               string sContacted = " ";
               string sContactless = " ";
               string sMobile = " ";

               foreach (string sInterface in sInterfacesStringArray)
               {
                  if (sInterface == "ct")
                  {
                     sContacted = "a";
                  }

                  if (sInterface == "cl")
                  {
                     sContactless = "a";
                  }

                  if(sInterface == "mobile")
                  {
                     sMobile = "a";
                  }
               }

               // Values follow the column order built in InitializeDataGridView. Underscores in
               // the version become dots, so "1_2_3" is stored as "1.2.3"; DataBinding compares
               // that text with the installed version.
               packagetable[iTable].Rows.Add(fInstalled,
                                             sUntested, 
                                             sTitle, 
                                             sName, 
                                             sVersion.Replace('_', '.'), 
                                             dateValue,
                                             sContacted, 
                                             sContactless, 
                                             sMobile,
                                             sDescription,
                                             sInstalled,
                                             dateInstalled,
                                             sAuth,
                                             sDependencies,
                                             fAuthorised,
                                             sDevelopment);

               // Counts rows added; the value is not read afterwards.
               iIndex += 1;

            }
            catch (Exception)
            {
            }
         }

         // "Ok" is returned even when some packages were skipped by the catch above, since an
         // exception there drops only that package and the loop goes on.
         return "Ok";
      }


      /// <summary>
      /// Fills the development tables from every XML file under super\dev and its subfolders: each
      /// file gets a parent row with a Package ID counting up from 0, and its packages become child
      /// rows carrying that ID. It returns "Error" at the first file that fails to load, leaving
      /// the rows of earlier files in place.
      /// </summary>
      private string RefreshPackageListDev()
      {
         FormMain.currentInstance.scriptVersions.Refresh();
         XmlNodeList nodeList1 = null;
         int iPID = 0;

          // Only the parent table is cleared at the start of this method.
          packagetableDev.Rows.Clear();

         // The super\dev folder must exist; Directory.GetFiles throws if it does not, and nothing
         // here catches that.
         string[] sFilesStringArray = Directory.GetFiles("super\\dev", "*.xml", SearchOption.AllDirectories);

         foreach (string sFile in sFilesStringArray)
         {
            int iIndex = 0;

            XmlDocument xmlContents;

            try
            {
               xmlContents = new XmlDocument();
               xmlContents.Load(sFile);
            }
            catch
            {
               return "Error";
            }

            nodeList1 = xmlContents.GetElementsByTagName("version");
            string SuperVersion = nodeList1[0].InnerText;

            nodeList1 = xmlContents.GetElementsByTagName("date");
            string SuperDate = nodeList1[0].InnerText;

            // The labels and installation code are rewritten for each file, so after the loop they
            // show the values of the last file read.
            labelSuperVersionUser.Text = SuperVersion;
            labelSuperDateUser.Text = SuperDate;


            string sInstallationCode = ena.GetInstallationCode();

            textBoxInstallationCode.Text = sInstallationCode;

            nodeList1 = xmlContents.GetElementsByTagName("package");
            string sDescription = string.Empty;
            string sDevelopment = string.Empty;
            bool fInstalled = false;
            string sInstalled = "Unknown";
            System.DateTime? dateInstalled = null;
            // The parent row is added before its packages so the relation's constraint finds the
            // Package ID. Its date is null and its version is always "1.0"; the file name without
            // extension identifies it.
            packagetableDev.Rows.Add(iPID, Path.GetFileNameWithoutExtension(sFile), dateInstalled, "1.0");

            for (int iLoop = 0; iLoop < nodeList1.Count; iLoop++)
            {
               sInstalled = "None";
               dateInstalled = null;
               fInstalled = false;

               bool fAuthorised = false;

               string sTitle = nodeList1[iLoop].SelectSingleNode("title").InnerText;
               string sName = nodeList1[iLoop].SelectSingleNode("name").InnerText;
               string sDate = nodeList1[iLoop].SelectSingleNode("date").InnerText;
               string sAuth = nodeList1[iLoop].SelectSingleNode("auth").InnerText;
               string sDependencies = nodeList1[iLoop].SelectSingleNode("dependencies").InnerText;
               string sInterfaces = nodeList1[iLoop].SelectSingleNode("interfaces").InnerText;
                nodeList1[iLoop].SelectSingleNode("type").InnerText.ToLower();
               try
               {
                  sDevelopment = nodeList1[iLoop].SelectSingleNode("development").InnerText.ToLower();
               }
               catch
               {
                  sDevelopment = string.Empty;
               }

               try
               {
                  sDescription = nodeList1[iLoop].SelectSingleNode("description").InnerText;
               }
               catch
               {
                  sDescription = string.Empty;
               }


               System.DateTime dateValue;

               if (sDate != "Unknown")
               {
                  dateValue = System.DateTime.Parse(sDate);
               }
               else
               {
                  dateValue = System.DateTime.Now;
               }

               string sVersion = nodeList1[iLoop].SelectSingleNode("version").InnerText;

               try
               {

                  // Unlike the category view, dev packages skip the CE_AUTHORISED check: "None" or
                  // a Permissions result of 1 is enough.
                  if (sAuth == "None")
                  {
                     fAuthorised = true;
                  }
                  else
                  {
                     if (Permissions.Authorised(sAuth) == 1)
                     {
                        fAuthorised = true;
                     }
                  }

                  string sUntested = "Unknown";

                  string[] sInterfacesStringArray = sInterfaces.ToLower().Split('|');

                  string sContacted = " ";
                  string sContactless = " ";
                  string sMobile = " ";

                  foreach (string sInterface in sInterfacesStringArray)
                  {
                     if (sInterface == "ct")
                     {
                        sContacted = "a";
                     }

                     if (sInterface == "cl")
                     {
                        sContactless = "a";
                     }

                     if (sInterface == "mobile")
                     {
                        sMobile = "a";
                     }
                  }

                  // Package ID goes second, matching the child table's column order.
                  packagetableDevChild.Rows.Add(fInstalled,
                                                iPID,
                                                sUntested,
                                                sTitle,
                                                sName,
                                                sVersion.Replace('_', '.'),
                                                dateValue,
                                                sContacted,
                                                sContactless,
                                                sMobile,
                                                sDescription,
                                                sInstalled,
                                                dateInstalled,
                                                sAuth,
                                                sDependencies,
                                                fAuthorised,
                                                sDevelopment);

                  iIndex += 1;

               }
               catch (Exception)
               {
               }
            }
            // The ID advances once per file, so the first file's parent row and packages share 0,
            // the second's 1, and so on.
            iPID += 1;
         }

         return "Ok";
      }

      /// <summary>
      /// Colours every row of a grid from its hidden cells. Unauthorised rows are dark grey.
      /// Outside install mode an authorised row is green when its installed version text equals its
      /// library version, black when nothing is installed, and orange otherwise; in install mode
      /// authorised rows are black. For example version "1.2.3" with "1.2.3" installed is green,
      /// with "1.2.0" installed orange. Selection colours are set to match so a selected row looks
      /// the same.
      /// </summary>
      private void DataBinding(DataGridView datagrid, DataGridViewBindingCompleteEventArgs e)
      {
         string a;
         string b;

         foreach (DataGridViewRow row in datagrid.Rows)
         {
            // The AUTHORISED cell always holds a bool because every Rows.Add passes one, so the
            // direct cast does not meet DBNull here.
            if ((bool)(row.Cells[m_dictColumns[COLUMNS.AUTHORISED]].Value) == false)
            {
               row.DefaultCellStyle.ForeColor = System.Drawing.Color.DarkGray;
               row.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
               row.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.DarkGray;
            }
            else
            {
               a = row.Cells[m_dictColumns[COLUMNS.INSTALLED_VERSION]].Value.ToString();
               b = row.Cells[m_dictColumns[COLUMNS.VERSION]].Value.ToString();

               // The two sides are compared as text, so a different format of the same version
               // counts as a mismatch and falls into the orange branch.
               if (a == b && !m_fInstallMode)
               {
                  row.DefaultCellStyle.ForeColor = System.Drawing.Color.Green;
                  row.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
                  row.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Green;
               }
               else if(a == string.Empty || a == "None" || m_fInstallMode)
               {
                  row.DefaultCellStyle.ForeColor = System.Drawing.Color.Black;
                  row.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
                  row.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Black;
               }
               else
               {
                  row.DefaultCellStyle.ForeColor = System.Drawing.Color.Orange;
                  row.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
                  row.DefaultCellStyle.SelectionForeColor = System.Drawing.Color.Orange;
               }
            }
         }
         return;
      }

      /// <summary>
      /// Each grid's DataBindingComplete routes to DataBinding, so the row colours are applied
      /// again whenever the grid finishes binding to its rows.
      /// </summary>
      private void dataGridViewGlobal_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         DataBinding(dataGridViewGlobal, e);
      }

      private void dataGridViewDomestic_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         DataBinding(dataGridViewDomestic, e);
      }

      private void dataGridViewFunctionality_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         DataBinding(dataGridViewFunctionality, e);
      }

      private void dataGridViewMiscellaneous_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         DataBinding(dataGridViewMiscellaneous, e);
      }

      private void dataGridViewDevelopment_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
      {
         DataBinding(dataGridViewDevelopment, e);
      }

      /// <summary>
      /// Draws the headers of the narrow interface and version columns vertically. Only header
      /// cells (row index -1) whose text matches one of those localized names are handled: the
      /// origin moves to the cell's bottom-left corner and a 270-degree rotation makes the text run
      /// upward.
      /// </summary>
      private void dataGridViewGlobal_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if( e.RowIndex == -1)
         {
            if((string)e.Value == m_dictColumns[COLUMNS.CONTACT] ||
               (string)e.Value == m_dictColumns[COLUMNS.CONTACTLESS] ||
               (string)e.Value == m_dictColumns[COLUMNS.MOBILE] ||
               (string)e.Value == m_dictColumns[COLUMNS.VERSION] ||
               (string)e.Value == m_dictColumns[COLUMNS.INSTALLED_VERSION])
            {
               e.PaintBackground(e.CellBounds, true);

               e.Graphics.TranslateTransform(e.CellBounds.Left, e.CellBounds.Bottom);
               e.Graphics.RotateTransform(270f);
               string title = e.FormattedValue.ToString();
               // Spaces become line breaks, so a two-word header is drawn as two stacked lines in
               // the narrow column.
               title = title.Replace(" ", "\r\n");
               e.Graphics.DrawString(title, e.CellStyle.Font, System.Drawing.Brushes.Black, 5f, 5f);
               e.Graphics.ResetTransform();

               // Marking the event handled stops the grid from also drawing the normal horizontal
               // header over the rotated text.
               e.Handled = true;
            }
         }
      }

      /// <summary>
      /// Same vertical header drawing as the global grid; the five CellPainting handlers are copies
      /// and must be changed together.
      /// </summary>
      private void dataGridViewFunctionality_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if (e.RowIndex == -1)
         {
            if ((string)e.Value == m_dictColumns[COLUMNS.CONTACT] ||
               (string)e.Value == m_dictColumns[COLUMNS.CONTACTLESS] ||
               (string)e.Value == m_dictColumns[COLUMNS.MOBILE] ||
               (string)e.Value == m_dictColumns[COLUMNS.VERSION] ||
               (string)e.Value == m_dictColumns[COLUMNS.INSTALLED_VERSION])
            {
               e.PaintBackground(e.CellBounds, true);

               e.Graphics.TranslateTransform(e.CellBounds.Left, e.CellBounds.Bottom);
               e.Graphics.RotateTransform(270f);
               string title = e.FormattedValue.ToString();
               title = title.Replace(" ", "\r\n");
               e.Graphics.DrawString(title, e.CellStyle.Font, System.Drawing.Brushes.Black, 5f, 5f);
               e.Graphics.ResetTransform();

               e.Handled = true;
            }
         }
      }

      private void dataGridViewMiscellaneous_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if (e.RowIndex == -1)
         {
            if ((string)e.Value == m_dictColumns[COLUMNS.CONTACT] ||
               (string)e.Value == m_dictColumns[COLUMNS.CONTACTLESS] ||
               (string)e.Value == m_dictColumns[COLUMNS.MOBILE] ||
               (string)e.Value == m_dictColumns[COLUMNS.VERSION] ||
               (string)e.Value == m_dictColumns[COLUMNS.INSTALLED_VERSION])
            {
               e.PaintBackground(e.CellBounds, true);

               e.Graphics.TranslateTransform(e.CellBounds.Left, e.CellBounds.Bottom);
               e.Graphics.RotateTransform(270f);
               string title = e.FormattedValue.ToString();
               title = title.Replace(" ", "\r\n");
               e.Graphics.DrawString(title, e.CellStyle.Font, System.Drawing.Brushes.Black, 5f, 5f);
               e.Graphics.ResetTransform();

               e.Handled = true;
            }
         }
      }

      private void dataGridViewDomestic_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if (e.RowIndex == -1)
         {
            if ((string)e.Value == m_dictColumns[COLUMNS.CONTACT] ||
               (string)e.Value == m_dictColumns[COLUMNS.CONTACTLESS] ||
               (string)e.Value == m_dictColumns[COLUMNS.MOBILE] ||
               (string)e.Value == m_dictColumns[COLUMNS.VERSION] ||
               (string)e.Value == m_dictColumns[COLUMNS.INSTALLED_VERSION])
            {
               e.PaintBackground(e.CellBounds, true);

               e.Graphics.TranslateTransform(e.CellBounds.Left, e.CellBounds.Bottom);
               e.Graphics.RotateTransform(270f);
               string title = e.FormattedValue.ToString();
               title = title.Replace(" ", "\r\n");
               e.Graphics.DrawString(title, e.CellStyle.Font, System.Drawing.Brushes.Black, 5f, 5f);
               e.Graphics.ResetTransform();

               e.Handled = true;
            }
         }
      }

      private void dataGridViewDevelopment_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
      {
         if (e.RowIndex == -1)
         {
            if ((string)e.Value == m_dictColumns[COLUMNS.CONTACT] ||
               (string)e.Value == m_dictColumns[COLUMNS.CONTACTLESS] ||
               (string)e.Value == m_dictColumns[COLUMNS.MOBILE] ||
               (string)e.Value == m_dictColumns[COLUMNS.VERSION] ||
               (string)e.Value == m_dictColumns[COLUMNS.INSTALLED_VERSION])
            {
               e.PaintBackground(e.CellBounds, true);

               e.Graphics.TranslateTransform(e.CellBounds.Left, e.CellBounds.Bottom);
               e.Graphics.RotateTransform(270f);
               string title = e.FormattedValue.ToString();
               title = title.Replace(" ", "\r\n");
               e.Graphics.DrawString(title, e.CellStyle.Font, System.Drawing.Brushes.Black, 5f, 5f);
               e.Graphics.ResetTransform();

               e.Handled = true;
            }
         }
      }

      /// <summary>
      /// Handles clicks in the tick column, which the read-only grids do not toggle themselves.
      /// Ticking works only on authorised rows and first ticks every listed dependency in all four
      /// category grids; for example dependencies "base|y" tick the rows named base and y wherever
      /// they are. Unticking clears the row, clears the rows in all four grids that list this
      /// package as a dependency, and disables Install when no ticked row remains in any of them.
      /// </summary>
      void ContentClick(DataGridView gridview, DataGridViewCellEventArgs e)
      {
         // Column 0 is the tick column; header clicks have row index -1 and are ignored.
         if (e.ColumnIndex == 0 && e.RowIndex != -1)
         {
            DataGridViewRow dtrow = gridview.Rows[e.RowIndex];
            // The cell value is a bool, so its text is "False" or "True".
            if (dtrow.Cells[e.ColumnIndex].Value.ToString() == "False")
            {
               if ((bool)dtrow.Cells[m_dictColumns[COLUMNS.AUTHORISED]].Value == true)
               {
                  if (dtrow.Cells[m_dictColumns[COLUMNS.DEPENDENCIES]].Value.ToString() != "")
                  {
                     string[] sDependenceies = dtrow.Cells[m_dictColumns[COLUMNS.DEPENDENCIES]].Value.ToString().Split('|');
                     DependencyCheckAdd(sDependenceies, dataGridViewGlobal);
                     DependencyCheckAdd(sDependenceies, dataGridViewDomestic);
                     DependencyCheckAdd(sDependenceies, dataGridViewFunctionality);
                     DependencyCheckAdd(sDependenceies, dataGridViewMiscellaneous);

                     dtrow.Cells[e.ColumnIndex].Value = true;
                     buttonInstall.Enabled = true;

                  }
                  else
                  {
                     dtrow.Cells[e.ColumnIndex].Value = true;
                     buttonInstall.Enabled = true;
                  }
               }
            }
            else
            {
               dtrow.Cells[e.ColumnIndex].Value = false;

               bool fInstalled = false;

               bool fDatabasesFound = false;

               string sName = dtrow.Cells[m_dictColumns[COLUMNS.NAME]].Value.ToString();

               // Each call reports whether its grid still has a ticked row after clearing
               // dependents; Install stays enabled if any of the four does.
               fInstalled = DependencyCheckRemove(sName, dataGridViewGlobal);

               if(fInstalled)
               {
                  fDatabasesFound = true;
               }

               fInstalled = DependencyCheckRemove(sName, dataGridViewDomestic);

               if (fInstalled)
               {
                  fDatabasesFound = true;
               }

               fInstalled = DependencyCheckRemove(sName, dataGridViewFunctionality);

               if (fInstalled)
               {
                  fDatabasesFound = true;
               }

               fInstalled = DependencyCheckRemove(sName, dataGridViewMiscellaneous);

               if (fInstalled)
               {
                  fDatabasesFound = true;
               }

               if (fDatabasesFound == false)
               {
                  buttonInstall.Enabled = false;
               }
            }
            // Repaints so the changed ticks in this grid show at once.
            gridview.Refresh();
         }
      }

      /// <summary>
      /// Unticks every ticked row in the grid whose dependencies list names this package, and
      /// returns true when at least one ticked row remains. For example, with row A ticked and
      /// depending on "p" and row B ticked with no dependencies, removing "p" unticks A and returns
      /// true because B stays ticked.
      /// </summary>
      bool DependencyCheckRemove(string package, DataGridView datagrid)
      {
         bool fFoundTicked = false;
         bool fTicked = false;

         foreach (DataGridViewRow row in datagrid.Rows)
         {
            if ((bool)row.Cells[m_dictColumns[COLUMNS.COLUMN_0]].Value == true)
            {
               fFoundTicked = true;

               if (row.Cells[m_dictColumns[COLUMNS.DEPENDENCIES]].Value.ToString() != "")
               {
                  string[] sDependenceies = row.Cells[m_dictColumns[COLUMNS.DEPENDENCIES]].Value.ToString().Split('|');

                  foreach (string sDependency in sDependenceies)
                  {
                     if (sDependency == package)
                     {
                        row.Cells[m_dictColumns[COLUMNS.COLUMN_0]].Value = false;
                        // A row cleared here does not count as remaining ticked.
                        fFoundTicked = false; ;
                     }
                  }
               }
            }

            if (fFoundTicked)
            {
               fTicked = true;
            }
         }
         return fTicked;
      }
      /// <summary>
      /// Ticks every unticked row whose hidden name exactly equals one of the given items. Only the
      /// listed names are ticked; their own dependencies are not followed.
      /// </summary>
      void DependencyCheckAdd(string[] items, DataGridView datagrid)
      {
         foreach (DataGridViewRow row in datagrid.Rows)
         {
            if ((bool)row.Cells[m_dictColumns[COLUMNS.COLUMN_0]].Value == false)
            {
               foreach (string sItem in items)
               {
                  if (row.Cells[m_dictColumns[COLUMNS.NAME]].Value.ToString() == sItem)
                  {
                     row.Cells[m_dictColumns[COLUMNS.COLUMN_0]].Value = true;
                  }
               }
            }
         }
      }
      /// <summary>
      /// Each grid's CellContentClick routes to ContentClick with that grid, so all grids share the
      /// same tick and dependency rules.
      /// </summary>
      private void dataGridViewGlobal_CellContentClick(object sender, DataGridViewCellEventArgs e)
      {
         ContentClick(dataGridViewGlobal, e);
      }

      private void dataGridViewDomestic_CellContentClick(object sender, DataGridViewCellEventArgs e)
      {
         ContentClick(dataGridViewDomestic, e);
      }

      private void dataGridViewFunctionality_CellContentClick(object sender, DataGridViewCellEventArgs e)
      {
         ContentClick(dataGridViewFunctionality, e);
      }

      private void dataGridViewMiscellaneous_CellContentClick(object sender, DataGridViewCellEventArgs e)
      {
         ContentClick(dataGridViewMiscellaneous, e);
      }

      /// <summary>
      /// The development grid shares the handler, but ContentClick's dependency searches cover only
      /// the four category grids.
      /// </summary>
      private void dataGridViewDevelopment_CellContentClick(object sender, DataGridViewCellEventArgs e)
      {
         ContentClick(dataGridViewDevelopment, e);
      }
      /// <summary>
      /// Lets the user pick a file and, on OK, reloads the category tables from super_info.xml.
      /// </summary>
      private void buttonAdd_Click(object sender, EventArgs e)
      {
         OpenFileDialog openFileDialog1 = new OpenFileDialog();

         DialogResult dr;
         dr = openFileDialog1.ShowDialog();

         if (dr == DialogResult.OK)
         {
            String fileName = openFileDialog1.FileName;

            string name = string.Empty;
            string title = string.Empty;


            RefreshPackageList();
         }
      }

      private void MoveFiles(string sSource, string sDest)
      {

      }

      /// <summary>
      /// Moves the top-level files of one folder into another. The destination is created when
      /// missing, otherwise its top-level files are deleted first so File.Move does not hit an
      /// existing name. Subfolders are never touched, which keeps the backup folder inside super
      /// from being moved into itself.
      /// </summary>
      private void BackupFiles(string sSource, string sDestination)
      {
         if (Directory.Exists(sDestination) == false)
         {
            Directory.CreateDirectory(sDestination);
         }
         else
         {
            string[] listOfFiles = Directory.GetFiles(sDestination);

            foreach (string sFile in listOfFiles)
            {
               File.Delete(sFile);
            }
         }

         string[] filestoMove = Directory.GetFiles(sSource);
         foreach (string sFile in filestoMove)
         {
            string fileName = System.IO.Path.GetFileName(sFile);

            string destFile = sDestination + "\\" + fileName;

            System.IO.File.Move(sFile, destFile);
         }
      }

      /// <summary>
      /// Returns true only when the folder's top level holds a file named exactly super_info.xml
      /// and at least one file ending in .bip; any exception while listing the folder gives false.
      /// Both checks are case-sensitive.
      /// </summary>
      static public bool VerifySuperPackage(string sSource)
      {
         bool fReturn = true;

         bool fSuperInfoFound = false;
         bool fBIPFound = false;

         try
         {
            string[] filestoMove = Directory.GetFiles(sSource);
            foreach (string sFile in filestoMove)
            {
               string fileName = System.IO.Path.GetFileName(sFile);

               if(fileName == "super_info.xml")
               {
                  fSuperInfoFound = true;
               }

               if(fileName.EndsWith(".bip"))
               {
                  fBIPFound = true;
               }
            }

            if(!fSuperInfoFound || !fBIPFound)
            {
               fReturn = false;
            }
         }
         catch
         {
            fReturn = false;
         }

         return fReturn;
      }

      /// <summary>
      /// Updates the library from a chosen archive: the current top-level files in super move to
      /// super\backup, the archive is decompressed into super, and if the result fails
      /// VerifySuperPackage the backup is moved back, which first deletes the files just extracted.
      /// The tables are reloaded in every case once a file was chosen.
      /// </summary>
      private void buttonUpdateLibrary_Click(object sender, EventArgs e)
      {
         string sBackupLocation;
         string sSuperLocation;

         // Both paths are built from the application path, so the backup always sits in a
         // subfolder of super.
         sBackupLocation = FormMain.m_sAppPath + "\\super\\backup";
         sSuperLocation = FormMain.m_sAppPath + "\\super";

         OpenFileDialog openFileDialog1 = new OpenFileDialog();

         DialogResult dr;
         dr = openFileDialog1.ShowDialog();

         if(dr == DialogResult.OK)
         {
            String fileName = openFileDialog1.FileName;

            BackupFiles(sSuperLocation, sBackupLocation);

            FileEncrypter.Decompress(fileName, sSuperLocation);

            if(!VerifySuperPackage(sSuperLocation))
            {
               BackupFiles(sBackupLocation, sSuperLocation);

               MessageBox.Show("Super Package Invalid", "Package Update");
            }

            RefreshPackageList();
         }
      }

      private void buttonAuthApply_Click(object sender, EventArgs e)
      {
         int iError = 0;

         // On success the tables are reloaded so newly authorised packages show up, and the code
         // box and Apply button are locked. On failure nothing on the form changes.
         if (ena.ProcessAuthCode(textBoxAuthorisationCode.Text, true, ref iError, false))
         {
            RefreshPackageList();

            textBoxAuthorisationCode.Enabled = false;
            buttonAuthApply.Enabled = false;

         }
      }

      /// <summary>
      /// Empty until an install succeeds, then the authorisation code that was in the text box at
      /// that moment.
      /// </summary>
      public string GetAuthCode()
      {
         return m_AppliedAuthCode;
      }

      /// <summary>
      /// Closes the form with DialogResult.OK only when InstallSuper reports success; otherwise the
      /// form stays open so the user can change the selection.
      /// </summary>
      private void buttonInstall_Click(object sender, EventArgs e)
      {
         if (InstallSuper())
         {
            m_AppliedAuthCode = textBoxAuthorisationCode.Text;

            DialogResult = DialogResult.OK;
            Close();
         }
      }
      /// <summary>
      /// Collects the ticked dev packages, lists them in a message, then decrypts a fixed .bip
      /// under super\dev\dev2 into a temp0988 folder, unzips it and reads each selected package's
      /// manifest at folder\name\name_manifest.xml, gathering a directory\name path for every file
      /// element.
      /// </summary>
      void InstallDev()
      {
         List<installXML> Install = new List<installXML>();
         List<string> Packages = new List<string>();


         foreach (DataTable table in DevDataSet.Tables)
         {

            foreach (DataRow row in table.Rows)
            {
               // The parent table has 4 columns and the child table 17, so this test keeps only
               // the child package rows.
               if (row.Table.Columns.Count > 7)
               {
                  if((bool)(row[m_dictColumns[COLUMNS.COLUMN_0]]) == true)
                  {
                     installXML installitem;
                     installitem.title = row[m_dictColumns[COLUMNS.TITLE]].ToString();
                     installitem.name = row[m_dictColumns[COLUMNS.NAME]].ToString();
                     installitem.action = "install";
                     Packages.Add(installitem.name.ToLower());


                     Install.Add(installitem);
                  }
               }
               
            }
            
         }

         if (true)
         {
            if (true)
            {
               string sMessage = "\n\nDev Packages To be installed:";
               bool fNonSelect = false;
               foreach (installXML item in Install)
               {
                  sMessage += "\n" + item.title + " ";
                  fNonSelect = true;
               }

               if (!fNonSelect)
               {
                  sMessage += "\nNone";
               }

               MessageBox.Show(sMessage, "Install Packages");

               {
                  string sDirectory = FormMain.m_sAppPath + "\\temp0988";
                  Directory.CreateDirectory(sDirectory);

                  FileEncrypter.PackageDecrypt(FormMain.m_sAppPath + "\\super\\dev\\dev2\\dev2.bip", sDirectory + "\\openme.zip");
                  FileEncrypter.Decompress(sDirectory + "\\openme.zip", sDirectory);

                  List<string> sFilestoCopy = new List<string>();

                  foreach (string package in Packages)
                  {
                     XmlDocument manifest = new XmlDocument();
                     manifest.Load(sDirectory + "\\" + package + "\\" + package + "_manifest.xml");

                     XmlNodeList fileListXML = manifest.DocumentElement.SelectNodes("file");

                     foreach(XmlNode x in fileListXML)
                     {
                        string Name = x.Attributes["name"].Value;
                        string Directory = x.Attributes["directory"].Value;

                        sFilestoCopy.Add(Directory + "\\" + Name);
                     }
                  }

                  string asd = string.Empty;
               }
            }
         }
      }

      /// <summary>
      /// Appends every ticked row of the grid to Install with action "install", and its lowercased
      /// name to Packages; rows are added in grid order, so calling it for each grid in turn keeps
      /// the tab order.
      /// </summary>
      void GatherPackagesSelect(DataGridView datagridview, ref List<string> Packages, ref List<installXML> Install)
      {
         foreach (DataGridViewRow row in datagridview.Rows)
         {
            if ((bool)row.Cells[m_dictColumns[COLUMNS.COLUMN_0]].Value == true)
            {
               installXML installitem;
               installitem.title = row.Cells[m_dictColumns[COLUMNS.TITLE]].Value.ToString();
               installitem.name = row.Cells[m_dictColumns[COLUMNS.NAME]].Value.ToString();
               installitem.action = "install";
               Packages.Add(installitem.name.ToLower());

               Install.Add(installitem);
            }
         }
      }

      /// <summary>
      /// One package selected for install: its title for messages, its name for install.xml and the
      /// installer, and an action that is set to "install" by every caller.
      /// </summary>
      struct installXML //an XML encoded packge
      {
         public string title;
         public string name;
         public string action;
      };

      /// <summary>
      /// Installs the ticked packages from all four grids. At least one package must be ticked and
      /// the list must contain one named base after lowercasing, so "Base" also passes. It lists
      /// the choices, writes install.xml, runs the .bip in super through FormMain.InstallBIP when
      /// there is exactly one, reloads the tables and returns true; with no .bip or several it
      /// skips the run but still returns true.
      /// </summary>
      bool InstallSuper()
      {
         bool fReturn = false;

         List<installXML> Install = new List<installXML>();
         List<string> Packages = new List<string>();

         GatherPackagesSelect(dataGridViewGlobal, ref Packages, ref Install);
         GatherPackagesSelect(dataGridViewDomestic, ref Packages, ref Install);
         GatherPackagesSelect(dataGridViewFunctionality, ref Packages, ref Install);
         GatherPackagesSelect(dataGridViewMiscellaneous,ref Packages, ref Install);
         string sMessage;

         bool fNonSelect = false;

         if(Install.Count > 0 )
         {
            // The lowercased name list is checked, so base is found whichever case the library
            // uses.
            if (Packages.Contains("base"))
            {
               {
                  sMessage = "\n\nPackages To be installed:";
                  foreach (installXML item in Install)
                  {
                     sMessage += "\n" + item.title + " ";
                     fNonSelect = true;
                  }

                  if (!fNonSelect)
                  {
                     sMessage += "\nNone";
                  }

                  MessageBox.Show(sMessage, "Install Packages");

                  GenerateInstallXML(Install);


                  {

                     string sResults = string.Empty;

                     // Only the top level of super is searched for .bip files.
                     string[] sFiles = Directory.GetFiles(FormMain.m_sAppPath + "\\super", "*.bip");

                     if (sFiles.Length == 1)
                     {
                        MessageBox.Show("Running " + sFiles[0], "Install Packages");
                        // The lowercased names are passed along with the .bip path; sResults is
                        // filled by reference but not read here.
                        FormMain.currentInstance.InstallBIP(sFiles[0], ref sResults, false, Packages);
                     }

                     fReturn = true;

                     RefreshPackageList();
                  }
               }
            }
            else
            {
               // Both failure cases, nothing ticked and base not ticked, show the same message.
               MessageBox.Show("Need to Install at least base EMV package", "Install Packages");
            }
         }
         else
         {
            MessageBox.Show("Need to Install at least base EMV package", "Install Packages");
         }
         return fReturn;
      }

      /// <summary>
      /// Writes install.xml into FormMain.m_sTclPath with one package element per item, each
      /// holding the lowercased name and the action "install". For a package named "Base" the
      /// element reads &lt;name&gt;base&lt;/name&gt;. StreamWriter opened on a path replaces any
      /// existing file.
      /// </summary>
      void GenerateInstallXML(List<installXML> install)
      {
         string sInstallXML = "<?xml version=\"1.0\"?>\n";

         sInstallXML += "<installpackage>\n";

         foreach (installXML item in install)
         {
            sInstallXML += "<package>\n";
            sInstallXML += "\t<name>" + item.name.ToLower() + "</name>\n";
            sInstallXML += "\t<action>" + "install" + "</action>\n";
            sInstallXML += "</package>\n";
         }

         sInstallXML += "</installpackage>\n";

         TextWriter tw = new StreamWriter(FormMain.m_sTclPath + "\\install.xml");
         tw.Write(sInstallXML);
         tw.Close();

      }

      /// <summary>
      /// Builds the same package list under an installpackageDev start tag and writes it to the
      /// same install.xml path, so it replaces whatever GenerateInstallXML wrote.
      /// </summary>
      void GenerateDevInstallXML(List<installXML> install)
      {
         string sInstallXML = "<?xml version=\"1.0\"?>\n";

         sInstallXML += "<installpackageDev>\n";

         foreach (installXML item in install)
         {
            sInstallXML += "<package>\n";
            sInstallXML += "\t<name>" + item.name.ToLower() + "</name>\n";
            sInstallXML += "\t<action>" + "install" + "</action>\n";
            sInstallXML += "</package>\n";
         }

         sInstallXML += "</installpackage>\n";

         TextWriter tw = new StreamWriter(FormMain.m_sTclPath + "\\install.xml");
         tw.Write(sInstallXML);
         tw.Close();
      }

      /// <summary>
      /// Disposes the designer's component container as well as the form's controls through the
      /// base class.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Creates and lays out every control and wires the grid and button events. The tab and group
      /// captions set here are fixed English text, unlike the localized column headers, and the dev
      /// details grid has no event handlers, so row colouring and vertical headers apply only to
      /// the other five grids.
      /// </summary>
      private void InitializeComponent()
      {
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
         System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
         this.dataGridViewMiscellaneous = new System.Windows.Forms.DataGridView();
         this.dataGridViewFunctionality = new System.Windows.Forms.DataGridView();
         this.tabPageFuncitonality = new System.Windows.Forms.TabPage();
         this.dataGridViewDomestic = new System.Windows.Forms.DataGridView();
         this.tabPageGlobal = new System.Windows.Forms.TabPage();
         this.dataGridViewGlobal = new System.Windows.Forms.DataGridView();
         this.tabPageDomestic = new System.Windows.Forms.TabPage();
         this.tabControl1 = new System.Windows.Forms.TabControl();
         this.tabPageMiscellaneous = new System.Windows.Forms.TabPage();
         this.tabPageDevelopment = new System.Windows.Forms.TabPage();
         this.dataGridViewDevDetails = new System.Windows.Forms.DataGridView();
         this.dataGridViewDevelopment = new System.Windows.Forms.DataGridView();
         this.buttonAdd = new System.Windows.Forms.Button();
         this.groupBoxAuthCode = new System.Windows.Forms.GroupBox();
         this.labelAuthorisationCode = new System.Windows.Forms.Label();
         this.textBoxInstallationCode = new System.Windows.Forms.TextBox();
         this.labelInstallationCode = new System.Windows.Forms.Label();
         this.textBoxAuthorisationCode = new System.Windows.Forms.TextBox();
         this.buttonAuthApply = new System.Windows.Forms.Button();
         this.labelSuperDateUser = new System.Windows.Forms.Label();
         this.labelSuperVersionUser = new System.Windows.Forms.Label();
         this.labelSuperDate = new System.Windows.Forms.Label();
         this.labelSuperVersion = new System.Windows.Forms.Label();
         this.groupBoxSuperPackageControls = new System.Windows.Forms.GroupBox();
         this.buttonUpdateLibrary = new System.Windows.Forms.Button();
         this.buttonRemove = new System.Windows.Forms.Button();
         this.buttonInstall = new System.Windows.Forms.Button();
         this.panelBottom = new System.Windows.Forms.Panel();
         this.panelTop = new System.Windows.Forms.Panel();
         this.panelCentre = new System.Windows.Forms.Panel();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMiscellaneous)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFunctionality)).BeginInit();
         this.tabPageFuncitonality.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDomestic)).BeginInit();
         this.tabPageGlobal.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewGlobal)).BeginInit();
         this.tabPageDomestic.SuspendLayout();
         this.tabControl1.SuspendLayout();
         this.tabPageMiscellaneous.SuspendLayout();
         this.tabPageDevelopment.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevDetails)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevelopment)).BeginInit();
         this.groupBoxAuthCode.SuspendLayout();
         this.groupBoxSuperPackageControls.SuspendLayout();
         this.panelBottom.SuspendLayout();
         this.panelTop.SuspendLayout();
         this.panelCentre.SuspendLayout();
         this.SuspendLayout();
         // 
         // dataGridViewMiscellaneous
         // 
         this.dataGridViewMiscellaneous.AllowUserToAddRows = false;
         this.dataGridViewMiscellaneous.AllowUserToDeleteRows = false;
         this.dataGridViewMiscellaneous.AllowUserToResizeRows = false;
         dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewMiscellaneous.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
         this.dataGridViewMiscellaneous.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewMiscellaneous.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewMiscellaneous.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewMiscellaneous.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewMiscellaneous.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewMiscellaneous.Dock = System.Windows.Forms.DockStyle.Fill;
         this.dataGridViewMiscellaneous.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewMiscellaneous.Location = new System.Drawing.Point(3, 3);
         this.dataGridViewMiscellaneous.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewMiscellaneous.Name = "dataGridViewMiscellaneous";
         this.dataGridViewMiscellaneous.ReadOnly = true;
         this.dataGridViewMiscellaneous.RowHeadersVisible = false;
         this.dataGridViewMiscellaneous.RowTemplate.Height = 24;
         this.dataGridViewMiscellaneous.Size = new System.Drawing.Size(1567, 570);
         this.dataGridViewMiscellaneous.TabIndex = 8;
         this.dataGridViewMiscellaneous.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewMiscellaneous_CellContentClick);
         this.dataGridViewMiscellaneous.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewMiscellaneous_CellPainting);
         this.dataGridViewMiscellaneous.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewMiscellaneous_DataBindingComplete);
         // 
         // dataGridViewFunctionality
         // 
         this.dataGridViewFunctionality.AllowUserToAddRows = false;
         this.dataGridViewFunctionality.AllowUserToDeleteRows = false;
         this.dataGridViewFunctionality.AllowUserToResizeRows = false;
         dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewFunctionality.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle2;
         this.dataGridViewFunctionality.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewFunctionality.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewFunctionality.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewFunctionality.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewFunctionality.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewFunctionality.Dock = System.Windows.Forms.DockStyle.Fill;
         this.dataGridViewFunctionality.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewFunctionality.Location = new System.Drawing.Point(3, 3);
         this.dataGridViewFunctionality.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewFunctionality.Name = "dataGridViewFunctionality";
         this.dataGridViewFunctionality.ReadOnly = true;
         this.dataGridViewFunctionality.RowHeadersVisible = false;
         this.dataGridViewFunctionality.RowTemplate.Height = 24;
         this.dataGridViewFunctionality.Size = new System.Drawing.Size(1567, 570);
         this.dataGridViewFunctionality.TabIndex = 8;
         this.dataGridViewFunctionality.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewFunctionality_CellContentClick);
         this.dataGridViewFunctionality.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewFunctionality_CellPainting);
         this.dataGridViewFunctionality.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewFunctionality_DataBindingComplete);
         // 
         // tabPageFuncitonality
         // 
         this.tabPageFuncitonality.Controls.Add(this.dataGridViewFunctionality);
         this.tabPageFuncitonality.Location = new System.Drawing.Point(4, 25);
         this.tabPageFuncitonality.Name = "tabPageFuncitonality";
         this.tabPageFuncitonality.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageFuncitonality.Size = new System.Drawing.Size(1573, 576);
         this.tabPageFuncitonality.TabIndex = 2;
         this.tabPageFuncitonality.Text = "Functionality";
         this.tabPageFuncitonality.UseVisualStyleBackColor = true;
         // 
         // dataGridViewDomestic
         // 
         this.dataGridViewDomestic.AllowUserToAddRows = false;
         this.dataGridViewDomestic.AllowUserToDeleteRows = false;
         this.dataGridViewDomestic.AllowUserToResizeRows = false;
         dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDomestic.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle3;
         this.dataGridViewDomestic.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewDomestic.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDomestic.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewDomestic.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewDomestic.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewDomestic.Dock = System.Windows.Forms.DockStyle.Fill;
         this.dataGridViewDomestic.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDomestic.Location = new System.Drawing.Point(3, 3);
         this.dataGridViewDomestic.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewDomestic.Name = "dataGridViewDomestic";
         this.dataGridViewDomestic.ReadOnly = true;
         this.dataGridViewDomestic.RowHeadersVisible = false;
         this.dataGridViewDomestic.RowTemplate.Height = 24;
         this.dataGridViewDomestic.Size = new System.Drawing.Size(1567, 570);
         this.dataGridViewDomestic.TabIndex = 7;
         this.dataGridViewDomestic.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDomestic_CellContentClick);
         this.dataGridViewDomestic.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewDomestic_CellPainting);
         this.dataGridViewDomestic.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewDomestic_DataBindingComplete);
         // 
         // tabPageGlobal
         // 
         this.tabPageGlobal.Controls.Add(this.dataGridViewGlobal);
         this.tabPageGlobal.Location = new System.Drawing.Point(4, 25);
         this.tabPageGlobal.Name = "tabPageGlobal";
         this.tabPageGlobal.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageGlobal.Size = new System.Drawing.Size(1573, 576);
         this.tabPageGlobal.TabIndex = 0;
         this.tabPageGlobal.Text = "Global Libraries";
         this.tabPageGlobal.UseVisualStyleBackColor = true;
         // 
         // dataGridViewGlobal
         // 
         this.dataGridViewGlobal.AllowUserToAddRows = false;
         this.dataGridViewGlobal.AllowUserToDeleteRows = false;
         this.dataGridViewGlobal.AllowUserToResizeRows = false;
         dataGridViewCellStyle4.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle4.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle4.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewGlobal.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle4;
         this.dataGridViewGlobal.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewGlobal.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewGlobal.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewGlobal.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewGlobal.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewGlobal.Dock = System.Windows.Forms.DockStyle.Fill;
         this.dataGridViewGlobal.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewGlobal.Location = new System.Drawing.Point(3, 3);
         this.dataGridViewGlobal.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewGlobal.Name = "dataGridViewGlobal";
         this.dataGridViewGlobal.ReadOnly = true;
         this.dataGridViewGlobal.RowHeadersVisible = false;
         this.dataGridViewGlobal.RowTemplate.Height = 24;
         this.dataGridViewGlobal.Size = new System.Drawing.Size(1567, 570);
         this.dataGridViewGlobal.TabIndex = 6;
         this.dataGridViewGlobal.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewGlobal_CellContentClick);
         this.dataGridViewGlobal.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewGlobal_CellPainting);
         this.dataGridViewGlobal.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewGlobal_DataBindingComplete);
         // 
         // tabPageDomestic
         // 
         this.tabPageDomestic.Controls.Add(this.dataGridViewDomestic);
         this.tabPageDomestic.Location = new System.Drawing.Point(4, 25);
         this.tabPageDomestic.Name = "tabPageDomestic";
         this.tabPageDomestic.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageDomestic.Size = new System.Drawing.Size(1573, 576);
         this.tabPageDomestic.TabIndex = 1;
         this.tabPageDomestic.Text = "Domestic Libraries";
         this.tabPageDomestic.UseVisualStyleBackColor = true;
         // 
         // tabControl1
         // 
         this.tabControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
         this.tabControl1.Controls.Add(this.tabPageGlobal);
         this.tabControl1.Controls.Add(this.tabPageDomestic);
         this.tabControl1.Controls.Add(this.tabPageFuncitonality);
         this.tabControl1.Controls.Add(this.tabPageMiscellaneous);
         this.tabControl1.Controls.Add(this.tabPageDevelopment);
         this.tabControl1.Location = new System.Drawing.Point(9, 17);
         this.tabControl1.Name = "tabControl1";
         this.tabControl1.SelectedIndex = 0;
         this.tabControl1.Size = new System.Drawing.Size(1581, 605);
         this.tabControl1.TabIndex = 18;
         // 
         // tabPageMiscellaneous
         // 
         this.tabPageMiscellaneous.Controls.Add(this.dataGridViewMiscellaneous);
         this.tabPageMiscellaneous.Location = new System.Drawing.Point(4, 25);
         this.tabPageMiscellaneous.Name = "tabPageMiscellaneous";
         this.tabPageMiscellaneous.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageMiscellaneous.Size = new System.Drawing.Size(1573, 576);
         this.tabPageMiscellaneous.TabIndex = 3;
         this.tabPageMiscellaneous.Text = "Miscellaneous";
         this.tabPageMiscellaneous.UseVisualStyleBackColor = true;
         // 
         // tabPageDevelopment
         // 
         this.tabPageDevelopment.Controls.Add(this.dataGridViewDevDetails);
         this.tabPageDevelopment.Controls.Add(this.dataGridViewDevelopment);
         this.tabPageDevelopment.Controls.Add(this.buttonAdd);
         this.tabPageDevelopment.Location = new System.Drawing.Point(4, 25);
         this.tabPageDevelopment.Name = "tabPageDevelopment";
         this.tabPageDevelopment.Padding = new System.Windows.Forms.Padding(3);
         this.tabPageDevelopment.Size = new System.Drawing.Size(1573, 576);
         this.tabPageDevelopment.TabIndex = 4;
         this.tabPageDevelopment.Text = "Development";
         this.tabPageDevelopment.UseVisualStyleBackColor = true;
         // 
         // dataGridViewDevDetails
         // 
         this.dataGridViewDevDetails.AllowUserToAddRows = false;
         this.dataGridViewDevDetails.AllowUserToDeleteRows = false;
         this.dataGridViewDevDetails.AllowUserToResizeRows = false;
         dataGridViewCellStyle5.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle5.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevDetails.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle5;
         this.dataGridViewDevDetails.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewDevDetails.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevDetails.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewDevDetails.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewDevDetails.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewDevDetails.Dock = System.Windows.Forms.DockStyle.Left;
         this.dataGridViewDevDetails.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevDetails.Location = new System.Drawing.Point(3, 3);
         this.dataGridViewDevDetails.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewDevDetails.Name = "dataGridViewDevDetails";
         this.dataGridViewDevDetails.ReadOnly = true;
         this.dataGridViewDevDetails.RowHeadersVisible = false;
         dataGridViewCellStyle6.ForeColor = System.Drawing.Color.Black;
         this.dataGridViewDevDetails.RowsDefaultCellStyle = dataGridViewCellStyle6;
         this.dataGridViewDevDetails.RowTemplate.Height = 24;
         this.dataGridViewDevDetails.Size = new System.Drawing.Size(348, 570);
         this.dataGridViewDevDetails.TabIndex = 9;
         // 
         // dataGridViewDevelopment
         // 
         this.dataGridViewDevelopment.AllowUserToAddRows = false;
         this.dataGridViewDevelopment.AllowUserToDeleteRows = false;
         this.dataGridViewDevelopment.AllowUserToResizeRows = false;
         dataGridViewCellStyle7.BackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle7.ForeColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle7.SelectionBackColor = System.Drawing.SystemColors.Control;
         dataGridViewCellStyle7.SelectionForeColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevelopment.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle7;
         this.dataGridViewDevelopment.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
         this.dataGridViewDevelopment.BackgroundColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevelopment.BorderStyle = System.Windows.Forms.BorderStyle.None;
         this.dataGridViewDevelopment.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
         this.dataGridViewDevelopment.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
         this.dataGridViewDevelopment.Dock = System.Windows.Forms.DockStyle.Right;
         this.dataGridViewDevelopment.GridColor = System.Drawing.SystemColors.Control;
         this.dataGridViewDevelopment.Location = new System.Drawing.Point(387, 3);
         this.dataGridViewDevelopment.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
         this.dataGridViewDevelopment.Name = "dataGridViewDevelopment";
         this.dataGridViewDevelopment.ReadOnly = true;
         this.dataGridViewDevelopment.RowHeadersVisible = false;
         this.dataGridViewDevelopment.RowTemplate.Height = 24;
         this.dataGridViewDevelopment.Size = new System.Drawing.Size(1183, 570);
         this.dataGridViewDevelopment.TabIndex = 8;
         this.dataGridViewDevelopment.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewDevelopment_CellContentClick);
         this.dataGridViewDevelopment.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dataGridViewDevelopment_CellPainting);
         this.dataGridViewDevelopment.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dataGridViewDevelopment_DataBindingComplete);
         // 
         // buttonAdd
         // 
         this.buttonAdd.Location = new System.Drawing.Point(37, 524);
         this.buttonAdd.Name = "buttonAdd";
         this.buttonAdd.Size = new System.Drawing.Size(75, 23);
         this.buttonAdd.TabIndex = 2;
         this.buttonAdd.Text = "button1";
         this.buttonAdd.UseVisualStyleBackColor = true;
         this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
         // 
         // groupBoxAuthCode
         // 
         this.groupBoxAuthCode.Controls.Add(this.labelAuthorisationCode);
         this.groupBoxAuthCode.Controls.Add(this.textBoxInstallationCode);
         this.groupBoxAuthCode.Controls.Add(this.labelInstallationCode);
         this.groupBoxAuthCode.Controls.Add(this.textBoxAuthorisationCode);
         this.groupBoxAuthCode.Controls.Add(this.buttonAuthApply);
         this.groupBoxAuthCode.Location = new System.Drawing.Point(10, 12);
         this.groupBoxAuthCode.Name = "groupBoxAuthCode";
         this.groupBoxAuthCode.Size = new System.Drawing.Size(810, 126);
         this.groupBoxAuthCode.TabIndex = 17;
         this.groupBoxAuthCode.TabStop = false;
         this.groupBoxAuthCode.Text = "Authorisation";
         // 
         // labelAuthorisationCode
         // 
         this.labelAuthorisationCode.AutoSize = true;
         this.labelAuthorisationCode.Location = new System.Drawing.Point(15, 89);
         this.labelAuthorisationCode.Name = "labelAuthorisationCode";
         this.labelAuthorisationCode.Size = new System.Drawing.Size(128, 17);
         this.labelAuthorisationCode.TabIndex = 3;
         this.labelAuthorisationCode.Text = "Authorisation Code";
         // 
         // textBoxInstallationCode
         // 
         this.textBoxInstallationCode.Location = new System.Drawing.Point(149, 37);
         this.textBoxInstallationCode.Name = "textBoxInstallationCode";
         this.textBoxInstallationCode.ReadOnly = true;
         this.textBoxInstallationCode.Size = new System.Drawing.Size(521, 22);
         this.textBoxInstallationCode.TabIndex = 1;
         // 
         // labelInstallationCode
         // 
         this.labelInstallationCode.AutoSize = true;
         this.labelInstallationCode.Location = new System.Drawing.Point(15, 40);
         this.labelInstallationCode.Name = "labelInstallationCode";
         this.labelInstallationCode.Size = new System.Drawing.Size(112, 17);
         this.labelInstallationCode.TabIndex = 2;
         this.labelInstallationCode.Text = "Installation Code";
         // 
         // textBoxAuthorisationCode
         // 
         this.textBoxAuthorisationCode.Location = new System.Drawing.Point(149, 89);
         this.textBoxAuthorisationCode.Name = "textBoxAuthorisationCode";
         this.textBoxAuthorisationCode.Size = new System.Drawing.Size(521, 22);
         this.textBoxAuthorisationCode.TabIndex = 4;
         // 
         // buttonAuthApply
         // 
         this.buttonAuthApply.Location = new System.Drawing.Point(708, 84);
         this.buttonAuthApply.Name = "buttonAuthApply";
         this.buttonAuthApply.Size = new System.Drawing.Size(96, 33);
         this.buttonAuthApply.TabIndex = 11;
         this.buttonAuthApply.Text = "Apply";
         this.buttonAuthApply.UseVisualStyleBackColor = true;
         this.buttonAuthApply.Click += new System.EventHandler(this.buttonAuthApply_Click);
         // 
         // labelSuperDateUser
         // 
         this.labelSuperDateUser.AutoSize = true;
         this.labelSuperDateUser.Location = new System.Drawing.Point(106, 69);
         this.labelSuperDateUser.Name = "labelSuperDateUser";
         this.labelSuperDateUser.Size = new System.Drawing.Size(66, 17);
         this.labelSuperDateUser.TabIndex = 4;
         this.labelSuperDateUser.Text = "01-01-01";
         // 
         // labelSuperVersionUser
         // 
         this.labelSuperVersionUser.AutoSize = true;
         this.labelSuperVersionUser.Location = new System.Drawing.Point(106, 40);
         this.labelSuperVersionUser.Name = "labelSuperVersionUser";
         this.labelSuperVersionUser.Size = new System.Drawing.Size(40, 17);
         this.labelSuperVersionUser.TabIndex = 3;
         this.labelSuperVersionUser.Text = "0.0.0";
         // 
         // labelSuperDate
         // 
         this.labelSuperDate.AutoSize = true;
         this.labelSuperDate.Location = new System.Drawing.Point(19, 69);
         this.labelSuperDate.Name = "labelSuperDate";
         this.labelSuperDate.Size = new System.Drawing.Size(42, 17);
         this.labelSuperDate.TabIndex = 2;
         this.labelSuperDate.Text = "Date:";
         // 
         // labelSuperVersion
         // 
         this.labelSuperVersion.AutoSize = true;
         this.labelSuperVersion.Location = new System.Drawing.Point(19, 40);
         this.labelSuperVersion.Name = "labelSuperVersion";
         this.labelSuperVersion.Size = new System.Drawing.Size(60, 17);
         this.labelSuperVersion.TabIndex = 1;
         this.labelSuperVersion.Text = "Version:";
         // 
         // groupBoxSuperPackageControls
         // 
         this.groupBoxSuperPackageControls.Controls.Add(this.labelSuperDateUser);
         this.groupBoxSuperPackageControls.Controls.Add(this.labelSuperVersionUser);
         this.groupBoxSuperPackageControls.Controls.Add(this.labelSuperDate);
         this.groupBoxSuperPackageControls.Controls.Add(this.labelSuperVersion);
         this.groupBoxSuperPackageControls.Controls.Add(this.buttonUpdateLibrary);
         this.groupBoxSuperPackageControls.Location = new System.Drawing.Point(836, 14);
         this.groupBoxSuperPackageControls.Name = "groupBoxSuperPackageControls";
         this.groupBoxSuperPackageControls.Size = new System.Drawing.Size(403, 124);
         this.groupBoxSuperPackageControls.TabIndex = 16;
         this.groupBoxSuperPackageControls.TabStop = false;
         this.groupBoxSuperPackageControls.Text = "Super Package Control";
         // 
         // buttonUpdateLibrary
         // 
         this.buttonUpdateLibrary.Location = new System.Drawing.Point(301, 82);
         this.buttonUpdateLibrary.Name = "buttonUpdateLibrary";
         this.buttonUpdateLibrary.Size = new System.Drawing.Size(96, 33);
         this.buttonUpdateLibrary.TabIndex = 0;
         this.buttonUpdateLibrary.Text = "Update";
         this.buttonUpdateLibrary.UseVisualStyleBackColor = true;
         this.buttonUpdateLibrary.Click += new System.EventHandler(this.buttonUpdateLibrary_Click);
         // 
         // buttonRemove
         // 
         this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonRemove.Location = new System.Drawing.Point(1484, 21);
         this.buttonRemove.Name = "buttonRemove";
         this.buttonRemove.Size = new System.Drawing.Size(98, 36);
         this.buttonRemove.TabIndex = 15;
         this.buttonRemove.Text = "Remove";
         this.buttonRemove.UseVisualStyleBackColor = true;
         // 
         // buttonInstall
         // 
         this.buttonInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
         this.buttonInstall.Location = new System.Drawing.Point(1322, 21);
         this.buttonInstall.Name = "buttonInstall";
         this.buttonInstall.Size = new System.Drawing.Size(156, 36);
         this.buttonInstall.TabIndex = 14;
         this.buttonInstall.Text = "Install";
         this.buttonInstall.UseVisualStyleBackColor = true;
         this.buttonInstall.Click += new System.EventHandler(this.buttonInstall_Click);
         // 
         // panelBottom
         // 
         this.panelBottom.Controls.Add(this.buttonRemove);
         this.panelBottom.Controls.Add(this.buttonInstall);
         this.panelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
         this.panelBottom.Location = new System.Drawing.Point(0, 778);
         this.panelBottom.Name = "panelBottom";
         this.panelBottom.Size = new System.Drawing.Size(1602, 69);
         this.panelBottom.TabIndex = 19;
         // 
         // panelTop
         // 
         this.panelTop.Controls.Add(this.groupBoxSuperPackageControls);
         this.panelTop.Controls.Add(this.groupBoxAuthCode);
         this.panelTop.Dock = System.Windows.Forms.DockStyle.Top;
         this.panelTop.Location = new System.Drawing.Point(0, 0);
         this.panelTop.Name = "panelTop";
         this.panelTop.Size = new System.Drawing.Size(1602, 148);
         this.panelTop.TabIndex = 20;
         // 
         // panelCentre
         // 
         this.panelCentre.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.panelCentre.Controls.Add(this.tabControl1);
         this.panelCentre.Dock = System.Windows.Forms.DockStyle.Fill;
         this.panelCentre.Location = new System.Drawing.Point(0, 148);
         this.panelCentre.Name = "panelCentre";
         this.panelCentre.Size = new System.Drawing.Size(1602, 630);
         this.panelCentre.TabIndex = 9;
         // 
         // FormPackageLibrary
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.ClientSize = new System.Drawing.Size(1602, 847);
         this.Controls.Add(this.panelCentre);
         this.Controls.Add(this.panelTop);
         this.Controls.Add(this.panelBottom);
         this.Name = "FormPackageLibrary";
         this.Text = "FormPackageLibrary";
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewMiscellaneous)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewFunctionality)).EndInit();
         this.tabPageFuncitonality.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDomestic)).EndInit();
         this.tabPageGlobal.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewGlobal)).EndInit();
         this.tabPageDomestic.ResumeLayout(false);
         this.tabControl1.ResumeLayout(false);
         this.tabPageMiscellaneous.ResumeLayout(false);
         this.tabPageDevelopment.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevDetails)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDevelopment)).EndInit();
         this.groupBoxAuthCode.ResumeLayout(false);
         this.groupBoxAuthCode.PerformLayout();
         this.groupBoxSuperPackageControls.ResumeLayout(false);
         this.groupBoxSuperPackageControls.PerformLayout();
         this.panelBottom.ResumeLayout(false);
         this.panelTop.ResumeLayout(false);
         this.panelCentre.ResumeLayout(false);
         this.ResumeLayout(false);

      }
   }
}
