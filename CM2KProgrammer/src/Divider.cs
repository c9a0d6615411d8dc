/*
 * Paints a one-pixel line through its center in Color, horizontal or vertical depending on its
 * shape; changing Color, resizing or finishing loading invalidates the control so OnPaint redraws
 * the line.
 */
using System;
using Eto.Drawing;
using Eto.Forms;


namespace CM2KProgrammer
{
	//Draw a horizontal or vertical line (like an <hr>)
	public class Divider : Drawable
	{
		private Color m_color;

		public Color Color
		{
			get { return m_color; }
			set
			{
				// An unchanged color returns early and skips a repaint.
				if (m_color == value)
					return;
				m_color = value;
				Invalidate();
			}
		}

		public Eto.Forms.Orientation Orientation
		{
			get
			{
				// Equal sides count as horizontal, so the default 3 by 3 size draws a horizontal
				// line.
				if (this.Width >= this.Height)
					return Eto.Forms.Orientation.Horizontal;
				return Eto.Forms.Orientation.Vertical;
			}
		}

		public Divider()
			: base()
		{
			m_color = Colors.LightGrey;
			this.Size = new Size(3, 3);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			Invalidate();
		}
		protected override void OnLoadComplete(EventArgs e)
		{
			base.OnLoadComplete(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			var mid = new PointF(this.Size / 2); // center point

			// The line starts at the midpoint and spans the full client width or height.
			e.Graphics.FillRectangle(Color, Orientation == Eto.Forms.Orientation.Horizontal
				? new RectangleF(0, mid.Y, ClientSize.Width, 1)
				: new RectangleF(mid.X, 0, 1, ClientSize.Height));
		}
	}
}
