using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using AGK_Translation_Loader;
using NetTopologySuite.IO.Esri;
using OpsCenter.Sources.democlient.brokers;
using Xunit;

namespace OpsCenter.Tests
{
    [Collection("api")]
    public class DownloadTests
    {
        private const string Prefixo = "OPC [Cliente Norte]-[Fazenda Boa Vista]-[Talhao 7] - ";
        private readonly Api api;

        public DownloadTests (Api api)
        {
            this.api = api;
        }

        /// <summary>Signs in, lists the items and gives the broker a new data folder.</summary>
        private async Task Itens ()
        {
            await api.SignIn();
            Program.LCFT.Clear();
            Program.Analisa_Conteudo();
            Program._dirDados = Api.NewFolder();
            ShapefileDownloadBroker._arqControle = Program._dirDados + "OPC.txt";
        }

        [Fact]
        public async Task ContentHasTheFieldsBoundaryOperationsAndLabelledGuidanceLines ()
        {
            await Itens();

            Assert.Equal(6, Program.LCFT.Count);
            Assert.Equal(-47.89, Program.LCFT[0].limites[0].multipolygons[0].rings[0].points[1].lon);
            Assert.Equal(new[] { "Harvest", "Seeding" }, Program.LCFT.Where(i => i.operacao != null).Select(i => i.tarefaTipo));
            Assert.Equal("Soja", Program.LCFT[1].tarefaNome);
            Assert.Contains("Linha Sede (" + I18n.TXT("@OPC_Guidance_LAB") + ")", Program.LCFT[3].tarefaFULL);
            Assert.Contains("Curva Rio (" + I18n.TXT("@OPC_Guidance_CAB") + ")", Program.LCFT[4].tarefaFULL);
            Assert.Contains("Curva Terraco (" + I18n.TXT("@OPC_Guidance_ADA") + ")", Program.LCFT[5].tarefaFULL);
            Assert.Equal(3, Program.LCFT[5].curvas.Count);
        }

        [Fact]
        public async Task OperationIsSavedWithItsElevationAsZ ()
        {
            await Itens();
            TELA_DOWNLOAD.tipoSHP = "Point";

            Assert.Equal(HttpStatusCode.OK, ShapefileDownloadBroker.DownloadSHPOperacao(Program.LCFT[1]));

            string nome = Prefixo + "(Harvest) - Soja - [2026-03-10][14h-30m].shp";
            var pontos = Shapefile.ReadAllFeatures(Program._dirDados + nome).Select(f => f.Geometry.Coordinate).ToList();
            Assert.Equal(new[] { 1001.5, 1003.25, 1004.0 }, pontos.Select(c => c.Z));
            Assert.Equal(-47.898, pontos[1].X, 6);
            Assert.True(File.Exists(Program._dirDados + Path.ChangeExtension(nome, ".dbf")));
            Assert.Contains(nome, File.ReadAllLines(ShapefileDownloadBroker._arqControle));
        }

        [Fact]
        public async Task BoundaryAndGuidanceLinesAreSavedWithTheirPoints ()
        {
            await Itens();

            ShapefileDownloadBroker.DownloadBoundary(Program.LCFT[0]);
            ShapefileDownloadBroker.DownloadGuidance(Program.LCFT[3]);
            ShapefileDownloadBroker.DownloadGuidance(Program.LCFT[4]);

            var anel = Shapefile.ReadAllFeatures(Program._dirDados + Prefixo + "(Limites).shp").Single().Geometry;
            Assert.Equal("MultiPolygon", anel.GeometryType);
            Assert.Equal(5, anel.NumPoints);
            string[] arquivos = File.ReadAllLines(ShapefileDownloadBroker._arqControle);
            var linha = Shapefile.ReadAllFeatures(Program._dirDados + arquivos[1]).Single().Geometry;
            Assert.Equal(new[] { -47.90, -47.89 }, linha.Coordinates.Select(c => c.X));
            var curva = Shapefile.ReadAllFeatures(Program._dirDados + arquivos[2]).Single().Geometry;
            Assert.Equal(new[] { -15.800, -15.803, -15.805 }, curva.Coordinates.Select(c => c.Y));

            Program.LCFT[0].talhao = "Talhao 7/A";
            ShapefileDownloadBroker.DownloadBoundary(Program.LCFT[0]);
            Assert.True(File.Exists(Program._dirDados + "OPC [Cliente Norte]-[Fazenda Boa Vista]-[Talhao 7-A] - (Limites).shp"));
        }

        [Fact]
        public async Task ExampleDownloadWritesTheOperationsZip ()
        {
            await Itens();

            ShapefileDownloadBroker.download(Program.LCFT[1].operacao, Program._dirDados, "operation.zip");

            using(ZipArchive zip = ZipFile.OpenRead(Program._dirDados + "operation.zip"))
                Assert.Equal(new[] { ".dbf", ".prj", ".shp", ".shx" }, zip.Entries.Select(e => Path.GetExtension(e.Name)).Where(e => e != ".cpg").OrderBy(e => e));
        }
    }
}
