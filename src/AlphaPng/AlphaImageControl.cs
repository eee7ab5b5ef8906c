/*
 * Shows an AlphaImage by painting it straight onto the parent control's surface while the control
 * itself stays hidden. It also turns the parent's mouse events that fall inside its bounds into
 * its own mouse and click events. Setting Image, RelativeImageFilePath or
 * ExecutingAssemblyResourceName loads the picture and resizes the control. OnParentChanged then
 * hooks Paint and the mouse events of whatever control holds it. The press position recorded in
 * Parent_MouseDown is shared state that decides whether later move, release and click events are
 * passed on.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;
namespace AlphaPng {
    public class AlphaImageControl : System.Windows.Forms.UserControl {
        private System.ComponentModel.IContainer components = null;
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        }
        #endregion
        public AlphaImageControl() {
            InitializeComponent();
        }
        AlphaImage _image;
        string _imagePath;
        string _imageResource;
        /// <summary>
        /// The control is hidden and only lends its Bounds; the picture appears through
        /// Parent_Paint, so invalidating the parent is what makes a new image show up.
        /// </summary>
        public AlphaImage Image {
            get { return _image; }
            set {
                _image = value;
                this.Size = _image.Size;
                this.Visible = false;
                this.Refresh();
                if (this.Parent != null) this.Parent.Invalidate();
            }
        }
        public string RelativeImageFilePath {
            get { return _imagePath; }
            set {
                _imagePath = value;
                string path;
                // Resolves the name against the folder of the assembly holding this code: with
                // that folder C:\App and value img\logo.png, the file read is C:\App\img\logo.png.
                path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                this.Image = AlphaImage.CreateFromFile(path + "\\" + value);
            }
        }
        public string ExecutingAssemblyResourceName {
            get { return _imageResource; }
            set {
                _imageResource = value;
                this.Image = AlphaImage.CreateFromAssemblyResource(Assembly.GetExecutingAssembly(), _imageResource);
            }
        }
        /// <summary>
        /// Remembers which control the handlers were attached to. By the time OnParentChanged runs,
        /// Parent already names the new control, so the old one could not be detached otherwise.
        /// </summary>
        System.Windows.Forms.Control _parent;
        protected override void OnParentChanged(EventArgs e) {
            base.OnParentChanged(e);
            // Runs whenever the parent changes: the handlers leave the old parent and attach to
            // the new Parent, if there is one.
            if (_parent != null) {
                // A freshly built delegate removes the earlier one because delegates compare equal
                // by target and method.
                _parent.Paint -= new System.Windows.Forms.PaintEventHandler(Parent_Paint);
                _parent.Click -= new System.EventHandler(Parent_Click);
                _parent.MouseUp -= new System.Windows.Forms.MouseEventHandler(Parent_MouseUp);
                _parent.MouseDown -= new System.Windows.Forms.MouseEventHandler(Parent_MouseDown);
                _parent.MouseMove -= new System.Windows.Forms.MouseEventHandler(Parent_MouseMove);
            }
            _parent = this.Parent;
            if (this.Parent == null) return;
            this.Parent.Paint += new System.Windows.Forms.PaintEventHandler(Parent_Paint);
            this.Parent.Click += new System.EventHandler(Parent_Click);
            this.Parent.MouseUp += new System.Windows.Forms.MouseEventHandler(Parent_MouseUp);
            this.Parent.MouseDown += new System.Windows.Forms.MouseEventHandler(Parent_MouseDown);
            this.Parent.MouseMove += new System.Windows.Forms.MouseEventHandler(Parent_MouseMove);
        }
        /// <summary>
        /// Positions in the parent's coordinates: downX/downY is the last press, and upX/upY is the
        /// latest point seen by a press, move or release.
        /// </summary>
        int downX, downY, upX, upY;
        private void Parent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
            downX = upX = e.X;
            downY = upY = e.Y;
            if (this.Bounds.Contains(e.X, e.Y)) {
                // Shifts to control coordinates: a press at (50,40) on the parent with Bounds at
                // (30,20) arrives as (20,20). Click count and wheel delta are passed as 0.
                this.OnMouseDown(new System.Windows.Forms.MouseEventArgs(e.Button, 0, e.X - this.Bounds.X, e.Y - this.Bounds.Y, 0));
            }
        }
        private void Parent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
            upX = e.X;
            upY = e.Y;
            // A release is only forwarded when the press also began inside the image, so dragging
            // into it from outside does nothing.
            if (this.Bounds.Contains(downX, downY)) {
                if (this.Bounds.Contains(e.X, e.Y)) {
                    this.OnMouseUp(new System.Windows.Forms.MouseEventArgs(e.Button, 0, e.X - this.Bounds.X, e.Y - this.Bounds.Y, 0));
                }
            }
        }
        private void Parent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
            upX = e.X;
            upY = e.Y;
            if (this.Bounds.Contains(downX, downY)) {
                if (this.Bounds.Contains(e.X, e.Y)) {
                    this.OnMouseMove(new System.Windows.Forms.MouseEventArgs(e.Button, 0, e.X - this.Bounds.X, e.Y - this.Bounds.Y, 0));
                }
            }
        }
        /// <summary>
        /// Raises Click only when both the press point and the latest recorded point lie inside
        /// Bounds.
        /// </summary>
        private void Parent_Click(object sender, EventArgs e) {
            if (this.Bounds.Contains(downX, downY)) {
                if (this.Bounds.Contains(upX, upY)) {
                    this.OnClick(e);
                }
            }
        }
        private void Parent_Paint(object sender, System.Windows.Forms.PaintEventArgs e) {
            // Coordinates are the parent's, so the image is drawn where the hidden control sits,
            // starting at Left, Top.
            _image.Draw(e.Graphics, new Rectangle(this.Left, this.Top, _image.Size.Width + this.Left, _image.Size.Height + this.Top));
        }
    }
}
