/*
 * Provides two helpers for the transparent controls. splashLabel is a label that disposes itself
 * after a set number of 100 ms timer ticks once its countdown starts. SlaveDialog is a borderless
 * form sized like its parent, with a single OK menu item that closes it. SlaveDialog reads its
 * background images from the parent form through IControlBackground. It paints the parent's image,
 * or the parent's back color, on its own surface.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TransparentObjects
{
    public class splashLabel : TransparentLabel
    {
        protected System.Windows.Forms.Timer ttlTimer;
        protected int ttlcount;
        protected int ttlLimit;

        /// <summary>
        /// Uses the given size and creates an empty bitmap of that size as bg, which the base
        /// OnPaintBackground draws. While bg is set, HasBackground stays false, so TransparentLabel
        /// paints through its off-screen path.
        /// </summary>
        public splashLabel(Point location, int width, int height, Font font, Color forecolor, string text, int TTL)
        {
            bg = new Bitmap(width, height);
            format = new StringFormat();
            Location = location;
            Width = width;
            Height = height;
            Font = font;
            ForeColor = forecolor;
            Text = text;
            ttlcount = 0;
            // TTL counts ticks, not milliseconds: with the 100 ms interval, a TTL of 30 disposes
            // the label on the 32nd tick, about 3.2 seconds after beginCountdown.
            ttlLimit = TTL;
            ttlTimer = new Timer();
            ttlTimer.Interval = 100;
            ttlTimer.Tick += new EventHandler(TimerTick);
            // The timer stays off until beginCountdown is called, so until then the label stays up
            // indefinitely.
            ttlTimer.Enabled = false;
        }

        /// <summary>
        /// AutoResize measures Text in Font, so both must be set before it runs; the background
        /// bitmap then takes the measured size.
        /// </summary>
        public splashLabel(Point location, Font font, Color forecolor, string text, int TTL)
        {
            format = new StringFormat();
            Location = location;
            Font = font;
            ForeColor = forecolor;
            Text = text;
            this.AutoResize(false, 0);
            bg = new Bitmap(this.Width, this.Height);
            ttlcount = 0;
            ttlLimit = TTL;
            ttlTimer = new Timer();
            ttlTimer.Interval = 100;
            ttlTimer.Tick += new EventHandler(TimerTick);
            ttlTimer.Enabled = false;
        }

        public void beginCountdown()
        {
            ttlTimer.Enabled = true;
        }

        private void TimerTick(object sender, EventArgs e)
        {

            if (ttlcount > ttlLimit)
            {
                // The timer goes with the label, so no tick comes after the label is gone.
                ttlTimer.Dispose();
                if (bg != null)
                    bg.Dispose();

                // The label disposes itself from inside its own tick handler, after its timer and
                // bitmap have been released.
                this.Dispose();
            }
            else
            {
                ttlcount++;
            }

        }



    }

    /// <summary>
    /// Expects a parent form that implements IControlBackground; every background property and
    /// OnPaint read through that cast.
    /// </summary>
    public class SlaveDialog : System.Windows.Forms.Form, IControlBackground
    {

        protected Form parent_;

        public SlaveDialog(Form parent)
        {
            parent_ = parent;
            // Every form fills the screen on the device, without a frame of its own, so the dialog
            // takes its parent's size.
            this.FormBorderStyle = FormBorderStyle.None;
            this.Size = parent.Size;
            this.Font = parent.Font;
            this.ForeColor = parent.ForeColor;
            this.BackColor = parent.BackColor;
            //create a menu and stuff for the slave form.
            MainMenu MainMenu = new MainMenu();
            // The single OK menu item closes the form.
            MenuItem ok = new MenuItem();
            ok.Text = "OK";
            ok.Click += new System.EventHandler(menuok_Click);
            MainMenu.MenuItems.Add(ok);
            this.Menu = MainMenu;
        }

        /// <summary>
        /// Child controls are disposed whatever the value of disposing, before the base form's own
        /// cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            //clean up the slave form's controls.
            if (this.Controls != null && this.Controls.Count != 0)
            {
                // A disposed control leaves Controls, so the loop runs over a copy.
                foreach (Control con in new System.Collections.ArrayList(this.Controls))
                {
                    con.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void menuok_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Passes the parent's images through, so anything asking this dialog for a background gets
        /// the same images as the parent.
        /// </summary>
        public System.Drawing.Image BackgroundImage
        {
            get
            {
                IControlBackground ctl = this.parent_ as IControlBackground;
                return ctl.BackgroundImage;
            }
        }
        public Image DarkerBackgroundImage
        {
            get
            {
                IControlBackground ctl = this.parent_ as IControlBackground;
                return ctl.DarkerBackgroundImage;
            }

        }
        public Image BrighterBackgroundImage
        {
            get
            {
                IControlBackground ctl = this.parent_ as IControlBackground;
                return ctl.BrighterBackgroundImage;
            }

        }

        /// <summary>
        /// Draws the parent's image unscaled at the top-left corner, or clears to the parent's back
        /// color when there is none; base.OnPaint runs afterwards so Paint handlers draw on top.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            IControlBackground ctl = this.parent_ as IControlBackground;

            if (ctl.BackgroundImage != null)
            {
                e.Graphics.DrawImage(ctl.BackgroundImage, 0, 0);
            }
            else
                e.Graphics.Clear(parent_.BackColor);

            base.OnPaint(e);

        }
    }
}
