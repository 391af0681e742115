// Stand-in for the form editor engine (MinoTia.aFine.MainEditor), which is not rebuilt: the
// document is edited as text, in a dialog for the plug-in and in a WPF control for the lite viewer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using MinoTia.aFine.MainEditor.Editor;
using MinoTia.aFine.Templates;
using MinoTia.DocumentManagement;
using MinoTia.HL7.CDA;
using MinoTia.Utilities;

namespace MinoTia.aFine.MainEditor.Editor
{
    public class ValidationItem
    {
        public ValidationItem(string message) { Message = message; }
        public string Message { get; private set; }
    }
}

namespace MinoTia.aFine.MainEditor
{
    public delegate void VoidDelegate();

    /// <summary>
    /// Edit shows the document in a modal dialog: OK keeps the edited text, Cancel the original,
    /// and Print keeps the edited text and asks for a print.
    /// </summary>
    public class FormularEditorHost : IDisposable
    {
        public RuntimeMode Mode { get; set; }
        public TemplatePackage TemplatePackage { get; set; }
        public DMContext Context { get; set; }
        public string Document { get; set; }
        public bool ShouldPrint { get; private set; }

        public void Edit()
        {
            using (Form dialog = new Form { Name = "FormularEditorHost", Text = "Formular", Size = new Size(800, 600), StartPosition = FormStartPosition.CenterScreen })
            {
                TextBox text = new TextBox { Name = "Document", Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Text = Document, ReadOnly = Mode == RuntimeMode.ReadOnly };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
                buttons.Controls.Add(new Button { Name = "OK", Text = "OK", DialogResult = DialogResult.OK });
                buttons.Controls.Add(new Button { Name = "Cancel", Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(new Button { Name = "Print", Text = "Print", DialogResult = DialogResult.Retry });
                dialog.Controls.Add(text);
                dialog.Controls.Add(buttons);
                DialogResult result = dialog.ShowDialog();
                if (result != DialogResult.Cancel)
                    Document = text.Text;
                ShouldPrint = result == DialogResult.Retry;
            }
        }

        public void CleanResources()
        {
            TemplatePackage = null;
            Context = null;
        }

        public void Dispose()
        {
            CleanResources();
        }
    }

    /// <summary>
    /// The lite editor: the document as text under an optional patient banner. A document is valid
    /// when it reads as a clinical document.
    /// </summary>
    public class FormularEditorLiteWindow : System.Windows.Controls.UserControl
    {
        private readonly System.Windows.Controls.TextBlock _banner = new System.Windows.Controls.TextBlock();
        private readonly System.Windows.Controls.TextBox _text = new System.Windows.Controls.TextBox { AcceptsReturn = true };
        private readonly List<ValidationItem> _validationResult = new List<ValidationItem>();

        public FormularEditorLiteWindow()
        {
            System.Windows.Controls.DockPanel panel = new System.Windows.Controls.DockPanel();
            System.Windows.Controls.DockPanel.SetDock(_banner, System.Windows.Controls.Dock.Top);
            panel.Children.Add(_banner);
            panel.Children.Add(_text);
            Content = panel;
        }

        public bool ShowPatientBanner { get; set; }
        public string Document { get; private set; }
        public List<ValidationItem> ValidationResult { get { return _validationResult; } }

        public void Initialize(DMContext context, ITemplate template)
        {
            _banner.Text = context.PatientGivenName + " " + context.PatientFamilyName;
        }

        public void Edit(string document)
        {
            _banner.Visibility = ShowPatientBanner ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            Document = document;
            _text.Text = document;
        }

        public bool ValidateFormular()
        {
            _validationResult.Clear();
            try
            {
                HL7Util.DeserializeString<ClinicalDocument>(_text.Text);
            }
            catch (InvalidOperationException ex)
            {
                _validationResult.Add(new ValidationItem(ex.Message));
            }
            return _validationResult.Count == 0;
        }

        public void SaveDocument()
        {
            Document = _text.Text;
        }

        public void Close()
        {
            Content = null;
        }
    }
}
