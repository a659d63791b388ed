/*
 * A Button subclass that adds nothing beyond the base constructor.
 */
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UploadVisitor.UI.sys
{
    class ButtonEx : Button
    {
        public ButtonEx() : base()
        {

        }
    }
}
