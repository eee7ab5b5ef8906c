/*
 * Models one entry of the scrolling list: its text, an attached value, a selection flag, its
 * bounds, grid indices and an optional icon, and paints itself into the rectangle the owning
 * KListControl passes to Render. The constructors read the parent's IconTransparency to choose the
 * icon form. Real keeps an AlphaImage that is blended when drawn. The Simulated styles flatten the
 * alpha image onto a bitmap filled with a key color. Render paints the selection background, then
 * hands off to iconRender when icons are shown and present, or to textRender otherwise. Colors,
 * fonts, margins and draw attributes are read from the parent on every paint.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TransparentObjects;

namespace Scroller
{
    public partial class KListControl
    {
        public class KListItem : IKListItem, IDisposable
        {
            /// <summary>
            /// Set only by the Simulated constructors. While it is null, bitmaps are drawn with the
            /// parent's TransAttrib instead.
            /// </summary>
            private ImageAttributes m_pngtransattrib;

            /// <summary>
            /// Icon kept with its alpha channel for the Real style; when it is set, iconRender uses
            /// it in preference to m_iconBitmap.
            /// </summary>
            private AlphaPng.AlphaImage m_iconAlpha;
            private KListControl m_parent;
            private Rectangle m_bounds;
            private string m_text;
            private object m_value;
            private bool m_selected;
            private Bitmap m_iconBitmap;
            private Color m_transColor;
            private ContentAlignment m_iconalign;

            /// <summary>
            /// Shared by every text pass of this item: each constructor sets it to near alignment
            /// horizontally and centred vertically in the cell.
            /// </summary>
            private StringFormat m_stringFormat = new StringFormat();

            /// <summary>
            /// Grid indices start at -1 and are only stored and returned here; the item never reads
            /// them itself.
            /// </summary>
            private int m_x = -1;
            private int m_y = -1;

            /// <summary>
            /// Text-only item: no icon is kept, so Render draws only the text unless an icon is
            /// assigned later.
            /// </summary>
            public KListItem(KListControl parent, string text, object value)
            {
                m_parent = parent;
                m_text = text;
                m_value = value;
                m_transColor = Color.Black;
                m_stringFormat.Alignment = StringAlignment.Near;
                m_stringFormat.LineAlignment = StringAlignment.Center;
                m_iconalign = ContentAlignment.TopRight;
            }

            /// <summary>
            /// Keeps the given bitmap as it is and sets no PNG attributes, so it is drawn through
            /// the parent's TransAttrib; Dispose later disposes this bitmap together with the item.
            /// </summary>
            public KListItem(KListControl parent, Bitmap icon, string text, object value)
            {
                m_parent = parent;
                m_iconBitmap = icon;
                m_text = text;
                m_value = value;
                m_transColor = Color.Black;
                m_stringFormat.Alignment = StringAlignment.Near;
                m_stringFormat.LineAlignment = StringAlignment.Center;
                m_iconalign = ContentAlignment.TopRight;
            }

            public KListItem(KListControl parent, AlphaPng.AlphaImage icon, string text, object value)
            {
                m_parent = parent;
                // The parent's style is read once, here. This constructor handles only Real and
                // Simulated; for any other style both icon fields stay null and the item renders
                // as text.
                if (m_parent.IconTransparency == KListControl.TransparencyStyle.Real)
                {
                    m_iconBitmap = null;
                    m_iconAlpha = icon;
                }
                else if (m_parent.IconTransparency == KListControl.TransparencyStyle.Simulated)
                {
                    m_iconAlpha = null;
                    // Flattens the alpha image: the bitmap is filled with the parent's
                    // PngTransParencyColor and the icon is drawn over it, so the icon's
                    // transparent pixels take that color; the bitmap is later drawn with the
                    // parent's PngTransAttrib.
                    m_iconBitmap = new Bitmap(icon.Size.Width, icon.Size.Height);
                    using (Graphics offscreen = Graphics.FromImage(m_iconBitmap))
                    {
                        m_pngtransattrib = m_parent.PngTransAttrib;
                        using (SolidBrush sb = new SolidBrush(m_parent.PngTransParencyColor))
                        {
                            offscreen.FillRectangle(sb, 0, 0, m_iconBitmap.Width, m_iconBitmap.Height);
                        }
                        icon.Draw(offscreen, new Rectangle(0, 0, icon.Size.Width, icon.Size.Height));
                    }
                }
                m_text = text;
                m_value = value;
                m_transColor = Color.Black;
                m_stringFormat.Alignment = StringAlignment.Near;
                m_stringFormat.LineAlignment = StringAlignment.Center;
                m_iconalign = ContentAlignment.TopRight;
            }

            public KListItem(KListControl parent, string customicon, string text, object value)
            {
                m_parent = parent;
                // The file at this path is loaded in the form the parent's style needs: Full reads
                // it straight into a Bitmap, Real keeps an AlphaImage, and both Simulated styles
                // flatten it over a solid fill.
                if (m_parent.IconTransparency == KListControl.TransparencyStyle.Full)
                {
                    m_iconAlpha = null;
                    m_iconBitmap = new Bitmap(customicon);
                }
                else if (m_parent.IconTransparency == KListControl.TransparencyStyle.Real)
                {
                    m_iconBitmap = null;
                    m_iconAlpha = AlphaPng.AlphaImage.CreateFromFile(customicon);
                }
                else if (m_parent.IconTransparency == KListControl.TransparencyStyle.Simulated)
                {
                    m_iconAlpha = null;
                    AlphaPng.AlphaImage customAl = AlphaPng.AlphaImage.CreateFromFile(customicon);
                    m_iconBitmap = new Bitmap(customAl.Size.Width, customAl.Size.Height);
                    m_pngtransattrib = m_parent.PngTransAttrib;
                    using (Graphics offscreen = Graphics.FromImage(m_iconBitmap))
                    {
                        using (SolidBrush sb = new SolidBrush(m_parent.PngTransParencyColor))
                        {
                            offscreen.FillRectangle(sb, new Rectangle(0, 0, m_iconBitmap.Width, m_iconBitmap.Height));
                        }
                        customAl.Draw(offscreen, new Rectangle(0, 0, customAl.Size.Width, customAl.Size.Height));
                    }
                }
                else if (m_parent.IconTransparency == KListControl.TransparencyStyle.Simulated_Black_BG)
                {
                    // Flattens the image as Simulated does, but over the parent's
                    // TransParencyColor, and clears m_pngtransattrib so drawing uses the parent's
                    // TransAttrib instead.
                    m_iconAlpha = null;
                    AlphaPng.AlphaImage customAl = AlphaPng.AlphaImage.CreateFromFile(customicon);
                    m_iconBitmap = new Bitmap(customAl.Size.Width, customAl.Size.Height);
                    m_pngtransattrib = null;
                    using (Graphics offscreen = Graphics.FromImage(m_iconBitmap))
                    {
                        using (SolidBrush sb = new SolidBrush(m_parent.TransParencyColor))
                        {
                            offscreen.FillRectangle(sb, new Rectangle(0, 0, m_iconBitmap.Width, m_iconBitmap.Height));
                        }
                        customAl.Draw(offscreen, new Rectangle(0, 0, customAl.Size.Width, customAl.Size.Height));
                    }
                }
                m_text = text;
                m_value = value;
                m_transColor = Color.Black;
                m_stringFormat.Alignment = StringAlignment.Near;
                m_stringFormat.LineAlignment = StringAlignment.Center;
                m_iconalign = ContentAlignment.TopRight;
            }

            /// <summary>
            /// Clears the parent link and disposes the icon bitmap, whether it was passed in or
            /// built here; Render reads the parent, so it must not run after Dispose.
            /// </summary>
            public virtual void Dispose()
            {
                m_parent = null;
                if (m_iconBitmap != null)
                    m_iconBitmap.Dispose();
            }

            public bool Selected
            {
                get { return m_selected; }
                set { m_selected = value; }
            }
            public string Text
            {
                get { return m_text; }
                set { m_text = value; }
            }

            public object Value
            {
                get { return m_value; }
                set { m_value = value; }
            }
            public KListControl Parent
            {
                get { return m_parent; }
                set { m_parent = value; }
            }

            public Rectangle Bounds
            {
                get { return m_bounds; }
                set { m_bounds = value; }
            }

            public ContentAlignment IconAlign
            {
                get { return m_iconalign; }
                set { m_iconalign = value; }
            }

            public Color IconTransparencyColor
            {
                get { return m_transColor; }
                set { m_transColor = value; }
            }
            public Bitmap Icon
            {
                get { return m_iconBitmap; }
                set
                {
                    // Assigning null disposes the current bitmap before dropping it, while
                    // assigning another bitmap just replaces the reference.
                    if (value == null && m_iconBitmap != null)
                        m_iconBitmap.Dispose();

                    m_iconBitmap = value;
                }
            }

            public AlphaPng.AlphaImage AIcon
            {
                get
                {
                    return m_iconAlpha;
                }
                set
                {
                    m_iconAlpha = value;
                }
            }          

            public int XIndex
            {
                get { return m_x; }
                set { m_x = value; }
            }

            public int YIndex
            {
                get { return m_y; }
                set { m_y = value; }
            }

            /// <summary>
            /// Unselected items get no background from here, so whatever the caller painted
            /// beforehand shows through behind the icon and text.
            /// </summary>
            public virtual void Render(Graphics g, Rectangle bounds)
            {

                // The selection highlight is painted first so that the icon and text land on top
                // of it.
                if (m_selected)
                {
                    if (m_parent.SelectedItemBackGroundImage != null)
                    {
                        // The selection image is stretched from its full pixel size to fill the
                        // whole bounds.
                        g.DrawImage(this.m_parent.SelectedItemBackGroundImage, bounds, new Rectangle(0, 0, this.m_parent.SelectedItemBackGroundImage.Width, this.m_parent.SelectedItemBackGroundImage.Height), GraphicsUnit.Pixel);
                    }
                    else
                    {
                        // The fill stops RightMargin pixels short of the right edge, unlike the
                        // stretched image above.
                        using (SolidBrush drawbrush = new SolidBrush(m_parent.SelectedItemBackColor))
                            g.FillRectangle(drawbrush, new Rectangle(bounds.X, bounds.Y, bounds.Width - this.Parent.RightMargin, bounds.Height));
                    }
                }



                // With ShowIcons off, neither kind of icon is drawn.
                if (m_parent.ShowIcons && (m_iconBitmap != null || m_iconAlpha != null))
                {
                    // iconRender draws the icon also when the text is null or empty.
                    iconRender(g, bounds);
                }
                else if (!string.IsNullOrEmpty(m_text))
                {
                    // Text-only items are inset 2 pixels from the left and 1 pixel from the top.
                    textRender(g, bounds, new Point(2, 1));
                }
            }
            #region renderers
            /// <summary>
            /// Draws an optional shadow and then the text, each into bounds shifted by its offset
            /// and shrunk by the same amount, so the right and bottom edges stay where bounds has
            /// them.
            /// </summary>
            void textRender(Graphics g, Rectangle bounds, Point textOffset)
            {
                using (SolidBrush drawbrush = new SolidBrush(this.m_parent.ForeColor))
                {

                    if (this.m_parent.TextShadowEffect)
                    {
                        using (SolidBrush brush = new SolidBrush(this.m_parent.TextShadowColor))
                        {
                            // Rectangle is a value type, so offsetting r leaves bounds untouched
                            // for the main pass. Example: bounds (0, 0, 200, 40), textOffset (2,
                            // 1) and a shadow offset of (1, 1) give r = (3, 2, 197, 38).
                            Rectangle r = bounds;

                            r.Offset(textOffset.X + this.m_parent.TextShadowOffset.X, textOffset.Y + this.m_parent.TextShadowOffset.Y);

                            r.Width = r.Width - (textOffset.X + this.m_parent.TextShadowOffset.X);
                            r.Height = r.Height - (textOffset.Y + this.m_parent.TextShadowOffset.Y);

                            g.DrawString(this.m_text, this.m_parent.Font, brush, r, this.m_stringFormat);
                        }
                    }
                    // The main text is drawn after the shadow so it covers it; with the same
                    // numbers r0 is (2, 1, 198, 39).
                    Rectangle r0 = bounds;

                    r0.Offset(textOffset.X, textOffset.Y);

                    r0.Width = (r0.Width - textOffset.X);
                    r0.Height = (r0.Height - textOffset.Y);
                    g.DrawString(this.m_text, this.m_parent.Font, drawbrush, r0, this.m_stringFormat);
                }
            }

            /// <summary>
            /// Places the icon in a square cell whose side is bounds.Height, at the left edge for
            /// TopLeft and at the right edge otherwise, and puts the text beside it.
            /// </summary>
            void iconRender(Graphics g, Rectangle bounds)
            {
                // Render calls this only for an item with an icon; empty text draws nothing.
                if (m_iconBitmap != null || m_iconAlpha != null)
                {
                    // Only the right-aligned branch uses this brush; the TopLeft branch draws its
                    // text through textRender, which creates its own.
                    using (SolidBrush drawbrush = new SolidBrush(this.m_parent.ForeColor))
                    {
                        if (m_iconalign == ContentAlignment.TopLeft)
                        {
                            //this centers the icon vertically in the render cell
                            if (m_iconAlpha == null)
                            {
                                // Example: bounds at x 0, y 0 with height 40 and a 32x32 bitmap
                                // give point (4, 4); an icon taller than the row gives negative
                                // offsets and overhangs the cell.
                                Point point = new Point(bounds.X + (bounds.Height - m_iconBitmap.Size.Width) / 2, bounds.Y + (bounds.Height - m_iconBitmap.Height) / 2);

                                // A bitmap without PNG attributes is drawn through the parent's
                                // TransAttrib; otherwise the parent's current PngTransAttrib is
                                // read here, not the reference stored at construction.
                                if (m_pngtransattrib == null)
                                    g.DrawImage(this.m_iconBitmap, new Rectangle(point.X, point.Y, m_iconBitmap.Width, m_iconBitmap.Height), 0, 0, m_iconBitmap.Width, m_iconBitmap.Height, GraphicsUnit.Pixel, this.m_parent.TransAttrib);
                                else
                                    g.DrawImage(this.m_iconBitmap, new Rectangle(point.X, point.Y, m_iconBitmap.Width, m_iconBitmap.Height), 0, 0, m_iconBitmap.Width, m_iconBitmap.Height, GraphicsUnit.Pixel, this.m_parent.PngTransAttrib);
                            }
                            else
                            {
                                Point point = new Point(bounds.X + (bounds.Height - m_iconAlpha.Size.Width) / 2, bounds.Y + (bounds.Height - m_iconAlpha.Size.Height) / 2);

                                this.m_iconAlpha.Draw(g, new Rectangle(point.X, point.Y, point.X + m_iconAlpha.Size.Width, point.Y + m_iconAlpha.Size.Height));
                            }
                            // The text starts past the icon square plus the parent's LeftMargin:
                            // with height 40 and a LeftMargin of 5 it is inset 45 pixels, and 1
                            // pixel from the top.
                            textRender(g, bounds, new Point(bounds.Height + this.Parent.LeftMargin, 1));

                        }
                        else
                        {
                            // Any alignment other than TopLeft puts the icon in a square of side
                            // Height at the right end. Example: width 200, height 40 and a
                            // 32-pixel icon give x = 160 + 4. An alpha icon is blended there, and
                            // a bitmap is keyed as in the TopLeft branch.
                            if (m_iconAlpha != null)
                            {
                                Point point = new Point(bounds.X + (bounds.Width - this.Bounds.Height) + (bounds.Height - m_iconAlpha.Size.Width) / 2, bounds.Y + (bounds.Height - m_iconAlpha.Size.Height) / 2);
                                this.m_iconAlpha.Draw(g, new Rectangle(point.X, point.Y, point.X + m_iconAlpha.Size.Width, point.Y + m_iconAlpha.Size.Height));
                            }
                            else
                            {
                                g.DrawImage(this.m_iconBitmap, new Rectangle(bounds.X + (bounds.Width - this.Bounds.Height) + (bounds.Height - m_iconBitmap.Width) / 2, bounds.Y + (bounds.Height - m_iconBitmap.Height) / 2, m_iconBitmap.Width, m_iconBitmap.Height), 0, 0, m_iconBitmap.Width, m_iconBitmap.Height, GraphicsUnit.Pixel, m_pngtransattrib ?? m_parent.TransAttrib);
                            }
                            // The text cell leaves out the icon square at the right, moves one
                            // pixel in and shrinks by one, so with width 200 and height 40 it is
                            // (1, 1, 159, 39) relative to bounds; this branch draws no shadow.
                            Rectangle r0 = new Rectangle(bounds.X, bounds.Y, bounds.Width - bounds.Height, bounds.Height);
                            r0.Offset(1, 1);
                            r0.Width = (r0.Width - 1);
                            r0.Height = (r0.Height - 1);
                            g.DrawString(this.m_text, this.m_parent.Font, drawbrush, r0, this.m_stringFormat);
                        }


                    }
                }
            }
            #endregion
        }

    }
}
