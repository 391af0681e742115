namespace MinoTia.aFine.Editors.ReportForms
{
    partial class RepViewer
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RepViewer));
            this.reportViewer1 = new Microsoft.Reporting.WinForms.ReportViewer();
            this.pDialog = new System.Windows.Forms.PrintDialog();
            this._toolStrip = new System.Windows.Forms.ToolStrip();
            this._tsbPrint = new System.Windows.Forms.ToolStripButton();
            this._toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // reportViewer1
            // 
            this.reportViewer1.AutoScroll = true;
            this.reportViewer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportViewer1.Location = new System.Drawing.Point(0, 0);
            this.reportViewer1.Name = "reportViewer1";
            this.reportViewer1.Size = new System.Drawing.Size(813, 714);
            this.reportViewer1.TabIndex = 1;
            // 
            // pDialog
            // 
            this.pDialog.UseEXDialog = true;
            // 
            // _toolStrip
            // 
            this._toolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._tsbPrint});
            this._toolStrip.Location = new System.Drawing.Point(670, 0);
            this._toolStrip.Name = "_toolStrip";
            this._toolStrip.Size = new System.Drawing.Size(813, 25);
            this._toolStrip.TabIndex = 2;
            this._toolStrip.Text = "toolStrip1";
            // 
            // _tsbPrint
            // 
            this._tsbPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._tsbPrint.Image = ((System.Drawing.Image)(resources.GetObject("_tsbPrint.Image")));
            this._tsbPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._tsbPrint.Name = "_tsbPrint";
            this._tsbPrint.Size = new System.Drawing.Size(36, 22);
            this._tsbPrint.Text = "Print";
            this._tsbPrint.Click += new System.EventHandler(this._tsbPrint_Click);
            // 
            // RepViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(813, 714);
            this.Controls.Add(this._toolStrip);
            this.Controls.Add(this.reportViewer1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "RepViewer";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.RepViewer_Load);
            this._toolStrip.ResumeLayout(false);
            this._toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        protected Microsoft.Reporting.WinForms.ReportViewer reportViewer1;
        private System.Windows.Forms.PrintDialog pDialog;
        private System.Windows.Forms.ToolStrip _toolStrip;
        private System.Windows.Forms.ToolStripButton _tsbPrint;
    }
}
