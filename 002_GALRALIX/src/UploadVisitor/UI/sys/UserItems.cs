/*
 * Draws one tool row by hand: the icon as a square at the left, a bold name above a remark, a size
 * text, and a rounded push button near the right edge. Setters of the displayed properties
 * invalidate the control so the next paint shows the change; Url and ToolType are only stored.
 * Mouse moves switch the button fill between green and red and repaint only the button area. A
 * left click inside the button raises ButtonClick. Painting, hit testing and hover all recompute
 * the button bounds from ButtonSize and ButtonRightPadding.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace UploadVisitor.UI.sys
{
    /// <summary>
    /// 自定义用户控件
    /// </summary>
    class UserItems : Control
    {
        /// <summary>
        /// Raised only for left clicks that land inside the button bounds; the event args carry
        /// control-relative coordinates.
        /// </summary>
        public event MouseEventHandler ButtonClick;

        /// <summary>
        /// Hover state shared by the mouse handlers and PaintTexts: green normally, red while the
        /// pointer is over the button.
        /// </summary>
        private Color PathColor = Color.Green;
        

        #region   属性 
        /// <summary>
        /// Width and height of the button, not a margin; it sets both the drawn rounded rectangle
        /// and the clickable area.
        /// </summary>
        Size _buttonSize = new Size(30, 20);
        /// <summary> 
        /// 获取或设置推送按钮的边距大小。 
        /// </summary> 
        [Browsable(true), Description("获取或设置推送按钮的边距大小。")]
        public Size ButtonSize
        {
            get { return _buttonSize; }
            set {
                _buttonSize = value;
                this.Invalidate();
            }
        }



        /// <summary>
        /// Gap in pixels between the button's right edge and the control's right edge; the size
        /// text is placed a further 100 pixels to the left.
        /// </summary>
        int _btnRightPadding = 20;
        /// <summary>
        /// 获取或设置推送按钮距离右侧的距离。
        /// </summary>
        [Browsable(true), Description("获取或设置推送按钮距离右侧的距离。")]
        public int ButtonRightPadding
        {
            get { return _btnRightPadding; }
            set { _btnRightPadding = value;
            this.Invalidate();
            }
        }

        string _btnText = "下载";
        /// <summary> 
        /// 获取或设置控件上显示的推送按钮文本。
        /// </summary>
        [Browsable(true),Description("获取或设置控件上显示的推送按钮文本。")]
        public string ButtonText
        {
            get { return _btnText; }
            set
            {
                _btnText = value;
                this.Invalidate();
            }
        }

        string _toolName = "";

        [Browsable(true), Description("获取或设置控件上显示插件名字。")]
        public string ToolName
        {
            get { return _toolName; }
            set
            {
                _toolName = value;
                this.Invalidate();
            }
        }

        string _remark = "";
        /// <summary> 
        /// 获取或设置控件上显示的备注文本。 
        /// </summary> 
        [Browsable(true), Description("获取或设置控件上显示的备注文本。")]
        public string Remark
        {
            get { return _remark; }
            set
            {
                _remark = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// DrawToolIcon passes this straight to DrawImage, so it must stay non-null.
        /// </summary>
        Image _toolIcon = Properties.Resources.pict;
        /// <summary> 
        /// 获取或设置控件上显示的图标。 
        /// </summary> 
        [Browsable(true), Description("获取或设置控件上显示的图标。")]
        public Image ToolIcon
        {
            get { return _toolIcon; }
            set
            {
                _toolIcon = value;
                this.Invalidate();
            }
        }

        string _space = "0.00K";
        /// <summary> 
        /// 获取或设置控件上显示大小的文本。 
        /// </summary> 
        [Browsable(true), Description("获取或设置控件上显示大小的文本。")]
        public string Space { get
            {
                return _space;
            }
            set
            {
                _space = value;
            this.Invalidate();
            }
        }

        /// <summary>
        /// Stored only; setting it causes no repaint.
        /// </summary>
        string _url = "";
        /// <summary> 
        /// 获取或设置地址。 
        /// </summary> 
        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                _url = value;
            }
        }

        /// <summary>
        /// Stored only; setting it causes no repaint.
        /// </summary>
        int _toolType = 1;
        public int ToolType
        {
            get
            {
                return _toolType;
            }
            set
            {
                _toolType = value;
            }
        }


        #endregion
        public UserItems() : base()
        {
            // User painting with double buffering keeps the hand-drawn row from flickering, and
            // ResizeRedraw repaints everything when the size changes, which matters because every
            // position is derived from the client size.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw
                 | ControlStyles.SupportsTransparentBackColor
                 | ControlStyles.AllPaintingInWmPaint
                 | ControlStyles.DoubleBuffer
                 | ControlStyles.OptimizedDoubleBuffer, true);
            this.UpdateStyles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Base runs first, raising Paint for any subscribers before this control draws its own
            // content.
            base.OnPaint(e);
            DrawToolIcon(e.Graphics);
            this.PaintTexts(e.Graphics);
        }


        /// <summary>
        /// 画工具图标
        /// </summary>
        /// <param name="g"></param>
        private void DrawToolIcon(Graphics g)
        {
            // The square's side equals the client height, so a 40-pixel-high row gets a 40x40 icon
            // and the texts start at x = 40 + 15.
            Rectangle rect = new Rectangle(this.ClientRectangle.X, this.ClientRectangle.Y, this.ClientRectangle.Height, this.ClientRectangle.Height);
            g.DrawImage(ToolIcon, rect);
        }


        /// <summary>
        /// 绘文本
        /// </summary>
        /// <param name="graph"></param>
        private void PaintTexts(Graphics graph)
        {
            StringFormat format = new StringFormat();
            format.Alignment = StringAlignment.Near;
            format.LineAlignment = StringAlignment.Center;
            format.Trimming = StringTrimming.EllipsisCharacter;

            Brush b = null;
            if (!this.Enabled)
            {
                b = SystemBrushes.ControlDark;
            }
            else
            {
                b = SystemBrushes.ControlText;
            }
            Font baseFont = this.Font;
            Font nameFont = new Font(baseFont.FontFamily, baseFont.Size + 2, FontStyle.Bold);
            SizeF nameSize = graph.MeasureString(ToolName, nameFont);
            SizeF remarkSize = graph.MeasureString(Remark, baseFont);
            // Both boxes are half the control high. Example with a 40-pixel row and an 18-pixel
            // name: the name box spans y 4.5 to 24.5. A 14-pixel remark starts 3.5 above that end,
            // at 21, overlapping the name box slightly.
            RectangleF rectName = new RectangleF(this.ClientRectangle.X + this.ClientRectangle.Height+15, this.ClientRectangle.Y + nameSize.Height/4, nameSize.Width+1, this.ClientRectangle.Height / 2);
            RectangleF rectRemark = new RectangleF(this.ClientRectangle.X + this.ClientRectangle.Height+15, rectName.Y+rectName.Height-remarkSize.Height/4, remarkSize.Width+1, this.ClientRectangle.Height / 2);
            graph.DrawString(this.ToolName, nameFont, b, rectName, format);
            graph.DrawString(this.Remark, baseFont, b, rectRemark, format);
            
            // Fill and outline both use PathColor, which the mouse handlers switch, so the whole
            // button changes colour on hover.
            Rectangle rctBtn = getButtonRect();
            GraphicsPath path = GetButtonBorder(rctBtn, 4);
            using (var brush = new SolidBrush(PathColor))
                graph.FillPath(brush, path);
            using (var pen = new Pen(PathColor))
                graph.DrawPath(pen, path);
            // The same format object is reused, now centred horizontally, for the button caption
            // and the size text.
            format.Alignment = StringAlignment.Center;
            graph.DrawString(this.ButtonText, baseFont, b, rctBtn, format);
            graph.DrawString(this.Space, baseFont, b, getSpaceRect(), format);
            // b is a system brush and stays; what was made for this paint is released.
            path.Dispose();
            nameFont.Dispose();
            format.Dispose();
        }


        /// <summary>
        /// 获取按钮区域
        /// </summary>
        /// <returns></returns>
        private Rectangle getButtonRect(int offset = 0)
        {
            // Example: client width 300, padding 20 and a 30x20 button in a 40-high control give x
            // = 250 and y = (40 - 20) / 2 = 10. When the control is not taller than the button, y
            // falls back to the top.
            int x = this.ClientRectangle.Right - ButtonRightPadding - ButtonSize.Width;
            int y = this.ClientRectangle.Height > ButtonSize.Height ? (this.ClientRectangle.Height - ButtonSize.Height) / 2 : this.ClientRectangle.Y;
            // offset grows only the width and height, not the position. The hover handlers pass 1
            // so the invalidated area also covers the outline pixels DrawPath puts on the right
            // and bottom edges.
            return new Rectangle(x, y, ButtonSize.Width+offset, ButtonSize.Height+offset);
        }

        /// <summary>
        /// 获取大小文本区域
        /// </summary>
        /// <returns></returns>
        private Rectangle getSpaceRect()
        {
            // A fixed 50x20 box whose left edge is 100 pixels left of the button, centred
            // vertically on the middle of the row.
            int x = this.ClientRectangle.Right - ButtonRightPadding - ButtonSize.Width-100;
            int y= this.ClientRectangle.Height /2 - 10;
            return new Rectangle(x, y, 50, 20);
        }


        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            if (e.Button == MouseButtons.Left)
            {
                // These are the same bounds as getButtonRect, but the test is inclusive on both
                // sides, so a click one pixel past the right or bottom edge still counts.
                int x = this.ClientRectangle.Right - ButtonRightPadding - ButtonSize.Width;
                int y = this.ClientRectangle.Height > ButtonSize.Height ? (this.ClientRectangle.Height - ButtonSize.Height) / 2 : this.ClientRectangle.Y;
                if (e.X >= x && e.X <= x + ButtonSize.Width && e.Y >= y && e.Y <= y + ButtonSize.Height)
                {
                    this.ButtonClick?.Invoke(this, e);
                }
            }
        }


        /// <summary>
        /// 鼠标经过状态
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int x = this.ClientRectangle.Right - ButtonRightPadding - ButtonSize.Width;
            int y = this.ClientRectangle.Height > ButtonSize.Height ? (this.ClientRectangle.Height - ButtonSize.Height) / 2 : this.ClientRectangle.Y;
            // Only a change of state invalidates, so moves that stay inside or outside the button
            // cause no repeated repaints.
            if (e.X >= x && e.X <= x + ButtonSize.Width && e.Y >= y && e.Y <= y + ButtonSize.Height)
            {
                if (PathColor != Color.Red)
                {
                    PathColor = Color.Red;
                    this.Invalidate(getButtonRect(1));

                }
            }
            else
            {
                if (PathColor != Color.Green)
                {
                    PathColor = Color.Green;
                    this.Invalidate(getButtonRect(1));

                }
            }
        }


        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Resets to green when the pointer leaves the control, which covers exits straight
            // from the button where no further move event arrives inside.
            if (PathColor != Color.Green)
            {
                PathColor = Color.Green;
                this.Invalidate(getButtonRect(1));
            }
        }

        /// <summary>
        /// 绘图路径
        /// </summary>
        /// <param name="rectangle"></param>
        /// <param name="r"></param>
        /// <returns></returns>
        private static GraphicsPath GetButtonBorder(Rectangle rectangle, int r)
        {
            // r is the corner radius and d the diameter of each corner arc. The path runs
            // clockwise on screen from the top edge, and each arc sweeps 90 degrees onward from
            // the previous straight edge.
            int d = r * 2;
            GraphicsPath path = new GraphicsPath();
            //上方直线
            path.AddLine(new Point(rectangle.X + r, rectangle.Y), new Point(rectangle.Right - r, rectangle.Y));
            //右上弧
            path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Y, d, d), 270f, 90f);
            //右边直线
            path.AddLine(new Point(rectangle.Right, rectangle.Y + r), new Point(rectangle.Right, rectangle.Bottom - r));
            //右下弧形
            path.AddArc(new Rectangle(rectangle.Right - d, rectangle.Bottom - d, d, d), 0f, 90f);
            //下方直线
            path.AddLine(new Point(rectangle.Right - r, rectangle.Bottom), new Point(rectangle.X + r, rectangle.Bottom));
            //左下弧形
            path.AddArc(new Rectangle(rectangle.X, rectangle.Bottom - d, d, d), 90f, 90f);
            //左边直线
            path.AddLine(new Point(rectangle.X, rectangle.Bottom - r), new Point(rectangle.X, rectangle.Y + r));
            //左上弧形
            path.AddArc(new Rectangle(rectangle.X, rectangle.Y, d, d), 180f, 90f);
            // The caller owns the returned path; PaintTexts disposes it after drawing.
            return path;
        }
    }
}
