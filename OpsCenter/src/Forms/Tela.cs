using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using AGK_Translation_Loader;
using OpsCenter.Sources.democlient;

namespace OpsCenter
{
    /// <summary>
    /// What the download and upload screens share: a status bar, a row of buttons with Sign-out,
    /// and the sign-in when the screen opens.
    /// </summary>
    public abstract class Tela : Form
    {
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
        protected readonly FlowLayoutPanel botoes = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };

        protected Tela (string titulo)
        {
            Text = Program._app + " " + I18n.TXT("@OPC_APPNAME") + " - " + I18n.TXT(titulo);
            ClientSize = new Size(720, 440);
            StartPosition = FormStartPosition.CenterScreen;
            StatusStrip barra = new StatusStrip();
            barra.Items.Add(status);
            Controls.Add(botoes);
            Controls.Add(barra);
            Botao("@OPC_SAIR", (s, e) =>
            {
                ApiCredentials.Credencial_Limpar();
                Saiu();
                Mostra(I18n.TXT("@OPC_NAO_AUTENTICADO"));
            });
            Load += async (s, e) =>
            {
                Mostra(I18n.TXT("@OPC_status_Autenticando"));
                await Program.Start();
                if(Program._autenticado)
                    await Autenticado();
                else
                    Mostra(I18n.TXT("@OPC_NAO_AUTENTICADO"));
            };
        }

        protected void Botao (string texto, EventHandler click)
        {
            Button botao = new Button { Text = I18n.TXT(texto), AutoSize = true };
            botao.Click += click;
            botoes.Controls.Add(botao);
        }

        /// <summary>Sets the status bar from any thread.</summary>
        internal void Mostra (string texto)
        {
            if(!IsHandleCreated)
                return;
            if(InvokeRequired)
                BeginInvoke((Action)(() => status.Text = texto));
            else
                status.Text = texto;
        }

        /// <summary>Runs once the program is signed in.</summary>
        protected abstract Task Autenticado ();

        /// <summary>Runs after Sign-out.</summary>
        protected abstract void Saiu ();
    }
}
