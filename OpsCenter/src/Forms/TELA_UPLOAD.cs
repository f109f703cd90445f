using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using AGK_Translation_Loader;
using OpsCenter.Sources.generated.v3;

namespace OpsCenter
{
    /// <summary>
    /// The upload screen (/W): zips the files of a display's data folder and sends the zip to the
    /// files of the chosen organization.
    /// </summary>
    public class TELA_UPLOAD : Tela
    {
        public static List<Organization> LOrgs = new List<Organization>();
        private static TELA_UPLOAD _tela;
        private readonly ComboBox orgs = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 400 };
        private readonly TextBox pasta = new TextBox { Width = 560 };

        public TELA_UPLOAD (string defaultGS3Folder) : base("@OPC_UPLOAD")
        {
            _tela = this;
            FormClosed += (s, e) => _tela = null;
            pasta.Text = defaultGS3Folder;
            FlowLayoutPanel campos = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10) };
            campos.Controls.AddRange(new Control[]
            {
                new Label { Text = I18n.TXT("@OPC_ORGANIZACAO"), AutoSize = true }, orgs,
                new Label { Text = I18n.TXT("@OPC_PASTA"), AutoSize = true }, pasta
            });
            Controls.Add(campos);
            campos.BringToFront();
            Botao("@OPC_UPLOAD", (s, e) => Mostra(orgs.SelectedIndex < 0 ? I18n.TXT("@OPC_NAO_AUTENTICADO")
                : Envia(LOrgs[orgs.SelectedIndex], pasta.Text)));
        }

        public static void UpdateStatusBar (string text)
        {
            _tela?.Mostra(text);
        }

        protected override Task Autenticado ()
        {
            orgs.Items.AddRange(LOrgs.Select(org => org.name).ToArray());
            if(orgs.Items.Count > 0)
                orgs.SelectedIndex = 0;
            return Task.FromResult(0);
        }

        protected override void Saiu ()
        {
            orgs.Items.Clear();
        }

        /// <summary>
        /// What the Upload button runs: the status text of the upload of pasta's files to org.
        /// </summary>
        internal static string Envia (Organization org, string pasta)
        {
            if(!Directory.Exists(pasta))
                return string.Format(I18n.TXT("@OPC_PASTA_INEXISTENTE"), pasta);
            string[] arquivos = Directory.GetFiles(pasta);
            if(arquivos.Length == 0)
                return string.Format(I18n.TXT("@OPC_PASTA_VAZIA"), pasta);
            string nome = new DirectoryInfo(pasta).Name + ".zip";
            MemoryStream memoria = new MemoryStream();
            using(ZipArchive zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
                foreach(string arquivo in arquivos)
                    zip.CreateEntryFromFile(arquivo, Path.GetFileName(arquivo));
            string link = org.links.Single(l => l.rel == LinkRel.uploadFile.ToString()).uri;
            HttpStatusCode retorno = Program._apiClient.Upload(link, nome, memoria.ToArray());
            return (int)retorno < 300 ? string.Format(I18n.TXT("@OPC_status_Enviado"), nome, org.name)
                : I18n.TXT("@OPC_status_Falha") + ": " + nome + " (" + (int)retorno + " " + retorno + ")";
        }
    }
}
