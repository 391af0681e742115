// Replacement for the Janus command bars (Janus.Windows.UI, Janus.Windows.UI.CommandBars), which no
// registry serves: command bars on Windows Forms tool strips. A bar's command takes what it leaves
// Default (text, image, Enabled, Visible) from the manager's command of the same key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Janus.Windows.UI
{
    public enum InheritableBoolean { Default, True, False }
}

namespace Janus.Windows.UI.CommandBars
{
    public enum CommandStyle { Images, Text, TextImage }

    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(UICommand command) { Command = command; }
        public UICommand Command { get; private set; }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class UICommand : Component
    {
        private InheritableBoolean _enabled;
        private InheritableBoolean _visible;

        public UICommand(string key)
        {
            Key = key;
            ImageIndex = -1;
        }

        public string Key { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string ToolTipText { get; set; }
        public int ImageIndex { get; set; }
        public int SelectedImageIndex { get; set; }
        public Shortcut Shortcut { get; set; }

        public InheritableBoolean Enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; Changed(this, EventArgs.Empty); } }
        }

        public InheritableBoolean Visible
        {
            get { return _visible; }
            set { if (_visible != value) { _visible = value; Changed(this, EventArgs.Empty); } }
        }

        public event CommandEventHandler Click;
        internal event EventHandler Changed = delegate { };

        internal void PerformClick()
        {
            if (Click != null)
                Click(this, new CommandEventArgs(this));
        }
    }

    public class UICommandCollection : List<UICommand>
    {
        public UICommand this[string key]
        {
            get { return Find(c => c.Key == key); }
        }
    }

    public class UICommandManager : Component, ISupportInitialize
    {
        private readonly UICommandCollection _commands = new UICommandCollection();
        private readonly List<UICommandBar> _commandBars = new List<UICommandBar>();

        public UICommandManager(IContainer container)
        {
            container.Add(this);
        }

        public UICommandCollection Commands { get { return _commands; } }
        public List<UICommandBar> CommandBars { get { return _commandBars; } }
        public UIRebar TopRebar { get; set; }
        public UIRebar BottomRebar { get; set; }
        public UIRebar LeftRebar { get; set; }
        public UIRebar RightRebar { get; set; }
        public Control ContainerControl { get; set; }
        public Guid Id { get; set; }
        public ImageList ImageList { get; set; }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UIRebar : Panel, ISupportInitialize
    {
        private readonly List<UICommandBar> _commandBars = new List<UICommandBar>();

        public UICommandManager CommandManager { get; set; }
        public List<UICommandBar> CommandBars { get { return _commandBars; } }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class UICommandBar : ToolStrip, ISupportInitialize
    {
        private readonly UICommandCollection _commands = new UICommandCollection();

        public UICommandManager CommandManager { get; set; }
        public UICommandCollection Commands { get { return _commands; } }
        public CommandStyle CommandsStyle { get; set; }
        public string Key { get; set; }
        public int RowIndex { get; set; }

        public void BeginInit() { }

        /// <summary>Adds a button for each command, kept up to date with it and the manager's command.</summary>
        public void EndInit()
        {
            foreach (UICommand command in _commands)
            {
                UICommand own = command;
                UICommand shared = CommandManager.Commands[own.Key] ?? own;
                ToolStripButton button = new ToolStripButton();
                button.DisplayStyle = CommandsStyle == CommandStyle.Images ? ToolStripItemDisplayStyle.Image
                    : CommandsStyle == CommandStyle.Text ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
                button.Text = own.Text ?? shared.Text;
                button.ToolTipText = own.ToolTipText ?? shared.ToolTipText;
                button.ImageIndex = own.ImageIndex >= 0 ? own.ImageIndex : shared.ImageIndex;
                EventHandler update = delegate
                {
                    button.Enabled = Inherit(own.Enabled, shared.Enabled);
                    button.Visible = Inherit(own.Visible, shared.Visible);
                };
                own.Changed += update;
                shared.Changed += update;
                update(null, null);
                button.Click += delegate { own.PerformClick(); };
                Items.Add(button);
            }
        }

        private static bool Inherit(InheritableBoolean own, InheritableBoolean shared)
        {
            return own != InheritableBoolean.Default ? own == InheritableBoolean.True : shared != InheritableBoolean.False;
        }
    }

    public class UIContextMenu : ContextMenuStrip
    {
        public new void Show()
        {
            Show(Cursor.Position);
        }
    }
}
