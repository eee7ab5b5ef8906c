/*
 * Checks on the main form that the list, the letter bar, the pop-up menus and the options list all
 * fit inside the client area. AssertInside compares top, bottom and right edges with the client
 * size. Menu builds a menu with the given number of plain items. The options dialog is measured
 * and closed from a timer tick armed before menuOptions_Click, so its size is known once that call
 * returns.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AppSettingsNS;
using Scroller;
using T_ContextMenuNS;
using TransparentObjects;
using Xunit;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// The device's screen geometry: everything lies inside the client area, below the menu bar.
    /// </summary>
    public class GeometryTests : IDisposable
    {
        readonly mainForm form = Device.NewForm();

        public void Dispose()
        {
            form.Dispose();
        }

        static T_ContextMenu Menu(int items)
        {
            T_ContextMenu menu = new T_ContextMenu();
            for (int i = 0; i < items; i++)
            {
                T_MenuItem item = new T_MenuItem();
                item.Text = "Item " + i;
                menu.MenuItems.Add(item);
            }
            return menu;
        }

        void AssertInside(Control control)
        {
            Assert.InRange(control.Top, 0, form.ClientSize.Height);
            Assert.InRange(control.Bottom, 0, form.ClientSize.Height);
            Assert.InRange(control.Right, 0, form.ClientSize.Width);
        }

        [Fact]
        public void ListLetterBarAndMenusStayInsideTheClientArea()
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Width, form.ClientSize.Width);
            // A client area shorter than the form leaves room for the menu bar, and everything
            // must fit below it.
            Assert.True(form.ClientSize.Height < form.Height);
            AssertInside(Device.Get<KListControl>(form, "mainList"));
            // The letter bar spans the full client height.
            Assert.Equal(form.ClientSize.Height, Device.Get<abcScroll.abcScroll>(form, "abcIndexer").Height);

            T_ContextMenu bottomRight = Menu(5);
            bottomRight.ShowOnRightBottom(form);
            // ShowOnRightBottom puts the menu's bottom edge exactly on the client area's bottom.
            Assert.Equal(form.ClientSize.Height, bottomRight.Bottom);
            AssertInside(bottomRight);

            T_ContextMenu middle = Menu(5);
            middle.ShowMiddle(form);
            AssertInside(middle);

            // Thirty items are more than the screen holds, and ShowMiddle must still keep the menu
            // inside.
            T_ContextMenu tall = Menu(30);
            tall.ShowMiddle(form);
            AssertInside(tall);

            T_ContextMenu atTouch = Menu(5);
            // A touch at the form's right edge, 5 pixels above the bottom, must still place the
            // whole menu inside.
            atTouch.Show(form, new Point(form.Width, form.ClientSize.Height - 5));
            AssertInside(atTouch);
        }

        [Fact]
        public void OptionsListIsAsWideAsTheScreen()
        {
            Timer look = new Timer();
            Size options = Size.Empty;
            look.Interval = 300;
            look.Tick += delegate
            {
                look.Enabled = false;
                SlaveDialog dialog = Application.OpenForms.OfType<SlaveDialog>().Single();
                options = dialog.Controls.OfType<OptionList>().Single().Size;
                dialog.Close();
            };
            using (new Restore("settings.cfg"))
            {
                look.Enabled = true;
                Device.Call(form, "menuOptions_Click", form, EventArgs.Empty);
            }
            Assert.Equal(Screen.PrimaryScreen.Bounds.Width, options.Width);
            Assert.Equal(form.ClientSize.Height, options.Height);
        }
    }
}
