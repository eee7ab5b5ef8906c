using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using TransparentObjects;

namespace Scroller
{
    /// <summary>
    /// What the list calls on its items: their place, their selection, the text the letter index
    /// reads, and their drawing.
    /// </summary>
    public interface IKListItem
    {
        Rectangle Bounds { get; set; }
        bool Selected { get; set; }
        string Text { get; set; }
        int YIndex { get; set; }
        void Render(Graphics g, Rectangle bounds);
    }

    /// <summary>
    /// Finger list of KListItems in rows of ItemHeight, painted through a back buffer over the part
    /// of the parent's background that lies behind it. Dragging scrolls and a flick glides on, a tap
    /// selects or runs, a hold or the right button asks for the item's menu, and a long sideways
    /// drag is reported as a gesture.
    /// </summary>
    public partial class KListControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// How icon-pack icons are drawn, see the KListItem constructors.
        /// </summary>
        public enum TransparencyStyle { Full, Real, Simulated, Simulated_Black_BG };
        /// <summary>
        /// What the first tap on an unselected item does.
        /// </summary>
        public enum Action { Select, Run };
        // a press turns into a drag in one direction only
        private enum dragType { none, scroll, swipe };

        private System.ComponentModel.IContainer components;
        // the glide after a flick, and the press-and-hold
        private System.Windows.Forms.Timer glideTimer;
        private System.Windows.Forms.Timer holdTimer;
        // backbuffer
        private Bitmap m_backBufferBitmap;
        private Graphics m_backBuffer;

        private List<KListItem> m_items = new List<KListItem>();
        private KListItem m_selected;
        // scroll position: pixels of the first row above the top edge
        private int m_offset = 0;
        private int m_velocity = 0;
        private int m_lastMoveTime = 0;
        private Point m_mouseDown = new Point(0, 0);
        private Point m_mousePrev = new Point(0, 0);
        private Point m_lastMousePoint = new Point(0, 0);
        private dragType m_drag = dragType.none;
        // set when a hold or the right button has already answered this press
        private bool m_pressDone = false;

        private int m_maxVelocity = 20;
        private int m_itemHeight = 40;
        private int m_leftMargin = 4;
        private int m_rightMargin = 0;
        private bool m_showIcons = true;
        private TransparencyStyle m_iconTransparency = TransparencyStyle.Full;
        private Action m_firstTap = Action.Select;
        private Color m_separatorColor = Color.Gray;
        private Color m_selectedItemBackColor = Color.SlateBlue;
        private Bitmap m_selectedItemBackGroundImage = null;
        private Color m_transColor = Color.Black;
        private Color m_pngTransColor = Color.Black;
        private ImageAttributes m_transAttrib = new ImageAttributes();
        private ImageAttributes m_pngTransAttrib = new ImageAttributes();
        private bool m_textShadowEffect = false;
        private Color m_textShadowColor = Color.Black;
        private Point m_textShadowOffset = new Point(1, 1);

        /// <summary>
        /// For the letters A to Z, the index of the item to jump to, filled by BuildScrollIndex.
        /// </summary>
        public int[] scrollIndex = new int[26];

        public event EventHandler SelectedItemClicked;
        public event EventHandler SelectedItemRightClicked;
        public event EventHandler GestureToLeft;
        public event EventHandler GestureToRight;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                CleanupBackBuffer();
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Constructor, sets up the timers and the colour keys
        /// </summary>
        public KListControl()
        {
            this.components = new System.ComponentModel.Container();
            this.glideTimer = new System.Windows.Forms.Timer(this.components);
            this.glideTimer.Interval = 40;
            this.glideTimer.Tick += new EventHandler(glideTimerTick);
            this.holdTimer = new System.Windows.Forms.Timer(this.components);
            this.holdTimer.Interval = 500;
            this.holdTimer.Tick += new EventHandler(holdTimerTick);
            this.TransParencyColor = m_transColor;
            this.PngTransParencyColor = m_pngTransColor;
        }

        #region items

        /// <summary>
        /// Empties the list without disposing the items, which the caller may add again.
        /// </summary>
        public void Clear()
        {
            if (m_selected != null) { m_selected.Selected = false; }
            m_selected = null;
            m_items.Clear();
            glideTimer.Enabled = false;
            m_offset = 0;
            Invalidate();
        }

        /// <summary>
        /// Appends an item in the row given by its YIndex, across the whole width.
        /// </summary>
        public void AddItem(KListItem item)
        {
            item.Bounds = new Rectangle(0, item.YIndex * m_itemHeight, this.Width, m_itemHeight);
            m_items.Add(item);
        }

        public int Count
        {
            get { return m_items.Count; }
        }

        public KListItem SelectedItem
        {
            get { return m_selected; }
        }

        /// <summary>
        /// Where the last tap or hold on an item was, in this control's coordinates.
        /// </summary>
        public Point LastMousePoint
        {
            get { return m_lastMousePoint; }
        }

        /// <summary>
        /// Each letter gets the first item whose text starts with it or a later letter, ignoring
        /// case; a letter after every initial gets the last item.
        /// </summary>
        public void BuildScrollIndex()
        {
            for (int i = 0; i < scrollIndex.Length; i++)
            {
                char letter = (char)('A' + i);
                scrollIndex[i] = Math.Max(m_items.Count - 1, 0);
                for (int j = 0; j < m_items.Count; j++)
                {
                    string text = m_items[j].Text;
                    if (!string.IsNullOrEmpty(text) && char.ToUpper(text[0]) >= letter)
                    {
                        scrollIndex[i] = j;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls item index to the top, as far as the list can scroll, and repaints.
        /// </summary>
        public void ScrollToIndex(int index)
        {
            glideTimer.Enabled = false;
            m_velocity = 0;
            m_offset = 0;
            ScrollBy(index * m_itemHeight);
            Refresh();
        }

        private int MaxOffset
        {
            get { return Math.Max(0, m_items.Count * m_itemHeight - this.Height); }
        }

        /// <summary>
        /// Moves the list, kept between the first and the last row; false when it could not move.
        /// </summary>
        private bool ScrollBy(int delta)
        {
            int offset = Math.Min(Math.Max(m_offset + delta, 0), MaxOffset);
            bool moved = offset != m_offset;
            m_offset = offset;
            Invalidate();
            return moved;
        }

        private KListItem ItemAt(int y)
        {
            foreach (KListItem item in m_items)
            {
                if (y + m_offset >= item.Bounds.Top && y + m_offset < item.Bounds.Bottom) { return item; }
            }
            return null;
        }

        private void SelectItem(KListItem item)
        {
            if (m_selected != null) { m_selected.Selected = false; }
            m_selected = item;
            item.Selected = true;
            Refresh();
        }

        #endregion

        #region drawing

        private void CleanupBackBuffer()
        {
            if (m_backBufferBitmap != null)
            {
                m_backBufferBitmap.Dispose();
                m_backBufferBitmap = null;
                m_backBuffer.Dispose();
                m_backBuffer = null;
            }
        }

        private void CreateBackBuffer()
        {
            CleanupBackBuffer();
            m_backBufferBitmap = new Bitmap(Width, Height);
            m_backBuffer = Graphics.FromImage(m_backBufferBitmap);
        }

        /// <summary>
        /// Draws the list into the back buffer: the parent's background behind it, or BackColor,
        /// then the visible rows moved by the scroll offset, each with a separator line under it.
        /// </summary>
        private void DrawList()
        {
            if (Width <= 0 || Height <= 0) { return; }
            if (m_backBufferBitmap == null || m_backBufferBitmap.Size != this.Size) { CreateBackBuffer(); }
            IControlBackground lPar = this.Parent as IControlBackground;
            if (lPar != null && lPar.BackgroundImage != null)
            {
                m_backBuffer.DrawImage(lPar.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height), GraphicsUnit.Pixel);
            }
            else
            {
                m_backBuffer.Clear(this.BackColor);
            }
            using (Pen separator = new Pen(m_separatorColor))
            {
                foreach (KListItem item in m_items)
                {
                    Rectangle bounds = item.Bounds;
                    bounds.Offset(0, -m_offset);
                    if (bounds.Bottom < 0 || bounds.Top >= this.Height) { continue; }
                    item.Render(m_backBuffer, bounds);
                    m_backBuffer.DrawLine(separator, bounds.Left, bounds.Bottom - 1, bounds.Right - 1, bounds.Bottom - 1);
                }
            }
        }

        /// <summary>
        /// The picture of the list as last drawn.
        /// </summary>
        public Bitmap ForegroundImage
        {
            get { return m_backBufferBitmap; }
        }

        /// <summary>
        /// Draws the back buffer at once, also before the control has a window, so ForegroundImage
        /// is up to date right after this call.
        /// </summary>
        public override void Refresh()
        {
            DrawList();
            base.Refresh();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            DrawList();
            if (m_backBufferBitmap != null) { e.Graphics.DrawImage(m_backBufferBitmap, 0, 0); }
        }

        #endregion

        #region mouse

        /// <summary>
        /// A press takes focus, which hides an open T_ContextMenu, and stops a glide. The right
        /// button asks for the item's menu at once; the left one after the hold time.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.Focus();
            glideTimer.Enabled = false;
            m_velocity = 0;
            m_mouseDown = new Point(e.X, e.Y);
            m_mousePrev = m_mouseDown;
            m_drag = dragType.none;
            m_pressDone = false;
            if (e.Button == MouseButtons.Right)
            {
                m_pressDone = true;
                RightClick(m_mouseDown);
            }
            else
            {
                holdTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Moving more than a quarter row turns the press into a drag: mainly up or down scrolls
        /// with the finger, mainly sideways is a swipe and leaves the list where it is.
        /// </summary>
        private void FindDrag(Point p)
        {
            int dx = p.X - m_mouseDown.X;
            int dy = p.Y - m_mouseDown.Y;
            if (m_drag == dragType.none && (Math.Abs(dx) > m_itemHeight / 4 || Math.Abs(dy) > m_itemHeight / 4))
            {
                holdTimer.Enabled = false;
                m_drag = Math.Abs(dx) > Math.Abs(dy) ? dragType.swipe : dragType.scroll;
            }
            if (m_drag == dragType.scroll && p.Y != m_mousePrev.Y)
            {
                m_velocity = m_mousePrev.Y - p.Y;
                m_lastMoveTime = Environment.TickCount;
                ScrollBy(m_velocity);
            }
            m_mousePrev = p;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.Left && !m_pressDone)
            {
                FindDrag(new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Ends the press: a swipe longer than a third of the width is a gesture, a scroll still
        /// moving glides on at no more than MaxVelocity, and a press that did not move is a tap.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            holdTimer.Enabled = false;
            if (m_pressDone) { return; }
            m_pressDone = true;
            FindDrag(new Point(e.X, e.Y));
            // a finger that stopped before it let go does not glide
            if (Environment.TickCount - m_lastMoveTime > 100) { m_velocity = 0; }
            int dx = e.X - m_mouseDown.X;
            if (m_drag == dragType.swipe)
            {
                if (Math.Abs(dx) > this.Width / 3)
                {
                    EventHandler gesture = (dx < 0) ? GestureToLeft : GestureToRight;
                    if (gesture != null) { gesture(this, EventArgs.Empty); }
                }
            }
            else if (m_drag == dragType.scroll)
            {
                m_velocity = Math.Min(Math.Max(m_velocity, -m_maxVelocity), m_maxVelocity);
                glideTimer.Enabled = (m_velocity != 0);
            }
            else
            {
                Tap(m_mouseDown);
            }
        }

        /// <summary>
        /// With FirstTap Select the first tap selects and a tap on the selected item clicks it; with
        /// Run every tap selects and clicks.
        /// </summary>
        private void Tap(Point p)
        {
            KListItem item = ItemAt(p.Y);
            if (item == null) { return; }
            m_lastMousePoint = p;
            bool click = (m_firstTap == Action.Run) || (item == m_selected);
            SelectItem(item);
            if (click && SelectedItemClicked != null) { SelectedItemClicked(this, EventArgs.Empty); }
        }

        private void RightClick(Point p)
        {
            KListItem item = ItemAt(p.Y);
            if (item == null) { return; }
            m_lastMousePoint = p;
            SelectItem(item);
            if (SelectedItemRightClicked != null) { SelectedItemRightClicked(this, EventArgs.Empty); }
        }

        private void holdTimerTick(object sender, EventArgs e)
        {
            holdTimer.Enabled = false;
            if (m_drag == dragType.none && !m_pressDone)
            {
                m_pressDone = true;
                RightClick(m_mouseDown);
            }
        }

        /// <summary>
        /// Each tick moves the list by the velocity and slows it by one pixel, until it stops or
        /// reaches the first or last row.
        /// </summary>
        private void glideTimerTick(object sender, EventArgs e)
        {
            if (!ScrollBy(m_velocity) || m_velocity == 0)
            {
                glideTimer.Enabled = false;
                m_velocity = 0;
                return;
            }
            m_velocity -= Math.Sign(m_velocity);
        }

        #endregion

        #region Properties

        public int MaxVelocity
        {
            get { return m_maxVelocity; }
            set { m_maxVelocity = value; }
        }

        public int ItemHeight
        {
            get { return m_itemHeight; }
            set { m_itemHeight = value; }
        }

        public int LeftMargin
        {
            get { return m_leftMargin; }
            set { m_leftMargin = value; }
        }

        public int RightMargin
        {
            get { return m_rightMargin; }
            set { m_rightMargin = value; }
        }

        public bool ShowIcons
        {
            get { return m_showIcons; }
            set { m_showIcons = value; }
        }

        public TransparencyStyle IconTransparency
        {
            get { return m_iconTransparency; }
            set { m_iconTransparency = value; }
        }

        public Action FirstTap
        {
            get { return m_firstTap; }
            set { m_firstTap = value; }
        }

        public Color SeparatorColor
        {
            get { return m_separatorColor; }
            set { m_separatorColor = value; }
        }

        public Color SelectedItemBackColor
        {
            get { return m_selectedItemBackColor; }
            set { m_selectedItemBackColor = value; }
        }

        /// <summary>
        /// Stretched over the selected row instead of SelectedItemBackColor; null for none.
        /// </summary>
        public Bitmap SelectedItemBackGroundImage
        {
            get { return m_selectedItemBackGroundImage; }
            set { m_selectedItemBackGroundImage = value; }
        }

        /// <summary>
        /// The colour keyed out of icons drawn with TransAttrib.
        /// </summary>
        public Color TransParencyColor
        {
            get { return m_transColor; }
            set
            {
                m_transColor = value;
                m_transAttrib.SetColorKey(value, value);
            }
        }

        /// <summary>
        /// The colour keyed out of flattened icon-pack icons drawn with PngTransAttrib.
        /// </summary>
        public Color PngTransParencyColor
        {
            get { return m_pngTransColor; }
            set
            {
                m_pngTransColor = value;
                m_pngTransAttrib.SetColorKey(value, value);
            }
        }

        public ImageAttributes TransAttrib
        {
            get { return m_transAttrib; }
        }

        public ImageAttributes PngTransAttrib
        {
            get { return m_pngTransAttrib; }
        }

        public bool TextShadowEffect
        {
            get { return m_textShadowEffect; }
            set { m_textShadowEffect = value; }
        }

        public Color TextShadowColor
        {
            get { return m_textShadowColor; }
            set { m_textShadowColor = value; }
        }

        public Point TextShadowOffset
        {
            get { return m_textShadowOffset; }
            set { m_textShadowOffset = value; }
        }

        #endregion
    }
}
