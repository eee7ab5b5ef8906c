/*
 * Draws a label's optional border, drop shadow and text, using a StringFormat that TextAlign sets.
 * OnPaint depends on the base class. If OnPaintBackground found a parent background image, the
 * label draws straight over it. Otherwise it prepares an off-screen bitmap in its back color,
 * taking the parent's color first when Transparent is set. Both paths draw the border, shadow and
 * text to the screen graphics in the same order. AutoResize sizes the control from the current
 * Text and Font, optionally as a square.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TransparentObjects
{
    public class TransparentLabel : TransparentControlBase
    {
        /// <summary>
        /// Shared by the shadow and text passes; only the TextAlign setter changes it after
        /// construction.
        /// </summary>
        protected StringFormat format;
        /// <summary>
        /// Scratch bitmap used only by the paint path that has no parent background image.
        /// </summary>
        protected Bitmap off_screen;
        /// <summary>
        /// Zero, the default, draws no border.
        /// </summary>
        protected int bordersWidth;

        protected ContentAlignment alignment = ContentAlignment.TopLeft;
        protected Color bordersColor = Color.Black;

        /// <summary>
        /// When true, the paint path without a background image copies the parent's BackColor into
        /// this control.
        /// </summary>
        protected bool transparent = true;

        protected bool shadow = true;
        protected Color shadowColor = Color.Black;
        /// <summary>
        /// The shadow is on by default, offset 2 pixels right and 2 pixels down.
        /// </summary>
        protected Point shadowOffset = new Point(2, 2);

        public TransparentLabel()
        {
            format = new StringFormat();
        }
        public int BordersWidth
        {
            get { return bordersWidth; }
            set { bordersWidth = value; }
        }

        public bool ShadowEffect
        {
            get
            {
                return shadow;
            }
            set
            {
                shadow = value;
            }
        }

        public Color ShadowColor
        {
            get
            {
                return shadowColor;
            }
            set
            {
                shadowColor = value;
            }
        }

        public Point ShadowOffset
        {
            get
            {
                return shadowOffset;
            }
            set
            {
                shadowOffset = value;
            }
        }

        /// <summary>
        /// Measures Text in Font on a scratch 240x320 bitmap, adds borders to both dimensions and
        /// truncates to whole pixels. Example: text measuring 50.7 x 18.2 with borders 4 gives 54 x
        /// 22, or 54 x 54 when square, since both sides then take the larger value.
        /// </summary>
        public void AutoResize(bool square, int borders)
        {
            using (Bitmap measureBitmap = new Bitmap(240, 320))
            using (Graphics g = Graphics.FromImage(measureBitmap))
            {
                SizeF m = g.MeasureString(this.Text, this.Font);

                m.Width += borders;
                m.Height += borders;

                if (square)
                {
                    if ((int)m.Width >= (int)m.Height)
                    {
                        this.Width = (int)m.Width;
                        this.Height = (int)m.Width;
                    }
                    else
                    {
                        this.Width = (int)m.Height;
                        this.Height = (int)m.Height;
                    }
                }
                else
                {
                    this.Height = (int)m.Height;
                    this.Width = (int)m.Width;              
                }
            }
        }
        public bool Transparent
        {
            get
            {
                return transparent;
            }
            set
            {
                transparent = value;
            }
        }

        public Color BordersColor
        {
            get
            {
                return bordersColor;
            }
            set
            {
                bordersColor = value;
            }
        }

        /// <summary>
        /// Only TopLeft, TopCenter and TopRight change the format; any other value keeps the
        /// previous settings. Vertical alignment is set too: TopCenter also centres vertically, as
        /// the square letter header wants, while TopLeft and TopRight keep the text at the top.
        /// </summary>
        public ContentAlignment TextAlign
        {
            get
            {
                return alignment;
            }
            set
            {
                alignment = value;

                switch (alignment)
                {
                    case ContentAlignment.TopCenter:
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        break;
                    case ContentAlignment.TopLeft:
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.TopRight:
                        format.Alignment = StringAlignment.Far;
                        format.LineAlignment = StringAlignment.Near;
                        break;
                }
            }
        }
        /// <summary>
        /// Border, shadow and text are drawn in that order, so the text covers the shadow and both
        /// cover the border.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.HasBackground)
            {
                using (SolidBrush forecolorbrush = new SolidBrush(this.ForeColor))
                {
                    // The rectangle starts at 0, 0 and is shrunk by the pen width: with width 100,
                    // height 30 and bordersWidth 2 it spans 98 x 28.
                    if (bordersWidth != 0)
                    {
                        using (Pen p = new Pen(bordersColor, bordersWidth))
                            e.Graphics.DrawRectangle(p, 0, 0, this.Width - bordersWidth, this.Height - bordersWidth);
                    }

                    if (shadow)
                    {
                        // The shadow rectangle is the full control size moved by shadowOffset, so
                        // with the default (2, 2) it reaches 2 pixels past the right and bottom
                        // edges and is clipped there.
                        using (SolidBrush backcolorbrush = new SolidBrush(shadowColor))
                            e.Graphics.DrawString(
                                Text,
                                 Font,
                                backcolorbrush,
                                new Rectangle(shadowOffset.X,
                                    shadowOffset.Y,
                                    this.Width,
                                    this.Height),
                                format);
                    }

                    e.Graphics.DrawString(
                            Text,
                            Font,
                            forecolorbrush,
                            new Rectangle(0,
                                0,
                                this.Width,
                                this.Height),
                            format);
                }
            }
            else
            {
                // The bitmap is made on first use only, so a later resize keeps the size it was
                // first created with.
                if (off_screen == null)
                {
                    off_screen = new Bitmap(ClientSize.Width, ClientSize.Height);
                }


                using (Graphics g = Graphics.FromImage(off_screen))
                {

                    // On every paint, the parent's color overwrites any BackColor assigned to the
                    // label.
                    if (transparent)
                        BackColor = Parent.BackColor;
                    // The clear goes to off_screen, while the border, shadow and text below go to
                    // e.Graphics, over what OnPaintBackground painted.
                    g.Clear(BackColor);
                    using (SolidBrush forecolorbrush = new SolidBrush(this.ForeColor))
                    {
                        if (bordersWidth != 0)
                        {
                            using (Pen p = new Pen(bordersColor, bordersWidth))
                                e.Graphics.DrawRectangle(p, 0, 0, this.Width - bordersWidth, this.Height - bordersWidth);
                        }

                        if (shadow)
                        {
                            using (SolidBrush backcolorbrush = new SolidBrush(shadowColor))
                                e.Graphics.DrawString(
                                    Text,
                                     Font,
                                    backcolorbrush,
                                    new Rectangle(shadowOffset.X,
                                        shadowOffset.Y,
                                        this.Width,
                                        this.Height),
                                    format);
                        }

                        e.Graphics.DrawString(
                                Text,
                                Font,
                                forecolorbrush,
                                new Rectangle(0,
                                    0,
                                    this.Width,
                                    this.Height),
                                format);
                    }



                }
            }
        }
    }
}
