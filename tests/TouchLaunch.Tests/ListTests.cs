/*
 * Drives the main form's program list with simulated taps, holds, drags and right clicks. It
 * checks selection, launches recorded from the shell, the item menu, category changes and the
 * scroll offset. Each test gets a fresh form and its list. RowY gives the middle of a row, Offset
 * reads m_offset, and Drag sends a down, the moves and an up through the given points. Holds and
 * glides are advanced by pumping messages for a set time.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Filetools;
using Scroller;
using T_ContextMenuNS;
using Xunit;
using KListItem = Scroller.KListControl.KListItem;

namespace TouchLaunch.Tests
{
    /// <summary>
    /// The program list as the main screen joins it: taps, holds, swipes, scrolling and letters.
    /// </summary>
    public class ListTests : IDisposable
    {
        readonly mainForm form = Device.NewForm();
        readonly KListControl list;

        public ListTests()
        {
            list = Device.Get<KListControl>(form, "mainList");
        }

        public void Dispose()
        {
            form.Dispose();
        }

        int RowY(int row)
        {
            // This gives the middle of a row, away from its borders. With ItemHeight 40, row 2 is
            // at 2 × 40 + 20 = 100.
            return row * list.ItemHeight + list.ItemHeight / 2;
        }

        int Offset
        {
            get { return Device.Get<int>(list, "m_offset"); }
        }

        void Drag(params Point[] points)
        {
            Device.Mouse(list, "Down", MouseButtons.Left, points[0].X, points[0].Y);
            for (int i = 1; i < points.Length; i++) { Device.Mouse(list, "Move", MouseButtons.Left, points[i].X, points[i].Y); }
            Point last = points[points.Length - 1];
            Device.Mouse(list, "Up", MouseButtons.Left, last.X, last.Y);
        }

        string Shortcut(KListItem item)
        {
            // Main list items carry a MyFileInfo, whose full path is what the shell log records.
            return ((MyFileInfo)item.Value).GetFullName();
        }

        [Fact]
        public void FirstTapSelectsAndATapOnTheSelectedItemRunsIt()
        {
            string log = Device.RecordShell();
            list.FirstTap = KListControl.Action.Select;
            Device.Tap(list, 20, RowY(1));
            KListItem first = list.SelectedItem;
            Assert.True(first.Selected);
            Assert.Equal(new Point(20, RowY(1)), list.LastMousePoint);
            Device.Tap(list, 20, RowY(2));
            KListItem second = list.SelectedItem;
            Assert.NotSame(first, second);
            Assert.False(first.Selected);

            // A tap on the row that is already selected launches it: one shell call, the full path
            // followed by a newline.
            Device.Tap(list, 20, RowY(2));
            Assert.Equal(Shortcut(second) + "\n", Device.Recorded(log));
        }

        [Fact]
        public void FirstTapRunRunsAtOnce()
        {
            string log = Device.RecordShell();
            list.FirstTap = KListControl.Action.Run;
            Device.Tap(list, 20, RowY(3));
            Assert.True(list.SelectedItem.Selected);
            Assert.Equal(Shortcut(list.SelectedItem) + "\n", Device.Recorded(log));
        }

        [Fact]
        public void HoldAndRightButtonOpenTheItemMenu()
        {
            Device.Mouse(list, "Down", MouseButtons.Left, 20, RowY(2));
            // 200 ms down is too short to open the menu. After 800 ms in total the hold opens it,
            // and the release that follows leaves it open.
            Device.Pump(200);
            Assert.Empty(form.Controls.OfType<T_ContextMenu>());
            Device.Pump(600);
            Device.Mouse(list, "Up", MouseButtons.Left, 20, RowY(2));
            Assert.Single(form.Controls.OfType<T_ContextMenu>());
            Assert.True(list.SelectedItem.Selected);
            Assert.Equal(RowY(2), list.LastMousePoint.Y);

            Device.Mouse(list, "Down", MouseButtons.Right, 20, RowY(4));
            Device.Mouse(list, "Up", MouseButtons.Right, 20, RowY(4));
            // The right click opens a second menu, so two are on the form, and LastMousePoint
            // follows the click to row 4.
            Assert.Equal(2, form.Controls.OfType<T_ContextMenu>().Count());
            Assert.Equal(RowY(4), list.LastMousePoint.Y);
        }

        [Fact]
        public void SwipesChangeTheCategoryAndShortOnesDoNothing()
        {
            List<string> categories = Device.Get<List<string>>(form, "categories");
            int y = RowY(1);
            // A right-to-left swipe with some vertical drift steps back from the first category
            // and wraps to the last. The left-to-right swipe then wraps forward to 0.
            Drag(new Point(list.Width - 10, y), new Point(list.Width / 2, y + 5), new Point(10, y + 10));
            Assert.Equal(categories.Count - 1, Device.Get<int>(form, "currentCategory"));
            Drag(new Point(10, y), new Point(list.Width - 10, y));
            Assert.Equal(0, Device.Get<int>(form, "currentCategory"));

            // A quarter-width swipe is too short: no category change, no selection and no scroll.
            Drag(new Point(list.Width / 2, y), new Point(list.Width / 2 + list.Width / 4, y));
            Assert.Equal(0, Device.Get<int>(form, "currentCategory"));
            Assert.Null(list.SelectedItem);
            Assert.Equal(0, Offset);
        }

        [Fact]
        public void DragScrollsWithTheFingerAndAFlickGlidesToAStopBeforeTheEnd()
        {
            // The largest offset is all rows minus one list height.
            int max = list.Count * list.ItemHeight - list.Height;
            // The finger rises 80 pixels, from 200 to 120, so the list follows by 80 with up to a
            // quarter row of slack. The glide must then carry it further without passing max.
            Drag(new Point(100, 200), new Point(100, 150), new Point(100, 120));
            int released = Offset;
            Assert.InRange(released, 80, 80 + list.ItemHeight / 4);
            Device.Pump(1500);
            Assert.InRange(Offset, released + 1, max);
            Assert.Null(list.SelectedItem);

            // A drag down from near the top pulls past the start, and the list settles back at 0.
            Drag(new Point(100, 20), new Point(100, 280), new Point(100, 290));
            Device.Pump(1000);
            Assert.Equal(0, Offset);
            // Six long upward flicks cover more than the whole list, so it stops exactly at max.
            for (int i = 0; i < 6; i++) { Drag(new Point(100, 290), new Point(100, 200), new Point(100, 20)); }
            Device.Pump(1500);
            Assert.Equal(max, Offset);
        }

        [Fact]
        public void ScrollIndexSkipsMissingLettersAndScrollToIndexStopsAtTheEnd()
        {
            int max = list.Count * list.ItemHeight - list.Height;
            // Scrolling to the last index is capped at max rather than putting the last row at the
            // top.
            list.ScrollToIndex(list.Count - 1);
            Assert.Equal(max, Offset);
            list.ScrollToIndex(1);
            Assert.Equal(list.ItemHeight, Offset);

            list.Clear();
            string[] texts = { "apple", "Apricot", "Cherry", "echo" };
            for (int i = 0; i < texts.Length; i++)
            {
                KListItem item = new KListItem(list, texts[i], null);
                item.YIndex = i;
                list.AddItem(item);
            }
            list.BuildScrollIndex();
            // Each letter maps to the first item at or after it, ignoring case. apple and Apricot
            // are both under A, B has no item and points to Cherry at 2, and D and every letter
            // after E point to echo at 3.
            Assert.Equal(0, list.scrollIndex[0]);
            Assert.Equal(2, list.scrollIndex['B' - 65]);
            Assert.Equal(2, list.scrollIndex['C' - 65]);
            Assert.Equal(3, list.scrollIndex['D' - 65]);
            Assert.Equal(3, list.scrollIndex['E' - 65]);
            Assert.Equal(3, list.scrollIndex['Z' - 65]);
            // The four rows fit on the screen, so scrolling to index 3 leaves the offset at 0.
            list.ScrollToIndex(3);
            Assert.Equal(0, Offset);
        }

        [Fact]
        public void SwitchingCategoriesClearsAndAddsTheSameItemsAgain()
        {
            List<KListItem> programs = Device.Get<List<KListItem>>(form, "allPrograms");
            Device.Tap(list, 20, RowY(2));
            KListItem selected = list.SelectedItem;
            list.ScrollToIndex(4);

            // Rebuilding drops the selection and the scroll but adds the same item objects again.
            // The item from row 2 returns to row 2 with its 32-pixel icon.
            Device.Call(form, "buildList");
            Assert.Null(list.SelectedItem);
            Assert.False(selected.Selected);
            Assert.Equal(0, Offset);
            Assert.Equal(programs.Count, list.Count);
            Assert.Equal(new Rectangle(0, 2 * list.ItemHeight, list.Width, list.ItemHeight), selected.Bounds);
            Assert.Equal(32, selected.Icon.Width);
        }

        [Fact]
        public void ForegroundImageIsDrawnBeforeTheFormIsShown()
        {
            // Without a handle the list has never been shown, yet ForegroundImage must be full
            // size. It must show the separator on the first item's last pixel row and the form's
            // background at (100,5).
            Assert.False(list.IsHandleCreated);
            Bitmap picture = list.ForegroundImage;
            Assert.Equal(list.Size, picture.Size);
            Assert.Equal(list.SeparatorColor.ToArgb(), picture.GetPixel(5, list.ItemHeight - 1).ToArgb());
            Bitmap background = Assert.IsType<Bitmap>(form.BackgroundImage);
            Assert.Equal(background.GetPixel(100, 5).ToArgb(), picture.GetPixel(100, 5).ToArgb());
        }
    }
}
