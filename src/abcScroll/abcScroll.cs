using System;
using System.ComponentModel;
using TransparentObjects;
using System.Windows.Forms;
using System.Drawing;

namespace abcScroll
{
    /// <summary>
    /// Transparent alphabet strip; hovering picks a letter and the letters
    /// can slide out and back in with an animation.
    /// </summary>
    public class abcScroll : System.Windows.Forms.UserControl
    {
        private const int fchar = 65; // ASCII offset
        private System.ComponentModel.IContainer components;
        // timer for animation
        private System.Windows.Forms.Timer aniTimer;
        // alphabets
        private String alphabets = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        // text offset for alphabets
        private Point textOffset_ = new Point(0, 0);
        private char value_='A';
        // backbuffer
        private Bitmap m_backBufferBitmap;
        private Graphics m_backBuffer;

        private int aniSpeed_ = 2;
        private hideType hidStyle_;
        /// <summary>
        /// Flag to indicate whether the abcScroll is still hidden
        /// </summary>
        public bool hidden = false;
        private int way = -1;
        /// <summary>
        /// The letters slide 16 px by moving textOffset_. The control itself never moves.
        /// </summary>
        private int hideDepth = 16;
        enum order { hide, show };
        private order lastOrder;
        // event when a value has been changed
        private EventHandler valueChangedHandler;
        // hiding animation styles
        /// <summary>
        /// Defines the hiding animation type
        /// </summary>
        public enum hideType { toLeft, toRight, fade };
        // origin of the text offset, used when restoring after animation
        private Point origLoc;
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
        /// Method to initialize components, mouse events, font and timer
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.aniTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // abcScroll
            // 
            this.Font = new System.Drawing.Font("Tahoma", 6F, System.Drawing.FontStyle.Bold);
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ForeColor = System.Drawing.Color.Black;
            this.Name = "abcScroll";
            this.Size = new System.Drawing.Size(16, 260);
            this.MouseMove += new MouseEventHandler(abcScroll_MouseMove);
            this.ResumeLayout(false);
            // Timer setting, for animation
            aniTimer.Enabled = false;
            aniTimer.Interval = 50;
            aniTimer.Tick += new EventHandler(aniTimerTick);
            // initialize the control so that a value is displayed 
            Value = 'A';
        }
        /// <summary>
        /// Constructor, initializes backbuffer and other resources
        /// </summary>
        public abcScroll()
        {
            this.InitializeComponent();
            origLoc = new Point(0, 0);
            CreateBackBuffer();
        }
        /// <summary>
        /// Clean resources of back buffer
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
        /// Allocate resources for backbuffer
        /// </summary>
        private void CreateBackBuffer()
        {
            CleanupBackBuffer();
            m_backBufferBitmap = new Bitmap(Width, Height);
            m_backBuffer = Graphics.FromImage(m_backBufferBitmap);
        }
        /// <summary>
        /// Avoids drawing to the background..
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        /// <summary>
        /// Resizing event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }
        /// <summary>
        /// Refresh the form..
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
        }

        /// <summary>
        /// Handles the drawing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            
            CreateBackBuffer();
            if (m_backBuffer != null)
            {
                // to enable transparency, we draw the parent also
                IControlBackground background = this.Parent as TransparentObjects.IControlBackground;
                // take the parent's background image, if the parent has one to give
                if (background != null && background.BackgroundImage != null)
                {
                    m_backBuffer.DrawImage(background.BackgroundImage, new Rectangle(0, 0, this.Width, this.Height), new Rectangle(this.Location.X, this.Location.Y, this.Width, this.Height), GraphicsUnit.Pixel);
                    
                }
                else
                {
                    m_backBuffer.Clear(this.BackColor);
                }
                // Draw the abcString starting from text offset values
                using (SolidBrush fontBrush = new SolidBrush(this.ForeColor))
                {
                    // Each letter gets a band of Height/26 px, and any remainder is left blank at
                    // the bottom. For example, Height 260 gives 10 px, and letter i starts at
                    // TextOffset.Y + 10*i.
                    int letterHeight = this.Height/this.alphabets.Length;
                    for (int i = 0; i < this.alphabets.Length; i++)
                    {
                        m_backBuffer.DrawString(alphabets[i].ToString(), this.Font, fontBrush, new RectangleF(textOffset_.X, textOffset_.Y + i * letterHeight, this.Width, letterHeight));
                    }
                }
            }
            else
            {
                base.OnPaint(e);
            }
            // draw back buffer to screen
            e.Graphics.DrawImage(m_backBufferBitmap, 0, 0);
            CleanupBackBuffer();
        }
        /// <summary>
        /// Controls the movement of the letters.
        /// </summary>
        public Point TextOffset
        {
            get { return this.textOffset_; }
            set { this.textOffset_ = value; }
        }
        /// <summary>
        /// Event for handling of a value change
        /// </summary>
        public event EventHandler ValueChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { valueChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { valueChangedHandler -= value; }
        }
        /// <summary>
        /// Maps the mouse position on the Y axis linearly to a letter
        /// and stores it as the char value of this abcScroll.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void abcScroll_MouseMove(object sender, MouseEventArgs e)
        {
            // Positions outside the control leave the value unchanged. This handler neither
            // repaints nor raises ValueChanged.
            if (e.X < this.Width && e.Y < this.Height)
            {
                // if mouse is in the upper corner then set A to 'A'
                if (e.Y<17){ value_ = 'A'; }
                // if mouse is in the bottom corder then set Z to 'Z'
                else if (e.Y > Height - 10) { value_ = 'Z'; }
                
                else
                {
                    // the letter whose band, as OnPaint draws them, lies under the pointer
                    value_ = (char)(fchar + Math.Min((e.Y - textOffset_.Y) / (Height / alphabets.Length), alphabets.Length - 1));
                }
            }
        }
        /// <summary>
        /// When the user selects a character with the mouse, the value changed handler is called.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // notify the subscribers of the selected value, if there are any
            if (valueChangedHandler != null)
                valueChangedHandler(this, e);
        }
        /// <summary>
        /// Property
        /// </summary>
        public char Value
        {
            get { return this.value_; }
            set { this.value_ = value; }
        }
        /// <summary>
        /// Sets the animation speed. 
        /// </summary>
        public int AnimationSpeed
        {
            get { return this.aniSpeed_; }
            set { this.aniSpeed_ = value; }
        }
        /// <summary>
        /// animation left, right or fade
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
        /// stop the animation, mark this abcScroll as shown and take the current text offset as origin
        /// </summary>
        public void resetAni()
        {
            aniTimer.Enabled = false;
            hidden = false;
            // The current offset becomes the shown origin, so call this while the letters sit at
            // their shown position.
            origLoc=textOffset_;
            lastOrder = abcScroll.order.show;
            
        }
        /// <summary>
        /// hide and apply animation to it
        /// </summary>
        public void hide()
        {
            // lastOrder holds the latest request. When the animation finishes, the tick reverses
            // it if the request differs.
            lastOrder = order.hide;
            if (!hidden)
            {
                if (hidStyle_ == hideType.toLeft) way = -1;
                else if (hidStyle_ == hideType.toRight) way = 1;
                // fade slides like toLeft, so a later show brings the letters back
                else way = -1;
                aniTimer.Enabled = true;
            }
        }

        /// <summary>
        /// show this and apply animation effect to it
        /// </summary>
        public void show()
        {
            lastOrder = order.show;
            if (hidden)
            {
                if (hidStyle_ == hideType.toLeft) way = 1;
                else if (hidStyle_ == hideType.toRight) way = -1;
                else way = 1;
                aniTimer.Enabled = true;
            }
        }
        /// <summary>
        /// The timer settings, animation speed is settable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aniTimerTick(object sender, EventArgs e)
        {
            // The control ignores input during the animation. Only a finished show enables it
            // again.
            Enabled = false;
            // hidden describes the state before this animation, so true means the letters are
            // sliding back in.
            if (hidden) // if we are doing the showing animation
            {
                if (textOffset_.X != origLoc.X)
                {
                    // The last step is cut short, so the offset lands on the target whatever
                    // aniSpeed_ is. For example, 16 px at the default 2 takes 8 ticks of 50 ms
                    // each, and at 3 it takes 6.
                    textOffset_ = new Point(textOffset_.X + (way) * Math.Min(aniSpeed_, Math.Abs(origLoc.X - textOffset_.X)), textOffset_.Y);
                    Invalidate();
                    return;
                }
                aniTimer.Enabled = false;
                hidden = false;
                Enabled = true;
                if (lastOrder != order.show) hide();
                return;
            }
            else // if we are doing the hiding animation
            {
                // Hiding moves the text hideDepth pixels from the origin in the direction of way.
                if (textOffset_.X != origLoc.X + (way) * hideDepth)
                {
                    textOffset_ = new Point(textOffset_.X + way * Math.Min(aniSpeed_, Math.Abs(origLoc.X + (way) * hideDepth - textOffset_.X)), textOffset_.Y);
                    Invalidate();
                    return;
                }
                
                aniTimer.Enabled = false;
                hidden = true;
                // Unlike abcGrid, a finished hide raises no event. It only honors a show requested
                // meanwhile.
                if (lastOrder != order.hide) show();
                return; 
            }
            
        }
    }
}
