// Stand-in for the Eto.Forms platform on Mono's Windows Forms: layouts, labels, buttons and drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using sd = System.Drawing;
using swf = System.Windows.Forms;

namespace Eto.WinForms
{
    public class TableLayoutHandler : ControlHandler<swf.TableLayoutPanel, TableLayout, TableLayout.ICallback>, TableLayout.IHandler
    {
        readonly List<Control> controls = new List<Control>();
        bool[] columnScale = new bool[0];
        bool[] rowScale = new bool[0];
        Size spacing;

        protected override swf.TableLayoutPanel CreateControl() =>
            new swf.TableLayoutPanel { AutoSize = true, AutoSizeMode = swf.AutoSizeMode.GrowAndShrink };

        public void CreateControl(int columns, int rows)
        {
            Control.ColumnCount = columns;
            Control.RowCount = rows;
            for (int i = 0; i < columns; i++) Control.ColumnStyles.Add(new swf.ColumnStyle(swf.SizeType.AutoSize));
            for (int i = 0; i < rows; i++) Control.RowStyles.Add(new swf.RowStyle(swf.SizeType.AutoSize));
            columnScale = new bool[columns];
            rowScale = new bool[rows];
        }

        public void Add(Control control, int x, int y)
        {
            var old = Control.GetControlFromPosition(x, y);
            if (old != null) Control.Controls.Remove(old);
            if (control == null) return;
            var native = Platform.Native(control);
            // Spacing goes on each child as a right and bottom margin, so it also follows the last
            // column and row, whereas Eto puts spacing only between cells.
            native.Margin = new swf.Padding(0, 0, spacing.Width, spacing.Height);
            Control.Controls.Add(native, x, y);
            controls.Add(control);
        }

        public void Move(Control control, int x, int y) => Control.SetCellPosition(Platform.Native(control), new swf.TableLayoutPanelCellPosition(x, y));

        public void Remove(Control control)
        {
            Control.Controls.Remove(Platform.Native(control));
            controls.Remove(control);
        }

        public Size Spacing
        {
            get { return spacing; }
            set
            {
                spacing = value;
                foreach (swf.Control child in Control.Controls) child.Margin = new swf.Padding(0, 0, value.Width, value.Height);
            }
        }

        public Padding Padding
        {
            get { return new Padding(Control.Padding.Left, Control.Padding.Top, Control.Padding.Right, Control.Padding.Bottom); }
            set { Control.Padding = new swf.Padding(value.Left, value.Top, value.Right, value.Bottom); }
        }

        /// <summary>
        /// The scale flags are only stored: every column and row keeps its AutoSize style, so a
        /// scaled one never takes the spare space as it does in Eto.
        /// </summary>
        public bool GetColumnScale(int column) => columnScale[column];
        public void SetColumnScale(int column, bool scale) => columnScale[column] = scale;
        public bool GetRowScale(int row) => rowScale[row];
        public void SetRowScale(int row, bool scale) => rowScale[row] = scale;
        public void Update() => Control.PerformLayout();
        public Size ClientSize { get { return Size; } set { Size = value; } }
        public bool RecurseToChildren => true;
        public override IEnumerable<Control> VisualControls => controls;
    }

    public abstract class TextHandler<TControl, TWidget, TCallback> : ControlHandler<TControl, TWidget, TCallback>
        where TControl : swf.Control
        where TWidget : TextControl
        where TCallback : TextControl.ICallback
    {
        public string Text { get { return Control.Text; } set { Control.Text = value; } }
        /// <summary>
        /// TextColor and Font are stored but never reach the Windows Forms control, so text keeps
        /// the default look, unlike Eto, which applies both.
        /// </summary>
        public Color TextColor { get; set; }
        public Font Font { get; set; }
        public bool UseMnemonic { get; set; }
        public bool AlwaysShowMnemonic { get; set; }
    }

    public class LabelHandler : TextHandler<swf.Label, Label, Label.ICallback>, Label.IHandler
    {
        protected override swf.Label CreateControl() => new swf.Label { AutoSize = true };

        /// <summary>
        /// Alignment, wrap and trimming are stored only: the auto-sized label never wraps and keeps
        /// its default alignment, whereas Eto applies these settings.
        /// </summary>
        public TextAlignment TextAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public WrapMode Wrap { get; set; }
        public TextTrimming Trimming { get; set; }
    }

    public class ButtonHandler : TextHandler<swf.Button, Button, Button.ICallback>, Button.IHandler
    {
        protected override swf.Button CreateControl()
        {
            var button = new swf.Button { AutoSize = true };
            button.Click += (sender, e) => Callback.OnClick(Widget, EventArgs.Empty);
            return button;
        }

        /// <summary>
        /// Image, its position and MinimumSize are stored only, so the button shows its text alone,
        /// unlike Eto.
        /// </summary>
        public Image Image { get; set; }
        public ButtonImagePosition ImagePosition { get; set; }
        public bool ImageNextToText { get; set; }
        public Size MinimumSize { get; set; }
    }

    /// <summary>
    /// Buttons made with the same controller form one group: checking one unchecks the others. A
    /// click checks the button and runs its command; setting Checked from code does not.
    /// </summary>
    public class RadioButtonHandler : TextHandler<swf.RadioButton, RadioButton, RadioButton.ICallback>, RadioButton.IHandler
    {
        List<RadioButtonHandler> group;

        public RadioButtonHandler()
        {
            group = new List<RadioButtonHandler> { this };
        }

        protected override swf.RadioButton CreateControl()
        {
            var button = new swf.RadioButton { AutoSize = true, AutoCheck = false };
            button.Click += (sender, e) =>
            {
                Checked = true;
                Callback.OnClick(Widget, EventArgs.Empty);
            };
            return button;
        }

        public void Create(RadioButton controller)
        {
            var first = controller?.Handler as RadioButtonHandler;
            if (first == null) return;
            group = first.group;
            group.Add(this);
        }

        public bool Checked
        {
            get { return Control.Checked; }
            set
            {
                // Mono may check a clicked button itself, so the others are unchecked regardless.
                var changed = Control.Checked != value;
                Control.Checked = value;
                if (value)
                {
                    foreach (var other in group.Where(other => other != this)) other.Checked = false;
                }
                if (changed) Callback.OnCheckedChanged(Widget, EventArgs.Empty);
            }
        }
    }

    public class TextBoxHandler : TextHandler<swf.TextBox, TextBox, TextBox.ICallback>, TextBox.IHandler
    {
        protected override swf.TextBox CreateControl() => new swf.TextBox();

        public TextAlignment TextAlignment
        {
            get { return Control.TextAlign == swf.HorizontalAlignment.Center ? TextAlignment.Center : Control.TextAlign == swf.HorizontalAlignment.Right ? TextAlignment.Right : TextAlignment.Left; }
            set { Control.TextAlign = value == TextAlignment.Center ? swf.HorizontalAlignment.Center : value == TextAlignment.Right ? swf.HorizontalAlignment.Right : swf.HorizontalAlignment.Left; }
        }

        public bool ReadOnly { get { return Control.ReadOnly; } set { Control.ReadOnly = value; } }
        public int MaxLength { get { return Control.MaxLength; } set { Control.MaxLength = value; } }
        /// <summary>
        /// PlaceholderText, Selection, ShowBorder and the selection modes are stored only and
        /// change nothing on screen, unlike Eto.
        /// </summary>
        public string PlaceholderText { get; set; }
        public int CaretIndex { get { return Control.SelectionStart; } set { Control.SelectionStart = value; } }
        public Range<int> Selection { get; set; }
        public bool ShowBorder { get; set; }
        public AutoSelectMode AutoSelectMode { get; set; }
        public bool AlwaysShowSelection { get; set; }
        public void SelectAll() => Control.SelectAll();
        /// <summary>
        /// Throws NotSupportedException where Eto returns the index of the character at the point.
        /// </summary>
        public int GetCharacterIndex(PointF location) => throw new NotSupportedException();
    }

    /// <summary>
    /// Raises ValueChanged when the user moves it and when code sets a different value; values
    /// outside the range are clamped to it.
    /// </summary>
    public class SliderHandler : ControlHandler<swf.TrackBar, Slider, Slider.ICallback>, Slider.IHandler
    {
        protected override swf.TrackBar CreateControl()
        {
            var slider = new swf.TrackBar { TickStyle = swf.TickStyle.None };
            slider.ValueChanged += (sender, e) => Callback.OnValueChanged(Widget, EventArgs.Empty);
            return slider;
        }

        public int MinValue { get { return Control.Minimum; } set { Control.Minimum = value; } }
        public int MaxValue { get { return Control.Maximum; } set { Control.Maximum = value; } }
        public int Value { get { return Control.Value; } set { Control.Value = Math.Max(Control.Minimum, Math.Min(Control.Maximum, value)); } }
        public int TickFrequency { get { return Control.TickFrequency; } set { Control.TickFrequency = value; } }
        /// <summary>
        /// SnapToTick and Orientation are stored only; the track bar stays horizontal whatever
        /// Orientation says, unlike Eto.
        /// </summary>
        public bool SnapToTick { get; set; }
        public Orientation Orientation { get; set; }
    }

    /// <summary>
    /// Two arrow buttons, one above the other, raising Step up or down.
    /// </summary>
    public class StepperHandler : ControlHandler<swf.TableLayoutPanel, Stepper, Stepper.ICallback>, Stepper.IHandler
    {
        protected override swf.TableLayoutPanel CreateControl()
        {
            var panel = new swf.TableLayoutPanel { ColumnCount = 1, RowCount = 2, Size = new sd.Size(25, 45) };
            panel.ColumnStyles.Add(new swf.ColumnStyle(swf.SizeType.Percent, 100));
            panel.RowStyles.Add(new swf.RowStyle(swf.SizeType.Percent, 50));
            panel.RowStyles.Add(new swf.RowStyle(swf.SizeType.Percent, 50));
            panel.Controls.Add(Arrow("\u25B2", StepperDirection.Up), 0, 0);
            panel.Controls.Add(Arrow("\u25BC", StepperDirection.Down), 0, 1);
            return panel;
        }

        swf.Button Arrow(string text, StepperDirection direction)
        {
            var button = new swf.Button { Text = text, Dock = swf.DockStyle.Fill, Margin = new swf.Padding(0) };
            button.Click += (sender, e) => Callback.OnStep(Widget, new StepperEventArgs(direction));
            return button;
        }

        /// <summary>
        /// ValidDirection is stored only: both arrows stay enabled and raise Step, whereas Eto
        /// disables the arrows for directions that are not valid.
        /// </summary>
        public StepperValidDirections ValidDirection { get; set; }
    }

    public class DrawableHandler : PanelHandler<swf.Panel, Drawable, Drawable.ICallback>, Drawable.IHandler
    {
        protected override swf.Panel CreateControl()
        {
            var panel = new swf.Panel();
            panel.Paint += (sender, e) =>
            {
                var clip = e.ClipRectangle;
                using (var graphics = new Graphics(new GraphicsHandler(e.Graphics)))
                {
                    Callback.OnPaint(Widget, new PaintEventArgs(graphics, new RectangleF(clip.X, clip.Y, clip.Width, clip.Height)));
                }
            };
            return panel;
        }

        public void Create() { }
        public void Create(bool largeCanvas) { }
        /// <summary>
        /// The region is ignored and the whole panel is repainted, where Eto invalidates only that
        /// region.
        /// </summary>
        public void Update(Rectangle region) => Control.Invalidate();
        public bool CanFocus { get; set; }
        public bool SupportsCreateGraphics => false;
        public Graphics CreateGraphics() => throw new NotSupportedException();
        public void CancelTextComposition() { }
        public void CommitTextComposition() { }
    }

    public class SolidBrushHandler : SolidBrush.IHandler
    {
        public object Create(Color color) => new sd.SolidBrush(Platform.ToNative(color));
        public Color GetColor(SolidBrush widget) => Color.FromArgb(((sd.SolidBrush)widget.ControlObject).Color.ToArgb());
        public void SetColor(SolidBrush widget, Color color) => ((sd.SolidBrush)widget.ControlObject).Color = Platform.ToNative(color);
    }

    /// <summary>
    /// Paints on the System.Drawing graphics of a Windows Forms paint event; only fills are drawn.
    /// </summary>
    public class GraphicsHandler : WidgetHandler<sd.Graphics, Graphics, Widget.ICallback>, Graphics.IHandler
    {
        public GraphicsHandler(sd.Graphics graphics)
        {
            Control = graphics;
        }

        protected override bool DisposeControl => false;

        public void FillRectangle(Brush brush, float x, float y, float width, float height) =>
            Control.FillRectangle((sd.Brush)brush.ControlObject, x, y, width, height);

        public void Flush() => Control.Flush();
        public float PointsPerPixel => 1;
        public PixelOffsetMode PixelOffsetMode { get; set; }
        /// <summary>
        /// AntiAlias, PixelOffsetMode and ImageInterpolation are stored only and never set on the
        /// System.Drawing graphics, unlike Eto, which applies them.
        /// </summary>
        public bool AntiAlias { get; set; }
        public ImageInterpolation ImageInterpolation { get; set; }
        public bool IsRetained => false;
        public IMatrix CurrentTransform => throw new NotSupportedException();
        public RectangleF ClipBounds => new RectangleF(Control.ClipBounds.X, Control.ClipBounds.Y, Control.ClipBounds.Width, Control.ClipBounds.Height);
        public void CreateFromImage(Bitmap image) => throw new NotSupportedException();
        public void DrawLine(Pen pen, float startx, float starty, float endx, float endy) => throw new NotSupportedException();
        public void DrawLines(Pen pen, IEnumerable<PointF> points) => throw new NotSupportedException();
        public void DrawPolygon(Pen pen, IEnumerable<PointF> points) => throw new NotSupportedException();
        public void DrawRectangle(Pen pen, float x, float y, float width, float height) => throw new NotSupportedException();
        public void FillEllipse(Brush brush, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawEllipse(Pen pen, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) => throw new NotSupportedException();
        public void FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle) => throw new NotSupportedException();
        public void FillPath(Brush brush, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawPath(Pen pen, IGraphicsPath path) => throw new NotSupportedException();
        public void DrawImage(Image image, float x, float y) => throw new NotSupportedException();
        public void DrawImage(Image image, float x, float y, float width, float height) => throw new NotSupportedException();
        public void DrawImage(Image image, RectangleF source, RectangleF destination) => throw new NotSupportedException();
        public void DrawText(Font font, Brush brush, float x, float y, string text) => throw new NotSupportedException();
        public void DrawText(FormattedText formattedText, PointF location) => throw new NotSupportedException();
        public SizeF MeasureString(Font font, string text) => throw new NotSupportedException();
        public void TranslateTransform(float offsetX, float offsetY) => throw new NotSupportedException();
        public void RotateTransform(float angle) => throw new NotSupportedException();
        public void ScaleTransform(float scaleX, float scaleY) => throw new NotSupportedException();
        public void MultiplyTransform(IMatrix matrix) => throw new NotSupportedException();
        public void SaveTransform() => throw new NotSupportedException();
        public void RestoreTransform() => throw new NotSupportedException();
        public void SetClip(RectangleF rectangle) => throw new NotSupportedException();
        public void SetClip(IGraphicsPath path) => throw new NotSupportedException();
        public void ResetClip() => throw new NotSupportedException();
        public void Clear(SolidBrush brush) => throw new NotSupportedException();
    }

    public class BitmapHandler : WidgetHandler<sd.Bitmap, Bitmap, Widget.ICallback>, Bitmap.IHandler
    {
        /// <summary>
        /// Only a stream can create a bitmap here; file names, new sizes, copies and saving throw
        /// NotSupportedException, all of which Eto supports.
        /// </summary>
        public void Create(Stream stream) => Control = new sd.Bitmap(stream);
        public Size Size => new Size(Control.Width, Control.Height);
        public void Create(string fileName) => throw new NotSupportedException();
        public void Create(int width, int height, PixelFormat pixelFormat) => throw new NotSupportedException();
        public void Create(int width, int height, Graphics graphics) => throw new NotSupportedException();
        public void Create(Image image, int width, int height, ImageInterpolation interpolation) => throw new NotSupportedException();
        public void Save(Stream stream, ImageFormat format) => throw new NotSupportedException();
        public void Save(string fileName, ImageFormat format) => throw new NotSupportedException();
        public Bitmap Clone(Rectangle? rectangle) => throw new NotSupportedException();
        public Color GetPixel(int x, int y) => throw new NotSupportedException();
        public BitmapData Lock() => throw new NotSupportedException();
        public void Unlock(BitmapData bitmapData) => throw new NotSupportedException();
    }
}
