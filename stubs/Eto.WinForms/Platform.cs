// Stand-in for the Eto.Forms platform on Mono's Windows Forms. No Eto platform package is served
// here, so this hands each Eto widget that the programmer creates on to the matching
// System.Windows.Forms control. Members that no job calls are plain or throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class Platform : Eto.Platform
    {
        public override string ID => "WinForms";

        /// <summary>
        /// Only the handler types registered below exist on this platform, far fewer than
        /// Eto.WinForms provides; any other Eto widget finds no handler here.
        /// </summary>
        public Platform()
        {
            Add<Application.IHandler>(() => new ApplicationHandler());
            Add<Form.IHandler>(() => new FormHandler());
            Add<Panel.IHandler>(() => new PanelHandler());
            Add<TableLayout.IHandler>(() => new TableLayoutHandler());
            Add<Label.IHandler>(() => new LabelHandler());
            Add<Button.IHandler>(() => new ButtonHandler());
            Add<Drawable.IHandler>(() => new DrawableHandler());
            Add<Bitmap.IHandler>(() => new BitmapHandler());
            Add<SolidBrush.IHandler>(() => new SolidBrushHandler());
            Add<MenuBar.IHandler>(() => new MenuBarHandler());
            Add<ButtonMenuItem.IHandler>(() => new ButtonMenuItemHandler());
            Add<RadioMenuItem.IHandler>(() => new RadioMenuItemHandler());
            Add<ToolBar.IHandler>(() => new ToolBarHandler());
            Add<ButtonToolItem.IHandler>(() => new ButtonToolItemHandler());
            Add<MessageBox.IHandler>(() => new MessageBoxHandler());
            Add<AboutDialog.IHandler>(() => new AboutDialogHandler());
            Add<RadioButton.IHandler>(() => new RadioButtonHandler());
            Add<TextBox.IHandler>(() => new TextBoxHandler());
            Add<Slider.IHandler>(() => new SliderHandler());
            Add<Stepper.IHandler>(() => new StepperHandler());
            Add<OpenFileDialog.IHandler>(() => new OpenFileDialogHandler());
            Add<SaveFileDialog.IHandler>(() => new SaveFileDialogHandler());
        }

        internal static swf.Control Native(Control control) => control?.ControlObject as swf.Control;

        internal static swf.Keys ToNative(Keys keys)
        {
            var result = swf.Keys.None;
            if (keys.HasFlag(Keys.Control)) result |= swf.Keys.Control;
            if (keys.HasFlag(Keys.Shift)) result |= swf.Keys.Shift;
            if (keys.HasFlag(Keys.Alt)) result |= swf.Keys.Alt;
            swf.Keys key;
            // The key is matched by its enum name, so an Eto key whose name has no Windows Forms
            // counterpart yields a shortcut of modifiers alone; for Control plus O the mask leaves
            // O, parsed as Keys.O.
            if (Enum.TryParse((keys & Keys.KeyMask).ToString(), out key)) result |= key;
            return result;
        }

        internal static sd.Color ToNative(Color color) => sd.Color.FromArgb(color.ToArgb());
    }

    public class ApplicationHandler : WidgetHandler<object, Application, Application.ICallback>, Application.IHandler
    {
        swf.Control invoker;

        public ApplicationHandler()
        {
            invoker = new swf.Control();
            invoker.CreateControl();
        }

        public override void AttachEvent(string id) { }

        public void Run()
        {
            // An exception out of an event handler is reported, and the program goes on.
            swf.Application.ThreadException += (sender, e) =>
            {
                Console.Error.WriteLine(e.Exception);
                Callback.OnUnhandledException(Widget, new UnhandledExceptionEventArgs(e.Exception, false));
            };
            Callback.OnInitialized(Widget, EventArgs.Empty);
            swf.Application.Run(Platform.Native(Widget.MainForm) as swf.Form);
        }

        public void Quit() => swf.Application.Exit();

        public void Invoke(Action action)
        {
            if (invoker.InvokeRequired) invoker.Invoke(action);
            else action();
        }

        public void AsyncInvoke(Action action) => invoker.BeginInvoke(action);

        public Keys CommonModifier => Keys.Control;
        public Keys AlternateModifier => Keys.Alt;
        public bool QuitIsSupported => true;
        /// <summary>
        /// IsActive is always true, unlike Eto, which reports whether the application has focus.
        /// </summary>
        public bool IsActive => true;
        public string BadgeLabel { get; set; }
        public Theme Theme { get; set; }
        public void Attach(object context) { }
        public void OnMainFormChanged() { }
        /// <summary>
        /// Opening a URL and restarting throw NotSupportedException, where Eto launches the browser
        /// or restarts the program.
        /// </summary>
        public void Open(string url) => throw new NotSupportedException();
        public void Restart() => throw new NotSupportedException();
        public void RunIteration() => swf.Application.DoEvents();
    }

    /// <summary>
    /// The members every control shares, handed on to the Windows Forms control.
    /// </summary>
    public abstract class ControlHandler<TControl, TWidget, TCallback> : WidgetHandler<TControl, TWidget, TCallback>, Control.IHandler
        where TControl : swf.Control
        where TWidget : Control
        where TCallback : Control.ICallback
    {
        /// <summary>
        /// Every event id is ignored, so only events wired in a CreateControl, such as Click, Paint
        /// and ValueChanged, are raised; Eto events like TextChanged, SizeChanged or MouseDown
        /// never fire here.
        /// </summary>
        public override void AttachEvent(string id) { }

        public Size Size
        {
            get { return new Size(Width, Height); }
            set { Width = value.Width; Height = value.Height; }
        }

        public virtual int Width
        {
            get { return Control.Width; }
            set
            {
                // A negative size is ignored, so setting -1, which in Eto restores automatic
                // sizing, leaves an earlier fixed size in place.
                if (value < 0) return;
                FixSize();
                Control.Width = value;
            }
        }

        public virtual int Height
        {
            get { return Control.Height; }
            set
            {
                if (value < 0) return;
                FixSize();
                Control.Height = value;
            }
        }

        // A control sized by the code keeps that size; its other side keeps the preferred one.
        void FixSize()
        {
            if (!Control.AutoSize) return;
            var preferred = Control.PreferredSize;
            Control.AutoSize = false;
            Control.Size = preferred;
        }

        public bool Enabled { get { return Control.Enabled; } set { Control.Enabled = value; } }
        public bool Visible { get { return Control.Visible; } set { Control.Visible = value; } }
        /// <summary>
        /// BackgroundColor, ToolTip, Cursor, AllowDrop and ContextMenu are stored only and never
        /// reach the Windows Forms control, unlike Eto.
        /// </summary>
        public Color BackgroundColor { get; set; }
        public bool HasFocus => Control.Focused;
        public Point Location => new Point(Control.Left, Control.Top);
        public string ToolTip { get; set; }
        public Cursor Cursor { get; set; }
        public int TabIndex { get { return Control.TabIndex; } set { Control.TabIndex = value; } }
        public bool TabStop { get { return Control.TabStop; } set { Control.TabStop = value; } }
        public bool AllowDrop { get; set; }
        public bool IsMouseCaptured => false;
        public ContextMenu ContextMenu { get; set; }
        public IEnumerable<string> SupportedPlatformCommands => Enumerable.Empty<string>();
        public virtual IEnumerable<Control> VisualControls => Enumerable.Empty<Control>();

        public void Invalidate(bool invalidateChildren) => Control.Invalidate(invalidateChildren);
        public void Invalidate(Rectangle rect, bool invalidateChildren) =>
            Control.Invalidate(new sd.Rectangle(rect.X, rect.Y, rect.Width, rect.Height), invalidateChildren);
        public void SuspendLayout() => Control.SuspendLayout();
        public void ResumeLayout() => Control.ResumeLayout();
        public void Focus() => Control.Focus();
        public void UpdateLayout() => Control.PerformLayout();
        public virtual void OnPreLoad(EventArgs e) { }
        public virtual void OnLoad(EventArgs e) { }
        public virtual void OnLoadComplete(EventArgs e) { }
        public virtual void OnUnLoad(EventArgs e) { }
        public void SetParent(Container oldParent, Container newParent) { }
        public void MapPlatformCommand(string systemCommand, Command command) { }
        public SizeF GetPreferredSize(SizeF availableSize)
        {
            var size = Control.GetPreferredSize(new sd.Size((int)availableSize.Width, (int)availableSize.Height));
            return new SizeF(size.Width, size.Height);
        }
        public Window GetNativeParentWindow() => null;
        public PointF PointFromScreen(PointF point) => throw new NotSupportedException();
        public PointF PointToScreen(PointF point) => throw new NotSupportedException();
        public void DoDragDrop(DataObject data, DragEffects allowedEffects, Image image, PointF cursorOffset) => throw new NotSupportedException();
        public bool CaptureMouse() => false;
        public void ReleaseMouseCapture() { }
        public void AddGesture(Gesture item) => throw new NotSupportedException();
        public void ClearGestures() { }
        public void RemoveGesture(Gesture item) { }
    }

    /// <summary>
    /// A container showing one Eto control as its content.
    /// </summary>
    public abstract class PanelHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>, Panel.IHandler
        where TControl : swf.Control
        where TWidget : Panel
        where TCallback : Panel.ICallback
    {
        Control content;

        protected virtual swf.Control Host => Control;

        public Control Content
        {
            get { return content; }
            set
            {
                content = value;
                Host.Controls.Clear();
                if (value != null) Host.Controls.Add(Platform.Native(value));
                Host.Invalidate(true);
            }
        }

        public Padding Padding
        {
            get { return new Padding(Host.Padding.Left, Host.Padding.Top, Host.Padding.Right, Host.Padding.Bottom); }
            set { Host.Padding = new swf.Padding(value.Left, value.Top, value.Right, value.Bottom); }
        }

        /// <summary>
        /// MinimumSize is stored only and never limits the panel, unlike Eto.
        /// </summary>
        public Size MinimumSize { get; set; }
        public Size ClientSize { get { return Size; } set { Size = value; } }
        public bool RecurseToChildren => true;
        public override IEnumerable<Control> VisualControls => content == null ? Enumerable.Empty<Control>() : new[] { content };
    }

    // A flow layout places its one child inside the padding.
    public class PanelHandler : PanelHandler<swf.FlowLayoutPanel, Panel, Panel.ICallback>
    {
        protected override swf.FlowLayoutPanel CreateControl() =>
            new swf.FlowLayoutPanel { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink };
    }

    public class FormHandler : PanelHandler<swf.Form, Form, Form.ICallback>, Form.IHandler
    {
        /// <summary>
        /// The content sits in a flow layout, so it keeps its own preferred size instead of
        /// stretching to fill the window as Eto content does.
        /// </summary>
        readonly swf.FlowLayoutPanel host = new swf.FlowLayoutPanel { Dock = swf.DockStyle.Fill, AutoScroll = true };
        MenuBar menu;
        ToolBar toolBar;

        protected override swf.Control Host => host;

        protected override swf.Form CreateControl()
        {
            var form = new swf.Form();
            form.Controls.Add(host);
            form.FormClosed += (sender, e) => Callback.OnClosed(Widget, EventArgs.Empty);
            return form;
        }

        public new Size ClientSize
        {
            get { return new Size(Control.ClientSize.Width, Control.ClientSize.Height); }
            set { Control.ClientSize = new sd.Size(value.Width, value.Height); }
        }

        public MenuBar Menu
        {
            get { return menu; }
            set { menu = value; Dock((swf.Control)value.ControlObject); }
        }

        public ToolBar ToolBar
        {
            get { return toolBar; }
            set { toolBar = value; Dock((swf.Control)value.ControlObject); }
        }

        // The content fills what the tool bar and, above it, the menu leave.
        void Dock(swf.Control bar)
        {
            bar.Dock = swf.DockStyle.Top;
            Control.Controls.Add(bar);
            host.BringToFront();
            (toolBar?.ControlObject as swf.Control)?.SendToBack();
            (menu?.ControlObject as swf.Control)?.SendToBack();
            if (bar is swf.MenuStrip strip) Control.MainMenuStrip = strip;
        }

        public string Title { get { return Control.Text; } set { Control.Text = value; } }
        public void Show() => Control.Show();
        public void Close() => Control.Close();
        public void BringToFront() => Control.BringToFront();
        public void SendToBack() => Control.SendToBack();
        /// <summary>
        /// SetOwner does nothing, and Location, Bounds, Opacity, Icon, the border and window-state
        /// flags, Topmost and AutoSize are stored only, so none of them changes the Windows Forms
        /// form, unlike Eto.
        /// </summary>
        public void SetOwner(Window owner) { }
        public bool ShowActivated { get; set; }
        public bool CanFocus { get; set; }
        public new Point Location { get; set; }
        public Rectangle Bounds { get; set; }
        public double Opacity { get; set; }
        public Screen Screen => throw new NotSupportedException();
        public Icon Icon { get; set; }
        public bool Resizable { get; set; }
        public bool Maximizable { get; set; }
        public bool Minimizable { get; set; }
        public bool Closeable { get; set; }
        public bool ShowInTaskbar { get; set; }
        public bool Topmost { get; set; }
        public WindowState WindowState { get; set; }
        public Rectangle RestoreBounds => Bounds;
        public WindowStyle WindowStyle { get; set; }
        public float LogicalPixelSize => 1;
        public bool MovableByWindowBackground { get; set; }
        public bool AutoSize { get; set; }
    }
}
