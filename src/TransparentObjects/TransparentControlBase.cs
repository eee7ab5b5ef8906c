/*
 * Gives controls a faked transparent background. Before painting, a control copies the region
 * under its Bounds from its own bg bitmap, or else from the parent's background image. It falls
 * back to the parent's back color when neither is available. Text and parent changes force a
 * repaint so the copied background is refreshed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace TransparentObjects
{
    public class TransparentControlBase : Control
    {
        protected bool HasBackground = false;
        protected Bitmap bg;   
        public int x = 0;
        public int y = 0;

        public Bitmap ovBg
        {
            set
            {
                bg = value;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (bg != null)
            {
                e.Graphics.DrawImage(bg, x, y, Bounds, GraphicsUnit.Pixel);
            }
            else
            {
                IControlBackground ctl = this.Parent as IControlBackground;
                if (ctl == null || ctl.BackgroundImage == null)
                    e.Graphics.Clear(Parent.BackColor);
                else
                {
                    // Once set, HasBackground stays true, and TransparentLabel then draws its text
                    // straight onto the screen graphics.
                    HasBackground = true;
                    e.Graphics.DrawImage(ctl.BackgroundImage, 0, 0, Bounds, GraphicsUnit.Pixel);
                }
            }
        }
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);

            Invalidate();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);

            Invalidate();
        }
    }
}
