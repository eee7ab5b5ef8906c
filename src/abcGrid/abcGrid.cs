using System;
using System.Collections.Generic;
using System.ComponentModel;
using TransparentObjects;
using System.Windows.Forms;
using System.Drawing;
namespace abcGrid
{
    /// <summary>
    /// abcGrid class is a windows Form control which displays some letters in 
    /// a table style. An animation can be enabled when hiding or viewing
    /// the grids.
    /// </summary>
    public class abcGrid:System.Windows.Forms.UserControl
    {
        // rows and columns of the grid
        public int columns=2;
        /// <summary>
        /// The default of 2 columns by 13 rows gives exactly 26 cells, one for each letter of the
        /// alphabet.
        /// </summary>
        public int rows=13;
        private const int fchar=65; // ASCII offset
        private System.ComponentModel.IContainer components;
        // timer for animation
        private System.Windows.Forms.Timer aniTimer;
        // collection of grids for one abcGrid
        private List<List <gridItem>> grids;
        // bounds of the cell currently being laid out
        private Rectangle cellBounds;
        // grid width and height
        private int x_step, y_step;
        // lines drawn around the grids with this color
        public Color lineColor=Color.Black;

        public bool horizontaldraw=true;
        public Color SelectedColor = Color.Gray;
        private String alphabets = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private int borderWidth = 1;
        private char value_='A';
        private bool clicked = false;
        // back buffer
        private Bitmap m_backBufferBitmap;
        private Graphics m_backBuffer;
        // string formatter for drawstring
        private StringFormat m_stringFormat = new StringFormat();

        // mouse location index on the grids, used by mouse events
        int indx, indy;
        // hiding styles acceptable for this class
        public enum hideType { toLeft, toRight, fade };
        private int aniSpeed_ = 2;
        private hideType hidStyle_;
        public bool hidden = false;
        private int way = -1;
        // indicator of show/hide operations
        enum order { hide, show };
        private order lastOrder;
        // indicator to order some action after finishing the animation
        private bool makeAction = false;
        /// <summary>
        /// ValueChanged is raised only after the hide animation ends, and only if makeAction was
        /// set by a pick.
        /// </summary>
        private EventHandler valueChangedHandler;
        private EventHandler canceledHandler;
        // original location is used when restoring the grids after animation
        private Point origLoc;

        /// <summary>
        /// Clean some object that are initialized in this class
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                m_stringFormat.Dispose();
            }
            base.Dispose(disposing);
        }

        
        /// <summary>
        /// Initializes components (font, timer)
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.aniTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // abcGrid
            // 
            this.Font = new System.Drawing.Font("Tahoma", 6F, System.Drawing.FontStyle.Bold);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "abcGrid";
            this.Size = new System.Drawing.Size(16, 260);
            this.ResumeLayout(false);
            // Timer setting, for animation
            aniTimer.Enabled = false;
            aniTimer.Interval = 10;
            aniTimer.Tick += new EventHandler(aniTimerTick);
        }
        /// <summary>
        /// Constructor, creates a backbuffer and initializes grids
        /// </summary>
        public abcGrid()
        {
            this.InitializeComponent();
            origLoc = new Point(0, 0);
            m_stringFormat.Alignment = StringAlignment.Center;
            m_stringFormat.LineAlignment = StringAlignment.Center;
            CreateBackBuffer();
            grids = new List<List<gridItem>>();
        }
        /// <summary>
        /// Rebuilds the grid cells from the current size and moves the control to its hidden position
        /// </summary>
        public void Reset()
        {
            int side = 0;
            // The current location becomes the shown position, so call Reset while the control
            // sits where it should appear. Calling it again while the control is hidden takes the
            // hidden spot as the origin.
            origLoc = new Point(Location.X, Location.Y);
            // indicator of show/hide direction, depends of hiding style
            if (HidingStyle == abcGrid.hideType.toRight) side = 1;
            else side = -1;
            // calculate widths and hights of the grid
            x_step = Width / columns;
            // column width pixels
            y_step = Height / rows; // row height pixels
                                        
            // store the animation speed for future use
            aniSpeed_ = Width / columns;
            // initialize the location of this grid collection so that it is invisible
            Location = new Point(origLoc.X + side * Width, origLoc.Y);
            hidden = true;
            grids.Clear();
            
            // set the size, this is the size of each subrid
            cellBounds = new Rectangle(0, 0, x_step, y_step);
            int letterIndex = 0;
            // make columns
            for (int col = 0; col < columns; col++)
            {
                // Cells are indexed grids[column][row], which is the order the mouse handlers use.
                grids.Add(new List<gridItem>());
            }
            // choose the draw direction
            if (!horizontaldraw)
            {
                // Fills row by row, so with 2 columns A and B share the first row.
                for (int j = 0; j < rows; j++)
                {
                    for (int i = 0; i < columns; i++)
                    {
                        // if letters are still left
                        if (letterIndex < alphabets.Length)
                        {
                            gridItem cell = new gridItem(this, cellBounds, alphabets[letterIndex]);
                            grids[i].Add(cell);
                            letterIndex++;
                        }
                        else
                        {
                            // Cells beyond the 26 letters hold a space. OnMouseUp treats a space
                            // as a cancel.
                            gridItem cell = new gridItem(this, cellBounds, ' ');
                            grids[i].Add(cell);
                        }

                        cellBounds.Offset(x_step, 0);
                    }
                    // Returns to the left edge and moves down one row.
                    cellBounds.Offset(-columns * x_step, y_step);
                }
            }
            else
            {
                // horizontal grid drawing
                for (int i = 0; i < columns; i++)
                {
                    for (int j = 0; j < rows; j++)
                    {
                        if (letterIndex < alphabets.Length)
                        {
                            // Fills column by column, so with 2x13 the letters A to M land in
                            // column 0 and N to Z in column 1.
                            grids[i].Add(new gridItem(this, cellBounds, alphabets[letterIndex]));
                            letterIndex++;
                        }
                        else
                        {
                            grids[i].Add(new gridItem(this, cellBounds, ' '));
                        }
                        cellBounds.Offset(0, y_step);
                    }
                    // Returns to the top and moves right one column.
                    cellBounds.Offset(x_step, -rows * y_step);
                }
            }
            // The extra pixel keeps the bottom edge of the last row inside the control, since
            // DrawRectangle draws on Bottom. For example, 20*13+1 = 261.
            this.Height = y_step * rows + 1;
            this.Invalidate();
        }
        /// <summary>
        /// Clean resources of Bitmap and Graphics
        /// </summary>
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
        /// <summary>
        /// Allocates resources to backbuffer
        /// </summary>
        private void CreateBackBuffer()
        {
            CleanupBackBuffer();
            // Bitmap throws ArgumentException when Width or Height is 0, so the control needs a
            // non-empty size before construction and before every paint.
            m_backBufferBitmap = new Bitmap(Width, Height);
            m_backBuffer = Graphics.FromImage(m_backBufferBitmap);
        }
        /// <summary>
        /// Left empty so that we dont get a white background band
        /// by inhereting from UserControl
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e) { }
        /// <summary>
        /// Handle drawing to the back buffer, rendering the grids and letters.
        /// Triggered by this.Invalidate() method
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            
            // The buffer is rebuilt on every paint, so size changes take effect, and it is
            // disposed again at the end.
            CreateBackBuffer();
            if (m_backBuffer != null)
            {
                // background of the parent
                IControlBackground background = this.Parent as IControlBackground;

                // Color this background; a parent without a background image gives none
                if (background != null && background.BackgroundImage != null)
                {
                    // Copies the part of the parent's image that lies under this control, so the
                    // control looks see-through. It also follows the control while it slides.
                    m_backBuffer.DrawImage(background.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height), GraphicsUnit.Pixel);

                }
                else
                {
                    m_backBuffer.Clear(this.BackColor); 
                }

                // For each grid that contains letters, call the render func to draw the grid and letter
                foreach (List<gridItem> li in grids)
                {
                    foreach (gridItem i in li)
                    {
                        i.Render(this.m_backBuffer);
                    }
                }
                // Draw line to right side of the grid 
                
                using (Pen lp = new Pen(lineColor, borderWidth))
                {
                    m_backBuffer.DrawLine(lp, this.Width - 1, 0, this.Width - 1, cellBounds.Height * rows - 1);
                }
                // Draw the backbuffer screen map                
                e.Graphics.DrawImage(m_backBufferBitmap, 0, 0);
            }
            else
            {
                base.OnPaint(e);
            }
            CleanupBackBuffer();
        }
        /// <summary>
        /// When a letter from abcGrid is selected by mouse click
        /// </summary>
        public event EventHandler ValueChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { valueChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { valueChangedHandler -= value; }
        }
        /// <summary>
        /// When the mouse is released outside the grid or on an empty cell
        /// </summary>
        public event EventHandler Canceled
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { canceledHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { canceledHandler -= value; }
        }
        /// <summary>
        /// Calls the mouse move method when the button is pressed so
        /// that hovering and clicking works in the same way
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The hovered value is set before clicked, so the highlight matches the cell under the
            // press.
            OnMouseMove(e);
            clicked = true;
        }
        /// <summary>
        /// The function for moving the mouse and refreshing the object
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.X < Width && e.Y < Height && e.X > -1 && e.Y > -1)
            {
                // get x,y index in the grid
                indx = e.X / x_step;
                // Truncated steps leave spare pixels at the right and bottom, so the index is
                // clamped. For example, Width 17 with 2 columns gives a step of 8, and X 16 would
                // give index 2, which is clamped to 1.
                if (indx >= columns) indx = columns - 1; // if the mouse if outside the grid
                indy = e.Y / y_step;
                if (indy >= rows) indy = rows - 1; // if the mouse if outside the grid
                // set the value
                value_ = grids[indx][indy].Letter;
            }
            else
            {
                // set the mouse is not clicked
                clicked = false;
            }
            // refresh so that we get the right letter selected for rendering
            this.Refresh();
            base.OnMouseMove(e);
        }
        /// <summary>
        /// When the mouse has been released on the abcGrid
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            
            indx = e.X / x_step;
            if (indx >= columns) indx = columns - 1;
            indy = e.Y / y_step;
            if (indy >= rows) indy = rows - 1;
            if (e.X < Width && e.Y < Height && e.X > -1 && e.Y > -1)
            {
                // set the value to the clicked one
                value_ = grids[indx][indy].Letter;
                // A letter only arms makeAction here, so ValueChanged waits until the hide
                // animation finishes.
                if (value_ != ' ')
                {
                    makeAction = true;
                    hide();
                }
                else
                {                    
                    hide();
                    // Canceled is raised at once, while the hide animation is still running.
                    if (this.canceledHandler != null)
                        this.canceledHandler(this, e);
                }
            }
            else
            {
                hide();
                // A release outside the control also hides the grid and cancels.
                if (this.canceledHandler != null)
                    this.canceledHandler(this, e);
            }
            clicked = false;
            this.Refresh();
            base.OnMouseUp(e);
        }
        /// <summary>
        /// Value is the property that returns the latest letter that was selected from the XYZ position grid system
        /// </summary>
        public char Value
        {
            get { return this.value_; }
            set { this.value_ = value; }
        }
        /// <summary>
        /// Property that returns the latest animation step iteration in pixels. 
        /// </summary>
        public int AnimationSpeed
        {
            get { return this.aniSpeed_; }
            set { this.aniSpeed_ = value; }
        }
        /// <summary>
        /// Property for animation style: right, left, or fade
        /// </summary>
        public hideType HidingStyle
        {
            get
            {
                return this.hidStyle_;
            }
            set
            {
                this.hidStyle_ = value;
            }
        }
        /// <summary>
        /// Resets the animation in a forced manner
        /// </summary>
        public void resetAni()
        {
            // Stops the timer and marks the grid shown without moving it. Location stays where the
            // animation left it.
            aniTimer.Enabled = false;
            hidden = false;
            lastOrder = abcGrid.order.show;
        }
        /// <summary>
        /// Calls hiding animation with hiding style selected
        /// </summary>
        public void hide()
        {
            // lastOrder always records the latest request. When a running animation finishes, the
            // tick reverses it if this request differs.
            lastOrder = order.hide;
            if (!hidden)
            {
                if (hidStyle_ == hideType.toLeft) way = -1;
                else if (hidStyle_ == hideType.toRight) way = 1;
                // Fade slides like toLeft, as Reset places the hidden grid left of its origin.
                else way = -1;
                aniTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Calls showing animation with hiding style selected
        /// </summary>
        public void show()
        {
            lastOrder = order.show;
            // Clearing makeAction keeps a re-show from firing ValueChanged again for an earlier
            // pick.
            makeAction = false;
            if (hidden)
            {
                if (hidStyle_ == hideType.toLeft) way = 1;
                else if (hidStyle_ == hideType.toRight) way = -1;
                else way = 1;
                aniTimer.Enabled = true;
            }
        }
        /// <summary>
        /// Listener for the animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aniTimerTick(object sender, EventArgs e)
        {
            // The control ignores input while it moves. Only a finished show enables it again.
            Enabled = false;
            // hidden describes the state before this animation, so true means a show is in
            // progress.
            if (hidden) // if the grid is still hidden
            {
                if (Location.X != origLoc.X)
                {
                    // if we are not going over
                    if ((Math.Abs(this.Location.X - origLoc.X) > aniSpeed_))
                    {
                        Location = new Point(Location.X + way * aniSpeed_, Location.Y);
                    }
                    else // if we  go over
                    {
                        Location = origLoc;
                    }
                    Invalidate();
                    return;
                }
                // if it is finished
                aniTimer.Enabled = false;
                hidden = false;
                Enabled = true;
                // A hide requested during the show starts right away.
                if (lastOrder != order.show) hide();
                return;
            }
            else // grid not hidden, slide out
            {
                // The slide-out target is one full width beyond the origin, in the direction of
                // way.
                if (Location.X != origLoc.X + way * Width)
                {
                    // if we are not going over
                    if ((Math.Abs(this.Location.X - (origLoc.X + way * Width)) > aniSpeed_))
                    {
                        Location = new Point(Location.X + (way) * aniSpeed_, Location.Y);
                    }
                    else // if we go over
                    {
                        Location = new Point(origLoc.X + way * Width, origLoc.Y);
                    }
                    Invalidate();
                    return;
                }
                // if it is finished
                aniTimer.Enabled = false;
                hidden = true;
                if (makeAction && this.valueChangedHandler != null)
                {
                    this.valueChangedHandler(this, e); // report the selected letter
                }
                // A show requested during the hide restarts the slide in.
                if (lastOrder != order.hide) { show(); return; }
            }   
        }
        /// <summary>
        /// This the object that is actually one letter displayed on this abcGrid object
        /// </summary>
        public class gridItem:UserControl
        {
            /// <summary>
            /// Letter shown in this cell
            /// </summary>
            public char Letter
            {
                get { return this.m_letter; }
                set { this.m_letter = value; }
            }
            // private letter of the grid
            char m_letter;
            // owning abcGrid
            abcGrid m_parent;
            // boundaries of the letter
            Rectangle m_bounds;
            /// <summary>
            /// Constructor, initializes location and color of the grid
            /// and the letter
            /// </summary>
            /// <param name="parent"></param>
            /// <param name="bounds"></param>
            /// <param name="letter"></param>
            public gridItem(abcGrid parent, Rectangle bounds, char letter)
            {
                m_parent = parent;
                m_bounds = bounds;
                m_letter = letter;
                this.Enabled = true;
            }
            /// <summary>
            /// Function for rendering the letters to the back buffer
            /// </summary>
            /// <param name="g"></param>
            public virtual void Render(Graphics g)
            {
                // if the letter is clicked draw a rectangle to it
                if (m_parent.clicked && m_parent.Value == m_letter)
                {
                    using (SolidBrush fr = new SolidBrush(m_parent.SelectedColor))
                    {
                        g.FillRectangle(fr, m_bounds);
                    }
                }
                using (Pen gridPen = new Pen(m_parent.lineColor,m_parent.borderWidth))
                {
                    g.DrawRectangle(gridPen, m_bounds);
                }
                // letter in the middle of the grid (horizontal and vertical center)
                using (SolidBrush brush = new SolidBrush(m_parent.ForeColor))
                {
                   g.DrawString(m_letter.ToString(), m_parent.Font, brush, m_bounds,m_parent.m_stringFormat);
                }                    
            }
            /// <summary>
            /// Simple function to check if the mouse is on a specific letter
            /// </summary>
            /// <param name="coord"></param>
            /// <returns></returns>
            public bool onCoordinates(Point coord)
            {
                // Strict comparisons leave the border pixels outside the cell.
                if (coord.X > m_bounds.X && coord.X < m_bounds.X + m_bounds.Width && coord.Y > m_bounds.Y && coord.Y < m_bounds.Y + m_bounds.Height)
                    return true;
                else return false;
            }
        }

    }
}
