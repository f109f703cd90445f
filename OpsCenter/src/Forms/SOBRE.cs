using System.Drawing;
using System.Windows.Forms;
using AGK_Translation_Loader;
using OpsCenter;

namespace AgroCAD_ABOUT
{
    /// <summary>
    /// The about screen: the program's name and version, and OK to close it.
    /// </summary>
    public class SOBRE : Form
    {
        public SOBRE ()
        {
            Text = I18n.TXT("@OPC_SOBRE");
            ClientSize = new Size(420, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Button ok = new Button { Text = I18n.TXT("@OPC_OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(330, 95) };
            AcceptButton = CancelButton = ok;
            Controls.AddRange(new Control[]
            {
                new Label { Text = Program._app + " " + I18n.TXT("@OPC_APPNAME"), Font = new Font(Font.FontFamily, 14, FontStyle.Bold), AutoSize = true, Location = new System.Drawing.Point(15, 15) },
                new Label { Text = I18n.TXT("@OPC_VERSAO") + " " + typeof(Program).Assembly.GetName().Version, AutoSize = true, Location = new System.Drawing.Point(15, 55) },
                ok
            });
        }
    }
}
