// Stand-in for a tool that the tool center hands out: a window titled with the tool's name (the
// name it was saved under), so that the program's reply can find it.
using System;
using System.IO;
using System.Windows.Forms;

namespace StandInTool
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string name = Path.GetFileNameWithoutExtension(Application.ExecutablePath);
            var form = new Form { Text = name, Width = 320, Height = 160 };
            form.Controls.Add(new Label { Text = name, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
            Application.Run(form);
        }
    }
}
