using System.Windows.Forms;
using AGK_Translation_Loader;

namespace OpsCenter
{
    /// <summary>
    /// Asks for the code that the sign-in page shows; cod holds it, trimmed, after OK and stays
    /// empty after Cancel.
    /// </summary>
    public class CODIGO : Form
    {
        public string cod = string.Empty;

        public CODIGO ()
        {
            Text = I18n.TXT("@OPC_CODIGO_TITULO");
            ClientSize = new System.Drawing.Size(384, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            TextBox texto = new TextBox { Location = new System.Drawing.Point(12, 38), Width = 360 };
            Button ok = new Button { Text = I18n.TXT("@OPC_OK"), DialogResult = DialogResult.OK, Location = new System.Drawing.Point(216, 75) };
            Button cancela = new Button { Text = I18n.TXT("@OPC_CANCELAR"), DialogResult = DialogResult.Cancel, Location = new System.Drawing.Point(297, 75) };
            ok.Click += (s, e) => cod = texto.Text.Trim();
            AcceptButton = ok;
            CancelButton = cancela;
            Controls.AddRange(new Control[]
            {
                new Label { Text = I18n.TXT("@OPC_CODIGO_TEXTO"), AutoSize = true, Location = new System.Drawing.Point(12, 12) },
                texto, ok, cancela
            });
        }
    }
}
