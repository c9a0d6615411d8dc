// Stand-in for the Eto.Forms platform on Mono's Windows Forms: the menu bar and the tool bar.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class MenuBarHandler : WidgetHandler<swf.MenuStrip, MenuBar, MenuBar.ICallback>, MenuBar.IHandler
    {
        protected override swf.MenuStrip CreateControl() => new swf.MenuStrip();

        public void AddMenu(int index, MenuItem item) => Control.Items.Insert(index, (swf.ToolStripItem)item.ControlObject);
        public void RemoveMenu(MenuItem item) => Control.Items.Remove((swf.ToolStripItem)item.ControlObject);
        public void Clear() => Control.Items.Clear();

        // Quit and About stand at the end of the menu bar.
        public void SetQuitItem(MenuItem item) => Control.Items.Add((swf.ToolStripItem)item.ControlObject);
        public void SetAboutItem(MenuItem item) => Control.Items.Add((swf.ToolStripItem)item.ControlObject);
        public void CreateSystemMenu() { }
        public void CreateLegacySystemMenu() { }
        public IEnumerable<Command> GetSystemCommands() => Enumerable.Empty<Command>();
        public ButtonMenuItem ApplicationMenu => null;
        public ButtonMenuItem HelpMenu => null;
    }

    public abstract class MenuItemHandler<TWidget, TCallback> : WidgetHandler<swf.ToolStripMenuItem, TWidget, TCallback>
        where TWidget : MenuItem
        where TCallback : MenuItem.ICallback
    {
        Keys shortcut;

        protected override swf.ToolStripMenuItem CreateControl()
        {
            var item = new swf.ToolStripMenuItem();
            item.Click += (sender, e) => OnClick();
            return item;
        }

        protected virtual void OnClick() => Callback.OnClick(Widget, EventArgs.Empty);

        /// <summary>
        /// Every event id is ignored, so a menu item raises no event other than Click here, whereas
        /// Eto wires the events its handlers are asked to attach.
        /// </summary>
        public override void AttachEvent(string id) { }
        public void CreateFromCommand(Command command) { }
        public string Text { get { return Control.Text; } set { Control.Text = value; } }
        public string ToolTip { get { return Control.ToolTipText; } set { Control.ToolTipText = value; } }
        public bool Enabled { get { return Control.Enabled; } set { Control.Enabled = value; } }
        public bool Visible { get { return Control.Visible; } set { Control.Visible = value; } }

        public Keys Shortcut
        {
            get { return shortcut; }
            set { shortcut = value; Control.ShortcutKeys = Platform.ToNative(value); }
        }
    }

    public class ButtonMenuItemHandler : MenuItemHandler<ButtonMenuItem, ButtonMenuItem.ICallback>, ButtonMenuItem.IHandler
    {
        /// <summary>
        /// The image is stored but never set on the menu item, unlike Eto, which shows it beside
        /// the text.
        /// </summary>
        public Image Image { get; set; }
        public void AddMenu(int index, MenuItem item) => Control.DropDownItems.Insert(index, (swf.ToolStripItem)item.ControlObject);
        public void RemoveMenu(MenuItem item) => Control.DropDownItems.Remove((swf.ToolStripItem)item.ControlObject);
        public void Clear() => Control.DropDownItems.Clear();
    }

    /// <summary>
    /// Items made with the same controller form one group: checking one unchecks the others.
    /// </summary>
    public class RadioMenuItemHandler : MenuItemHandler<RadioMenuItem, RadioMenuItem.ICallback>, RadioMenuItem.IHandler
    {
        List<RadioMenuItemHandler> group;

        public RadioMenuItemHandler()
        {
            group = new List<RadioMenuItemHandler> { this };
        }

        public void Create(RadioMenuItem controller)
        {
            var first = controller?.Handler as RadioMenuItemHandler;
            if (first == null) return;
            group = first.group;
            group.Add(this);
        }

        public bool Checked
        {
            get { return Control.Checked; }
            set
            {
                if (Control.Checked == value) return;
                Control.Checked = value;
                if (value)
                {
                    foreach (var other in group.Where(other => other != this)) other.Checked = false;
                }
                Callback.OnCheckedChanged(Widget, EventArgs.Empty);
            }
        }

        protected override void OnClick()
        {
            Checked = true;
            base.OnClick();
        }
    }

    public class ToolBarHandler : WidgetHandler<swf.ToolStrip, ToolBar, ToolBar.ICallback>, ToolBar.IHandler
    {
        protected override swf.ToolStrip CreateControl() => new swf.ToolStrip();

        public void AddButton(ToolItem button, int index) => Control.Items.Insert(index, (swf.ToolStripItem)button.ControlObject);
        public void RemoveButton(ToolItem button, int index) => Control.Items.Remove((swf.ToolStripItem)button.ControlObject);
        public void Clear() => Control.Items.Clear();
        /// <summary>
        /// TextAlign and Dock are stored only: the bar always docks at the top of the form and puts
        /// each text to the right of its image, whatever these say.
        /// </summary>
        public ToolBarTextAlign TextAlign { get; set; }
        public ToolBarDock Dock { get; set; }
    }

    public class ButtonToolItemHandler : WidgetHandler<swf.ToolStripButton, ButtonToolItem, Widget.ICallback>, ButtonToolItem.IHandler
    {
        Image image;

        protected override swf.ToolStripButton CreateControl()
        {
            var button = new swf.ToolStripButton { TextImageRelation = swf.TextImageRelation.ImageBeforeText };
            button.Click += (sender, e) => Widget.OnClick(EventArgs.Empty);
            return button;
        }

        public override void AttachEvent(string id) { }
        public void CreateFromCommand(Command command) { }

        public Image Image
        {
            get { return image; }
            set { image = value; Control.Image = (sd.Image)value?.ControlObject; }
        }

        public string Text { get { return Control.Text; } set { Control.Text = value; } }
        public string ToolTip { get { return Control.ToolTipText; } set { Control.ToolTipText = value; } }
        public bool Enabled { get { return Control.Enabled; } set { Control.Enabled = value; } }
        public bool Visible { get { return Control.Visible; } set { Control.Visible = value; } }
        public void OnLoad(EventArgs e) { }
        public void OnPreLoad(EventArgs e) { }
        public void OnUnLoad(EventArgs e) { }
    }
}
