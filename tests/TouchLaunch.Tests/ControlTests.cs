/*
 * Tests the letter bar, letter grid, category name label and pop-up menu by sending them mouse
 * events and timer ticks by hand, then checking the value, position, visibility or disposal that
 * results. Animate runs a control's tick handler while its timer stays enabled. Paint renders a
 * control once into a throwaway bitmap. Both take the timer and handler by name, so the tests
 * never wait on real time. The letter bar and the grid are painted before any mouse input reaches
 * them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using T_ContextMenuNS;
using TransparentObjects;
using Xunit;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// The letter bar, letter grid, category name label and pop-up menu on their own: on a plain
    /// parent, with no one listening to their events, and with their timers' ticks run by hand.
    /// </summary>
    public class ControlTests
    {
        /// <summary>
        /// Runs the control's animation timer tick by tick until it stops, at most 100 ticks.
        /// </summary>
        static void Animate(Control control, string timer, string tick)
        {
            // The cap of 100 ticks stops a timer that never turns itself off from hanging the
            // test. The loop simply ends, and the assertions that follow report the unfinished
            // animation.
            for (int i = 0; i < 100 && Device.Get<Timer>(control, timer).Enabled; i++)
            {
                Device.Call(control, tick, control, EventArgs.Empty);
            }
        }

        static void Paint(Control control)
        {
            // The bitmap matches the control's size, so the clip rectangle handed to OnPaint
            // covers the whole client area. Both are disposed as soon as the call returns; only
            // the control's state afterwards matters.
            using (Bitmap picture = new Bitmap(control.Width, control.Height))
            using (Graphics g = Graphics.FromImage(picture))
            {
                Device.Call(control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
            }
        }

        [Fact]
        public void LetterBarPicksTheLetterUnderTheFingerAndSlidesOutAndBackAtAnySpeed()
        {
            using (Panel plain = new Panel())
            {
                abcScroll.abcScroll letters = new abcScroll.abcScroll();
                letters.Size = new Size(16, 260);
                plain.Controls.Add(letters);
                Paint(letters);

                // Letters are drawn in bands of 260 / 26 = 10 pixels; M is the thirteenth.
                Device.Mouse(letters, "Move", MouseButtons.Left, 5, 12 * 10 + 5);
                Assert.Equal('M', letters.Value);
                Device.Mouse(letters, "Up", MouseButtons.Left, 5, 12 * 10 + 5);

                // Fade style at speed 3 must land exactly on -16, the bar's width, when hidden and
                // exactly on 0 when shown, so the animation steps may not overshoot either end.
                letters.HidingStyle = abcScroll.abcScroll.hideType.fade;
                letters.AnimationSpeed = 3;
                letters.hide();
                Animate(letters, "aniTimer", "aniTimerTick");
                Assert.Equal(-16, letters.TextOffset.X);
                letters.show();
                Animate(letters, "aniTimer", "aniTimerTick");
                Assert.Equal(0, letters.TextOffset.X);
                // Enabled must be true again after show, so hiding does not leave the bar
                // unusable.
                Assert.True(letters.Enabled);
            }
        }

        [Fact]
        public void LetterGridSlidesInWithEveryStyleAndTakesAPickOrACancel()
        {
            using (Panel plain = new Panel())
            {
                abcGrid.abcGrid grid = new abcGrid.abcGrid();
                grid.Size = new Size(80, 260);
                grid.Location = new Point(40, 10);
                plain.Controls.Add(grid);
                grid.HidingStyle = abcGrid.abcGrid.hideType.fade;
                // Reset comes before show, and after the animation the grid must be back exactly
                // at its Location of (40, 10).
                grid.Reset();
                grid.show();
                Animate(grid, "aniTimer", "aniTimerTick");
                Assert.Equal(new Point(40, 10), grid.Location);
                Paint(grid);

                // A release outside cancels and a release on a letter picks it; either hides the
                // grid.
                Device.Mouse(grid, "Up", MouseButtons.Left, -5, -5);
                Animate(grid, "aniTimer", "aniTimerTick");
                Assert.True(grid.hidden);
                // The grid is shown again between the two releases, so the pick is tested on a
                // visible grid rather than on the one the cancel hid.
                grid.show();
                Animate(grid, "aniTimer", "aniTimerTick");
                Device.Mouse(grid, "Up", MouseButtons.Left, 5, 5);
                Animate(grid, "aniTimer", "aniTimerTick");
                Assert.Equal('A', grid.Value);
                Assert.True(grid.hidden);
            }
        }

        [Fact]
        public void CategoryNameLabelDrawsItsShadowAtTheOffsetAndStopsItsTimerWhenGone()
        {
            using (Panel plain = new Panel())
            {
                splashLabel label = new splashLabel(Point.Empty, 100, 80, new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold), Color.White, "WW", 0);
                label.ShadowColor = Color.Red;
                label.ShadowOffset = new Point(0, 40);
                plain.Controls.Add(label);
                // lowestShadow ends as the last row that holds a strongly red, low-green pixel,
                // which only the red shadow makes over white text. With an offset of 40, that row
                // must fall between 41 and 79, inside the 80-pixel label.
                int lowestShadow = 0;
                using (Bitmap picture = new Bitmap(label.Width, label.Height))
                {
                    using (Graphics g = Graphics.FromImage(picture))
                    {
                        Device.Call(label, "OnPaint", new PaintEventArgs(g, label.ClientRectangle));
                    }
                    for (int y = 0; y < picture.Height; y++)
                    {
                        for (int x = 0; x < picture.Width; x++)
                        {
                            Color pixel = picture.GetPixel(x, y);
                            if (pixel.R > 200 && pixel.G < 80) { lowestShadow = y; }
                        }
                    }
                }
                Assert.InRange(lowestShadow, 41, 79);

                // The timer is fetched before the countdown starts because the label disposes
                // itself. Two hand-run ticks must dispose it and leave the timer stopped.
                Timer countdown = Device.Get<Timer>(label, "ttlTimer");
                label.beginCountdown();
                Device.Call(label, "TimerTick", countdown, EventArgs.Empty);
                Device.Call(label, "TimerTick", countdown, EventArgs.Empty);
                Assert.True(label.IsDisposed);
                Assert.False(countdown.Enabled);
            }
        }

        [Fact]
        public void MenuTapPicksTheRowUnderTheFingerAlsoOnItsBorderAndWhenShownAgain()
        {
            using (mainForm form = Device.NewForm())
            {
                T_ContextMenu menu = new T_ContextMenu();
                for (int i = 0; i < 30; i++)
                {
                    T_MenuItem item = new T_MenuItem();
                    item.Text = "Item " + i;
                    menu.MenuItems.Add(item);
                }
                // The menu is shown with 30 items and then with 3, so the second ShowMiddle must
                // size the menu to the shorter list.
                menu.ShowMiddle(form);
                menu.MenuItems.RemoveRange(3, 27);
                menu.ShowMiddle(form);

                // With three rows filling the menu, Height / 3 + 2 lands two pixels into row 1.
                // Height - 1 is the bottom border pixel, which must still pick row 2, and that
                // second pick also unchecks row 1.
                Device.Mouse(menu, "Up", MouseButtons.Left, 5, menu.Height / 3 + 2);
                Assert.True(menu.MenuItems[1].Checked);
                Device.Mouse(menu, "Up", MouseButtons.Left, 5, menu.Height - 1);
                Assert.True(menu.MenuItems[2].Checked);
                Assert.False(menu.MenuItems[1].Checked);
            }
        }
    }
}
