// ----------------------------------------------------------------------
// Container class for T_ContextMenu routines
// ----------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace T_ContextMenuNS
{
    /// <summary>
    /// A popup list drawn entirely by its own OnPaint. One of the Show methods adds it to a
    /// parent's Controls, and it highlights the item the mouse is released on. When focus leaves,
    /// it removes itself and only then performs that item's click. When the items do not fit in the
    /// parent's height, the first and last rows become up and down arrows that scroll the list.
    /// </summary>
    public class T_ContextMenu : UserControl
    {
        /// <summary>
        /// Hide delay counted in hideTimer ticks; see hideTimer_Tick.
        /// </summary>
        protected int timerLimit = 3;
        /// <summary>
        /// Size of one row, set by CalculateDimensions.
        /// </summary>
        protected SizeF max;
        protected Color selColor = System.Drawing.Color.SlateBlue;
        protected Color borderColor = System.Drawing.Color.Black;
        protected StringFormat sformat;
        protected System.Windows.Forms.Timer hideTimer;
        protected int timerCount;
        protected bool scrollable;
        /// <summary>
        /// Row count when scrolling, counting the two arrow rows.
        /// </summary>
        protected int showItemsAmount;
        /// <summary>
        /// Index into MenuItems of the item shown in the first row below the up arrow.
        /// </summary>
        protected int firstItemIndex;
        /// <summary>
        /// Set on releasing over an item; clickedIndex is the item that OnLostFocus will click.
        /// </summary>
        protected bool clicked;
        protected int clickedIndex;

        public List<T_MenuItem> MenuItems;

        // The control the menu is shown on.
        private Control m_parent;

        public T_ContextMenu() : base()
        {
            // Disabled until shown, and disabled again once hidden.
            this.Enabled = false;
            m_parent = null;
            max = new SizeF();
            max.Width = 0.0f;
            max.Height = 0.0f;

            MenuItems = new List<T_MenuItem>();

            sformat = new StringFormat();
            sformat.Alignment = StringAlignment.Center;
            sformat.LineAlignment = StringAlignment.Center;
            
            hideTimer = new Timer();
            hideTimer.Enabled = false;
            // Ticks every 100 ms; it is enabled only after an item is chosen.
            hideTimer.Interval = 100;
            hideTimer.Tick += new EventHandler(hideTimer_Tick);
            timerCount = 0;
        }
        protected override void Dispose(bool disposing)
        {
                // Clears references before the base dispose; the timer and string format are
                // released only when disposing is true.
                m_parent = null;
                // A second Dispose finds the list already gone.
                if (MenuItems != null)
                        MenuItems.Clear();
                MenuItems = null;
                if (disposing)
                {
                        hideTimer.Dispose();
                        sformat.Dispose();
                }
                base.Dispose(disposing);
        }
        /// <summary>
        /// Left empty because OnPaint fills the whole area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // With no items, nothing is drawn at all.
            if (MenuItems.Count != 0)
            {
                // Background
                TransparentObjects.IControlBackground background = m_parent as TransparentObjects.IControlBackground;
                if (background.BackgroundImage != null)
                {
                    // Copies the part of DarkerBackgroundImage that lies at the menu's Location,
                    // treating that image as being in the parent's pixel coordinates.
                    e.Graphics.DrawImage(background.DarkerBackgroundImage, new Rectangle(0, 0, this.Width, this.Height),
                            new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height), GraphicsUnit.Pixel);
                }
                else
                {
                    using (SolidBrush brush = new SolidBrush(m_parent.BackColor))
                        e.Graphics.FillRectangle(brush, new Rectangle(0, 0, this.Width, this.Height));
                }

                if (!this.scrollable)
                {
                    foreach (T_MenuItem MenuItem in this.MenuItems)
                    {
                        // Drawing
                        using (Pen pen = new Pen(borderColor))
                        {
                            // Row i starts at i times the row height. Subtracting 1 from the width
                            // keeps the right border inside the control, and the extra pixel of
                            // control height keeps the bottom border inside. With 3 rows 28 high,
                            // the rows start at 0, 28 and 56 in a control 85 high.
                            Rectangle rect = new Rectangle(0, this.MenuItems.IndexOf(MenuItem) * (int)max.Height, (int)max.Width - 1, (int)max.Height);
                            e.Graphics.DrawRectangle(pen, rect);

                            if (MenuItem.Checked)
                            {
                                using (SolidBrush brush1 = new SolidBrush(selColor))
                                {
                                    // Inset by one pixel so the fill leaves the border visible.
                                    Rectangle rect1 = new Rectangle(1, this.MenuItems.IndexOf(MenuItem) * (int)max.Height + 1, (int)max.Width - 2, (int)max.Height - 1);
                                    e.Graphics.FillRectangle(brush1, rect1);
                                }
                            }

                            using (SolidBrush brush = new SolidBrush(m_parent.ForeColor))
                                e.Graphics.DrawString(MenuItem.Text, m_parent.Font, brush, rect, sformat);
                        }
                    }
                }
                else
                {
                    using (Pen pen = new Pen(borderColor))
                    {
                        // Scrolling layout: row 0 is the up arrow, rows 1 to showItemsAmount-2
                        // show items starting at firstItemIndex, and the last row is the down
                        // arrow.
                        Rectangle rect = new Rectangle(0, 0, (int)max.Width - 1, (int)max.Height);
                        e.Graphics.DrawRectangle(pen, rect);
                        // Up arrow
                        using (SolidBrush brush = new SolidBrush(m_parent.ForeColor))
                        {
                            Point[] arrow1 = new Point[3];
                            // A triangle pointing up: for a row 120 by 28, the points are (60,7),
                            // (40,21) and (80,21).
                            arrow1[0] = new Point((int)(max.Width / 2.0f), (int)(max.Height / 4.0f));
                            arrow1[1] = new Point((int)(2.0f * max.Width / 6.0f), (int)(3.0f * max.Height / 4.0f));
                            arrow1[2] = new Point((int)(4.0f * max.Width / 6.0f), (int)(3.0f * max.Height / 4.0f));
                            e.Graphics.FillPolygon(brush, arrow1);
                        }

                        // Items
                        for (int i = this.firstItemIndex; i < this.firstItemIndex + this.showItemsAmount - 2; i++)
                        {
                            T_MenuItem MenuItem = this.MenuItems[i];

                            // Item i goes one row below its offset from firstItemIndex because of
                            // the arrow row; with 5 rows, items firstItemIndex to firstItemIndex+2
                            // are shown.
                            rect = new Rectangle(0, (i - this.firstItemIndex + 1) * (int)max.Height, (int)max.Width - 1, (int)max.Height);
                            e.Graphics.DrawRectangle(pen, rect);

                            if (MenuItem.Checked)
                            {
                                using (SolidBrush brush = new SolidBrush(selColor))
                                {
                                    Rectangle rect1 = new Rectangle(1, (i - firstItemIndex + 1) * (int)max.Height + 1, (int)max.Width - 2, (int)max.Height - 1);
                                    e.Graphics.FillRectangle(brush, rect1);
                                }
                            }

                            using (SolidBrush brush = new SolidBrush(m_parent.ForeColor))
                                e.Graphics.DrawString(MenuItem.Text, m_parent.Font, brush, rect, sformat);
                        }

                        // Down arrow
                        int downArrowTop = (this.showItemsAmount - 1) * (int)max.Height;
                        rect = new Rectangle(0, downArrowTop, (int)max.Width - 1, (int)max.Height);
                        e.Graphics.DrawRectangle(pen, rect);

                        using (SolidBrush brush = new SolidBrush(m_parent.ForeColor))
                        {
                            Point[] arrow2 = new Point[3];
                            // The same triangle flipped and shifted down by the row's top.
                            arrow2[0] = new Point((int)(max.Width / 2.0f), (int)(3.0f * max.Height / 4.0f) + downArrowTop);
                            arrow2[1] = new Point((int)(2.0f * max.Width / 6.0f), (int)(max.Height / 4.0f) + downArrowTop);
                            arrow2[2] = new Point((int)(4.0f * max.Width / 6.0f), (int)(max.Height / 4.0f) + downArrowTop);
                            e.Graphics.FillPolygon(brush, arrow2);
                        }
                    }
                }
            }
        }
        public Color SelectionColor
        {
            get { return selColor; }
            set{ selColor = value; }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }

        private void hideTimer_Tick(object sender, EventArgs e)
        {
            // Counts ticks after a release: the first three ticks raise timerCount to 3, and the
            // fourth moves focus to the parent about 400 ms in. That fires OnLostFocus and so the
            // chosen item's click.
            if (this.timerCount  < this.timerLimit)
            {
                this.timerCount += 1;
            }
            else
            {
                m_parent.Focus();
            }
        }
        /// <summary>
        /// Measures text with m_parent.Font, so m_parent has to be set first, as the Show methods
        /// do; the bitmap exists only to get a Graphics for measuring. An empty item list leaves
        /// the size and scrolling state untouched.
        /// </summary>
        public void CalculateDimensions(Control parent)
        {
            if (MenuItems.Count != 0)
            {
                using (Bitmap bitmap = new Bitmap(parent.Width, parent.Height))
                using (Graphics dummy = Graphics.FromImage(bitmap))
                {
                    // max ends up as the size of the widest text.
                    max = dummy.MeasureString(MenuItems[0].Text, m_parent.Font);
                    foreach (MenuItem MenuItem in MenuItems)
                    {
                        SizeF size = dummy.MeasureString(MenuItem.Text, m_parent.Font);
                        if (size.Width > max.Width)
                            max = size;
                    }
                }
                // Pads the width by a sixth of the parent width and doubles the height. Text 80 by
                // 14 in a 240-wide parent gives rows 120 by 28, and 4 items give a control 113
                // high.
                max.Width += parent.Width / 6;
                max.Height *= 2;
                this.Width = (int)max.Width;
                this.Height = (int)(max.Height * MenuItems.Count) + 1;
                // A menu shown again starts unscrolled; only the check below makes it scroll.
                scrollable = false;
                if ( this.Height > parent.ClientSize.Height)
                {
                    scrollable = true;
                    // Counts the rows that fit: a client height of 100 with rows 28 high gives 3,
                    // so the control becomes 85 high with one item between the arrows.
                    this.showItemsAmount = parent.ClientSize.Height / (int)max.Height;
                    this.firstItemIndex = 0;
                    this.Height = (int) max.Height * showItemsAmount + 1;
                }
            }
        }

        /// <summary>
        /// Keeps the menu inside the parent: the bottom edge is pulled up to the client height, Y
        /// is never left negative, and the right edge is pulled in to the parent width. A menu 85
        /// high at Y 150 in a client area 200 high moves to Y 115.
        /// </summary>
        public void CalculateLocation(Control parent)
        {
            this.m_parent = parent;

            Point resLoc = this.Location;

            if (this.Location.Y + this.Height > parent.ClientSize.Height)
            {
                resLoc.Y = parent.ClientSize.Height - this.Height;
            }
            if (resLoc.Y < 0)
            {
                resLoc.Y = 0;
            }

            // X
            if (this.Location.X + this.Width > parent.Width)
            {
                resLoc.X = parent.Width - this.Width;
            }
            this.Location = resLoc;
        }

        public void Show(Control parent, Point location)
        {
            // Order matters: CalculateDimensions needs m_parent for the font, and
            // CalculateLocation needs the final size.
            this.m_parent = parent;
            this.clicked = false;
            this.Location = location;
            this.CalculateDimensions(parent);
            this.CalculateLocation(parent);
            this.Invalidate();
            // Added to the parent only while shown; OnLostFocus removes it again.
            m_parent.Controls.Add(this);
            this.Enabled = true;
            this.BringToFront();
            base.Show();
            // Taking focus is what lets a later loss of focus hide the menu.
            this.Focus();
        }

        public void ShowOnRightBottom(Control parent)
        {
            m_parent = parent;
            this.clicked = false;

            this.CalculateDimensions(parent);
            // Bottom aligned with the parent's client area, with the right edge at parent.Right.
            this.Location = new Point(parent.Right - this.Width, parent.ClientSize.Height - this.Height);
            this.Invalidate();
            m_parent.Controls.Add(this);
            this.Enabled = true;
            this.BringToFront();
            base.Show();
            this.Focus();
        }

        public void ShowMiddle(Control parent)
        {
            m_parent = parent;
            this.clicked = false;

            this.CalculateDimensions(parent);
            // Centres the menu only when it is smaller than the parent in both directions;
            // otherwise it goes to the bottom right, as in ShowOnRightBottom.
            if (parent.Width > this.Width && parent.ClientSize.Height > this.Height )
            {
                this.Location = new Point((parent.Width - this.Width) / 2, (parent.ClientSize.Height - this.Height) /2);
            }
            else
            {
                this.Location = new Point(parent.Right - this.Width, parent.ClientSize.Height - this.Height);
            }
            this.Invalidate();
            m_parent.Controls.Add(this);
            this.Enabled = true;
            this.BringToFront();
            base.Show();
            this.Focus();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            if (this != null)
            {
                // Hides the menu: clears highlights, stops and resets the timer, and removes the
                // control from the parent before running any pending click, so the item's handler
                // runs with the menu already gone.
                foreach (T_MenuItem item in MenuItems)
                    item.Checked = false;
                this.hideTimer.Enabled = false;
                this.timerCount = 0;
                this.Enabled = false;
                this.SendToBack();
                m_parent.Controls.Remove(this);
                if (this.clicked)
                {
                    this.clicked = false;
                    MenuItems[clickedIndex].PerformClick();
                }
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Row under the pointer: Y 70 with rows 28 high is row 2. The pixels below the last
            // row, the bottom border among them, belong to the last row. When scrolling, row 0 is
            // up, the last row is down, and other rows map to firstItemIndex+row-1.
            int checkedIndex = Math.Min(e.Y / (int)max.Height, (this.scrollable ? this.showItemsAmount : this.MenuItems.Count) - 1);

            // Arrow rows only scroll and redraw. clicked stays false, so the menu stays open. With
            // 10 items and 5 rows, firstItemIndex moves between 0 and 7.
            if (this.scrollable)
            {
                if (checkedIndex == 0)
                {
                    // UP
                    if (this.firstItemIndex > 0)
                        this.firstItemIndex -= 1;
                    this.Invalidate();
                    return;
                }
                else if (checkedIndex == this.showItemsAmount - 1)
                {
                    // Down
                    if (this.firstItemIndex < this.MenuItems.Count - (this.showItemsAmount - 2))
                        this.firstItemIndex += 1;
                    this.Invalidate();
                    return;
                }
                else
                {
                    // Middle row r maps to item firstItemIndex+r-1: row 1 with firstItemIndex 4 is
                    // item 4.
                    checkedIndex = checkedIndex - 1 + this.firstItemIndex;
                }
            }
            // Only the chosen item stays checked and is drawn in the selection colour. The timer
            // then starts the delayed hide, and an earlier loss of focus runs the click sooner.
            foreach (MenuItem MenuItem in MenuItems)
                MenuItem.Checked = false;
            MenuItems[checkedIndex].Checked = true;
            this.Invalidate();
            this.clickedIndex = checkedIndex;

            this.clicked = true;
            this.hideTimer.Enabled = true;
        }
    }
    /// <summary>
    /// The new PerformClick hides the base method and raises Click through OnClick; it runs when
    /// called through a T_MenuItem reference, as OnLostFocus does.
    /// </summary>
    public class T_MenuItem : System.Windows.Forms.MenuItem
    {
        public new void PerformClick()
            {
                this.OnClick(new EventArgs());
            }
    }
}
