using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using AGK_Translation_Loader;
using OpsCenter.Sources.democlient.brokers;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter
{
    /// <summary>
    /// The download screen (/R): lists Program.LCFT with check boxes and saves the checked items
    /// as shapefiles in Program._dirDados.
    /// </summary>
    public class TELA_DOWNLOAD : Tela
    {
        public static List<Organization> LOrgs = new List<Organization>();
        /// <summary>The shape type that RequestSHPStream asks for.</summary>
        public static string tipoSHP = "Point";
        private static TELA_DOWNLOAD _tela;
        private readonly CheckedListBox lista = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };

        public TELA_DOWNLOAD () : base("@OPC_DOWNLOAD")
        {
            _tela = this;
            FormClosed += (s, e) => _tela = null;
            Controls.Add(lista);
            lista.BringToFront();
            Botao("@OPC_DOWNLOAD", (s, e) => Baixa());
            ComboBox tipo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
            tipo.Items.AddRange(new object[] { "Point", "Polygon" });
            tipo.SelectedIndexChanged += (s, e) => tipoSHP = (string)tipo.SelectedItem;
            tipo.SelectedItem = tipoSHP;
            botoes.Controls.Add(tipo);
            botoes.Controls.Add(new Label { Text = I18n.TXT("@OPC_TIPO"), AutoSize = true, Anchor = AnchorStyles.Left, Padding = new Padding(0, 6, 0, 0) });
        }

        public static void UpdateStatusBar (string text)
        {
            _tela?.Mostra(text);
        }

        protected override async Task Autenticado ()
        {
            Mostra(I18n.TXT("@OPC_status_Lendo"));
            Program.LCFT.Clear();
            await Task.Run(() => Program.Analisa_Conteudo());
            lista.Items.AddRange(Program.LCFT.Select(item => item.tarefaFULL).ToArray());
            Mostra(string.Format(I18n.TXT("@OPC_status_Itens"), Program.LCFT.Count));
        }

        protected override void Saiu ()
        {
            Program.LCFT.Clear();
            lista.Items.Clear();
        }

        private void Baixa ()
        {
            string falha = null;
            int salvos = 0;
            foreach(int i in lista.CheckedIndices)
            {
                CFT item = Program.LCFT[i];
                if(item.operacao != null)
                {
                    HttpStatusCode retorno = ShapefileDownloadBroker.DownloadSHPOperacao(item);
                    if(retorno != HttpStatusCode.OK)
                    {
                        falha = I18n.TXT("@OPC_status_Falha") + ": " + item.tarefaFULL + " (" + (int)retorno + " " + retorno + ")";
                        continue;
                    }
                }
                else if(item.limites != null)
                    ShapefileDownloadBroker.DownloadBoundary(item);
                else
                    ShapefileDownloadBroker.DownloadGuidance(item);
                salvos++;
            }
            Mostra(falha ?? string.Format(I18n.TXT("@OPC_status_Salvo"), salvos, Program._dirDados));
        }
    }
}
