/*
 * Builds an about dialog as a column of transparent labels and a donate image, each placed just
 * below the one before it. Clicking the image or the update label opens a web page through
 * xdg-open. On a landscape or square screen every font is 2 points smaller. The labels keep their
 * shadow effect only when the skin file name starts with "Mani".
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using TransparentObjects;


using Languages;

namespace TouchLaunch {
    class AboutDialog : SlaveDialog {
        public AboutDialog(Form parent, String versionnum, String skinFile) : base(parent) {
            // Becomes 2 when the screen is at least as wide as it is tall, and is subtracted from
            // every font size below.
            int small = 0;

            if (Screen.PrimaryScreen.Bounds.Width >= Screen.PrimaryScreen.Bounds.Height)
                small = 2;

            TransparentLabel title = new TransparentLabel();
            title.Text = "TouchLaunch";
            title.ForeColor = this.ForeColor;
            title.Font = new Font(this.Font.Name, 22 - small, FontStyle.Bold);
            title.TextAlign = ContentAlignment.TopLeft;
            title.Location = new Point(this.Width / 24, this.Height / 64);
            title.AutoResize(false, 0);
            this.Controls.Add(title);

            String newline = "\r\n";
            TransparentLabel aboutLabel = new TransparentLabel();
            aboutLabel.Text = "Version: " + versionnum + newline + "Alex Sample" + newline + "Copyright(c) 2008" + newline + "All Rights Reserved.";
            // A landscape screen gets shorter text lines to fit the lower height.
            if (Screen.PrimaryScreen.Bounds.Width >= Screen.PrimaryScreen.Bounds.Height)
                aboutLabel.Text = "Version: " + versionnum + newline + "Alex Sample  " + newline + "Copyright(c) 2008. All Rights Reserved.";
                    
            aboutLabel.ForeColor = this.ForeColor;
            aboutLabel.Font = new Font(this.Font.Name, 12 - small, FontStyle.Bold);
            aboutLabel.TextAlign = ContentAlignment.TopLeft;
            // Each control's Y is the previous control's Y plus its height, so the labels'
            // AutoResize calls must run before the next position is worked out.
            aboutLabel.Location = new Point(this.Width / 24, title.Height + this.Height / 64);
            aboutLabel.AutoResize(false, 5);
            this.Controls.Add(aboutLabel);

            TransparentLabel donateLabel = new TransparentLabel();
            donateLabel.Text = "If you like it, please Donate:";
            donateLabel.Font = new Font(this.Font.Name, 10 - small, FontStyle.Bold);
            donateLabel.TextAlign = ContentAlignment.TopLeft;
            donateLabel.AutoResize(false, 0);
            donateLabel.ForeColor = this.ForeColor;
            donateLabel.Location = new Point(this.Width / 24, aboutLabel.Location.Y + aboutLabel.Height);
            this.Controls.Add(donateLabel);

            AlphaPng.AlphaImageControl paypal = new AlphaPng.AlphaImageControl();
            // A screen exactly 480 pixels wide gets the larger VGA button image.
            if (Screen.PrimaryScreen.Bounds.Width == 480)
                paypal.RelativeImageFilePath = "gfx\\btn_donateCC_LG_VGA.gif";
            else
                paypal.RelativeImageFilePath = "gfx\\btn_donateCC_LG.gif";
            paypal.Location = new Point(donateLabel.Location.X, donateLabel.Location.Y + donateLabel.Height);
            paypal.Click += new EventHandler(Donate);
            this.Controls.Add(paypal);

            TransparentLabel xdalabel = new TransparentLabel();
            xdalabel.Text = "Click here to check updates" + newline + "from xda-developers.com";
            xdalabel.Font = new Font(this.Font.Name, 12 - small, FontStyle.Underline);
            xdalabel.TextAlign = ContentAlignment.TopLeft;
            xdalabel.AutoResize(false, 0);
            xdalabel.ForeColor = Color.Red;
            xdalabel.Location = new Point(this.Width / 24, paypal.Location.Y + paypal.Height + this.Height / 32);
            xdalabel.Click += new EventHandler(GoToXdaDev);
            this.Controls.Add(xdalabel);

            // Substring(0,4) needs a skin file name of at least four characters.
            if(skinFile.Substring(0,4)!="Mani") {
                title.ShadowEffect = false;
                aboutLabel.ShadowEffect = false;
                donateLabel.ShadowEffect = false;
                xdalabel.ShadowEffect = false;
            }
        }

        /// <summary>
        /// Starts xdg-open with the donation link. Disposing the Process object only frees the
        /// handle; the launched program keeps running.
        /// </summary>
        private void Donate(object sender, EventArgs e) {
            var pStartInfo = new ProcessStartInfo("xdg-open", "https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=YOUR_PAYPAL_BUTTON_ID&lc=GB&item_name=coding%20Aid&currency_code=EUR&bn=PP%2dDonationsBF%3abtn_donate_LG%2egif%3aNonHosted");
            var myProcess = new Process();
            myProcess.StartInfo = pStartInfo;
            myProcess.Start();
            myProcess.Dispose();
        }

        /// <summary>
        /// Opens the forum thread for update checks in the same way as Donate.
        /// </summary>
        private void GoToXdaDev(object sender, EventArgs e) {
            var pStartInfo = new ProcessStartInfo("xdg-open", "http://forum.xda-developers.com/archive/index.php/t-437773.html");
            var myProcess = new Process();
            myProcess.StartInfo = pStartInfo;
            myProcess.Start();
            myProcess.Dispose();
        }
    }
}
