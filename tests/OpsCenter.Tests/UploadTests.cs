using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using AGK_Translation_Loader;
using Xunit;

namespace OpsCenter.Tests
{
    [Collection("api")]
    public class UploadTests
    {
        private readonly Api api;

        public UploadTests (Api api)
        {
            this.api = api;
        }

        [Fact]
        public async Task FolderIsZippedIntoTheOrganizationsFiles ()
        {
            await api.SignIn();
            string pasta = Path.Combine(Api.NewFolder(), "GS3_2630");
            Directory.CreateDirectory(pasta);
            File.WriteAllText(Path.Combine(pasta, "a.fdd"), "a");
            File.WriteAllText(Path.Combine(pasta, "b.fdl"), "b");

            string status = TELA_UPLOAD.Envia(TELA_UPLOAD.LOrgs.Single(o => o.id == "3001"), pasta);

            Assert.Equal(string.Format(I18n.TXT("@OPC_status_Enviado"), "GS3_2630.zip", "Zeta Agro"), status);
            using(ZipArchive zip = ZipFile.OpenRead(Path.Combine(api.Server.UploadFolder("3001"), "GS3_2630.zip")))
                Assert.Equal(new[] { "a.fdd", "b.fdl" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
            string missing = pasta + "-missing";
            Assert.Equal(string.Format(I18n.TXT("@OPC_PASTA_INEXISTENTE"), missing), TELA_UPLOAD.Envia(TELA_UPLOAD.LOrgs[0], missing));
        }
    }
}
