using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MinoTia.aFine.Editors;
using MinoTia.aFine.Example;
using MinoTia.DocumentManagement;
using Xunit;

namespace MinoTia.aFine.Editors.Tests
{
    /// <summary>The host's side of the tests: the example's samples and a viewer set up on them.</summary>
    public static class Host
    {
        public static string Sample(string name)
        {
            DirectoryInfo folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(folder.FullName, "example", "samples")))
                folder = folder.Parent;
            return Path.Combine(folder.FullName, "example", "samples", name);
        }

        public static string Discharge
        {
            get { return System.IO.File.ReadAllText(Sample("discharge.xml")); }
        }

        public static IFile File(string text)
        {
            return new MinoTia.DocumentManagement.File { Name = "discharge.dfm", Data = System.Text.Encoding.UTF8.GetBytes(text) };
        }

        public static FormularEditor Viewer(string template, IFile file, DMContext context = null)
        {
            FormularEditor viewer = new FormularEditor();
            viewer.Initialize(new Template(Sample(template)), file, context ?? new DMContext());
            return viewer;
        }

        /// <summary>The template packages expanded into the temporary folder and not yet released.</summary>
        public static int Expanded()
        {
            return Directory.GetDirectories(Path.GetTempPath(), "aFine.*").Length;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>The HTML a WebBrowser was given: Mono's browser keeps the stream and shows nothing.</summary>
        public static string Html(WebBrowser browser)
        {
            MemoryStream stream = Field<MemoryStream>(browser, "data");
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static string Text(Control parent, string name)
        {
            return parent.Controls.Find(name, true).Single().Text;
        }

        public static IEnumerable<T> All<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in All<T>(child))
                    yield return descendant;
            }
        }

        /// <summary>What a report viewer shows: the stand-in renders its report as text.</summary>
        public static string Page(Control parent)
        {
            return string.Join("\n", All<TextBox>(parent).Select(t => t.Text)).Replace("\r\n", "\n");
        }
    }

    /// <summary>
    /// Answers modal dialogs in order: each step waits for an open form that it matches, then acts
    /// on it. A form that no step expects is closed after a while, so a test cannot hang.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Queue<KeyValuePair<Func<Form, bool>, Action<Form>>> _steps = new Queue<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly Timer _timer = new Timer { Interval = 100 };
        private int _idleTicks;

        public Dialogs()
        {
            _timer.Tick += Tick;
            _timer.Start();
        }

        public Dialogs On<T>(Action<T> act, Func<T, bool> match = null) where T : Form
        {
            _steps.Enqueue(new KeyValuePair<Func<Form, bool>, Action<Form>>(f => f is T && (match == null || match((T)f)), f => act((T)f)));
            return this;
        }

        public Dialogs OnEditor(Action<Form> act)
        {
            return On(act, f => f.Name == "FormularEditorHost");
        }

        public static void Click(Form form, string button)
        {
            ((Button)form.Controls.Find(button, true).Single()).PerformClick();
        }

        public static void Edit(Form editor, string from, string to, string button = "OK")
        {
            Control text = editor.Controls.Find("Document", true).Single();
            text.Text = text.Text.Replace(from, to);
            Click(editor, button);
        }

        private void Tick(object sender, EventArgs e)
        {
            List<Form> open = Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList();
            Form form = _steps.Count == 0 ? null : open.FirstOrDefault(_steps.Peek().Key);
            if (form != null)
            {
                _idleTicks = 0;
                Action<Form> act = _steps.Dequeue().Value;
                // Acted on outside the tick, so a dialog that the action opens runs its own loop.
                form.BeginInvoke(act, form);
            }
            else if (++_idleTicks > 100)
            {
                open.ForEach(f => f.Close());
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
            Assert.Empty(_steps);
        }
    }
}
