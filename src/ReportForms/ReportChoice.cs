/*
 * A dialog for picking one report from the list items it receives. After the form closes, the
 * caller reads the chosen item's Tag through SelectedReportName. OK is enabled only while an item
 * is selected, and OK or a double-click closes the form only when exactly one item is selected.
 * Cancel clears the selection first, so SelectedReportName then yields an empty string; that is
 * how a caller can tell a cancel apart from a choice. Captions come from resources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using MinoTia.aFine.Editors.Properties;

namespace MinoTia.aFine.Editors.ReportForms
{
    public partial class ReportChoice : Form
    {
        #region Constructor
        public ReportChoice(List<ListViewItem> items)
        {
            InitializeComponent();
            LocalizeControls();
            // Shows exactly the given items, in list order.
            _listViewReports.Items.Clear();
            foreach (ListViewItem item in items)
            {
                _listViewReports.Items.Add(item);
            }
        }
        #endregion

        #region Properties

        public string SelectedReportName
        {
            get
            {
                // Yields an empty string when nothing is selected or the item has no Tag.
                // Otherwise the name is the Tag's text, not the item's caption.
                if (_listViewReports.SelectedItems == null ||
                    _listViewReports.SelectedItems.Count != 1 ||
                    _listViewReports.SelectedItems[0].Tag == null)
                    return string.Empty;

                return _listViewReports.SelectedItems[0].Tag.ToString();
            }
        }

        #endregion

        #region Event Handling

        private void ReportChoice_Load(object sender, EventArgs e)
        {
            btnOk.Enabled = false;
            // Handlers are attached on Load rather than in the designer file.
            _listViewReports.MouseDoubleClick += listViewReports_MouseDoubleClick;
            _listViewReports.SelectedIndexChanged += listViewReports_SelectedIndexChanged;
            _listViewReports.View = View.Details;
            // Keeps the single column 5 pixels narrower than the list, so a 350-pixel list gets a
            // 345-pixel column.
            _listViewReports.Columns[0].Width = _listViewReports.Width - 5;
            Resize += ReportChoice_Resize;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            OnOkClick();
        }


        private void OnOkClick()
        {
            // With no single selection the dialog stays open; the selection is what the caller
            // reads afterwards.
            if (_listViewReports.SelectedItems == null || _listViewReports.SelectedItems.Count != 1)
                return;
            Close();
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Clearing the selection makes SelectedReportName return an empty string after Cancel.
            if (_listViewReports.SelectedItems != null)
                _listViewReports.SelectedItems.Clear();
            Close();
        }


        private void ReportChoice_Resize(object sender, EventArgs e)
        {
            _listViewReports.Columns[0].Width = _listViewReports.Width - 5;
        }


        private void listViewReports_SelectedIndexChanged(object sender, EventArgs e)
        {
            // MultiSelect is off, so the count is only ever 0 or 1.
            if (_listViewReports.SelectedItems.Count != 0)
                btnOk.Enabled = true;
            else
                btnOk.Enabled = false;
        }


        private void listViewReports_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            OnOkClick();
        }

        #endregion

        private void LocalizeControls()
        {
            Text = Resources.IDS_ChooseReport;
            reportName.Text = Resources.IDS_AvailableReports;
            btnCancel.Text = Resources.IDS_Cancel;
            btnOk.Text = Resources.IDS_OK;
        }
    }
}
