/*
 * UserItems is subclassed only to reach its protected mouse handlers. On the Ui thread, the test
 * checks which clicks raise ButtonClick and reads the button's colour from the row drawn into a
 * bitmap.
 */
using System.Drawing;
using System.Windows.Forms;
using UploadVisitor.UI.sys;
using Xunit;

namespace Tests
{
    public class UserItemsTests
    {
        class Row : UserItems
        {
            /// <summary>
            /// Sends one press of the given button at the given point, as a real click would.
            /// </summary>
            public void ClickAt(MouseButtons button, int x, int y)
            {
                OnMouseClick(new MouseEventArgs(button, 1, x, y, 0));
            }

            public void MoveTo(int x, int y)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));
            }
        }

        [Fact]
        public void ButtonTurnsRedUnderTheMouseAndLeftClicksInsideItRaiseButtonClick()
        {
            Ui.Invoke(() => { Check(); return 0; });
        }

        static void Check()
        {
            // 300 wide, 40 high: the button is 30x20 at x 250, y 10.
            var row = new Row { Size = new Size(300, 40), ToolName = "车图下载器", Remark = "提供关键词主图下载功能" };
            int clicks = 0;
            row.ButtonClick += (s, e) => clicks++;
            // Only the first click counts: (265, 20) is inside the button (x 250–280, y 10–30),
            // (100, 20) is outside it, and a right click is ignored even inside.
            row.ClickAt(MouseButtons.Left, 265, 20);
            row.ClickAt(MouseButtons.Left, 100, 20);
            row.ClickAt(MouseButtons.Right, 265, 20);
            Assert.Equal(1, clicks);

            using (var bmp = new Bitmap(300, 40))
            {
                row.DrawToBitmap(bmp, new Rectangle(0, 0, 300, 40));
                // (265, 11) lies just inside the button's top edge: it is green before the mouse
                // moves over the button and red after.
                Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(265, 11).ToArgb());
                row.MoveTo(265, 20);
                row.DrawToBitmap(bmp, new Rectangle(0, 0, 300, 40));
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(265, 11).ToArgb());
            }
        }
    }
}
