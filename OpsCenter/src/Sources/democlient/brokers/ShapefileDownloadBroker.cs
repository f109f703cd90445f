/*
 * Downloads shapefile data for field operations and writes shapefiles into Program._dirDados.
 * DownloadSHPOperacao requests the operation's ZIP and extracts each entry under one name built
 * from cliente, fazenda, talhao, task and start time. It then hands the .shp to NetTopologyLib.
 * Boundary and guidance downloads instead build DotSpatial feature sets in WGS84 from lists
 * already held in the CFT record. Every produced file name is appended to the shared control file
 * _arqControle. The second region polls an async shapefile link with growing waits while it
 * answers 202 Accepted, then fetches the file from the address it ends on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AGK_Translation_Loader;
using DotSpatial.Data;
using DotSpatial.Projections;
using DotSpatial.Topology;
using OpsCenter.Sources.generated.v3;
using OpsCenter.Sources.democlient.rest;
using OpsCenter.Sources.democlient.utils;
using Point = OpsCenter.Sources.generated.v3.Point;
using Polygon = OpsCenter.Sources.generated.v3.Polygon;

namespace OpsCenter.Sources.democlient.brokers
{
    public class ShapefileDownloadBroker
    {
        /// <summary>
        /// The control file is opened in append mode by every writer below, so names pile up across
        /// downloads; Program._dirDados is joined by plain concatenation and so is expected to end
        /// with a separator.
        /// </summary>
        static internal string _arqControle = Program._dirDados + "OPC.txt";

        #region Novo desenvolvimento utilizando ok2Http para download da SHP (v3.0, Deere.API, Jan-2020)

        /// <summary>
        /// Returns the status of the shapefile request, RequestTimeout when there was no answer or
        /// only 202, or ExpectationFailed when PercorreSHP reports failure.
        /// </summary>
        public static HttpStatusCode DownloadSHPOperacao (CFT dados)
        {
            // Dots are removed and both slashes become hyphens so each value fits inside one file
            // name, e.g. "A.B/C" becomes "AB-C".
            string vCliente = dados.cliente.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vFazenda = dados.fazenda.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vTalhao = dados.talhao.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vTarefa = dados.tarefaNome.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vTipo = dados.tarefaTipo.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            FieldOperation vF = dados.operacao;
            DateTime vData = vF.startDate;
            string vInicio = string.Empty;
            // English languages write the date as year-day-month, others as year-month-day; day 5
            // of month 3 gives "05-03" in English and "03-05" otherwise.
            if(I18n.language == "en" |
               I18n.language == "en-US")
                vInicio = "[" + vData.Year + "-" + vData.Day.ToString("00") + "-" + vData.Month.ToString("00") + "][" + vData.Hour.ToString("00") + "h-" + vData.Minute.ToString("00") + "m]";
            else
                vInicio = "[" + vData.Year + "-" + vData.Month.ToString("00") + "-" + vData.Day.ToString("00") + "][" + vData.Hour.ToString("00") + "h-" + vData.Minute.ToString("00") + "m]";

            //Faz o download do SHP
            string downloadLink = getDownloadUrl(vF);

            // Only a 200 answer yields a stream; for any other status the stream is null and that
            // status is returned at once.
            Stream vResponse = RequestSHPStream(downloadLink, TELA_DOWNLOAD.tipoSHP, out HttpStatusCode vRetorno);
            if(vResponse == null) return vRetorno;
            //Loop pelos arquivos existentes no ZIP
            List<string> vArquivos = new List<string>();
            string vNomeSHP = string.Empty;
            // Every entry gets the same base name and keeps only its own extension, so files that
            // differ by extension stay a matching set; an existing file of that name is
            // overwritten.
            using(ZipArchive vArchive = new ZipArchive(vResponse))
            {
                foreach(ZipArchiveEntry vArquivo in vArchive.Entries)
                {
                    FileInfo vExtensao = new FileInfo(vArquivo.Name);
                    string vExt = vExtensao.Extension;
                    string vArqSaida = "OPC [" + vCliente + "]-[" + vFazenda + "]-[" + vTalhao + "] - (" + vTipo + ") - " + vTarefa + " - " + vInicio + vExt;
                    vArquivo.ExtractToFile(Program._dirDados + vArqSaida, true);
                    vArquivos.Add(vArqSaida);
                    // Upper-casing makes the check match both .shp and .SHP; if several entries
                    // match, the last one is kept.
                    if(vExt.ToUpper() == ".SHP")
                        vNomeSHP = vArqSaida;
                }
            }
            //Verifica se algum arquivo SHP foi recuperado, se não são os outros arquivos e não o SHP
            if(!string.IsNullOrEmpty(vNomeSHP))
            {
                //Percorre o SHP, tratando seus polígonos e criando novas feições caso o SHP seja dividido
                TELA_DOWNLOAD.UpdateStatusBar(I18n.TXT("@OPC_status_Convertendo") + ": " + dados.tarefaFULL);
                // When PercorreSHP succeeds, NetTopologyLib._LSucess holds the produced names, and
                // they go to the control file instead of the extracted name.
                if(NetTopologyLib.PercorreSHP(vNomeSHP))
                {
                    //Arquivos gerados
                    using(StreamWriter vARQ = new StreamWriter(_arqControle, true, Encoding.UTF8))
                    {
                        foreach(string vTexto in NetTopologyLib._LSucess)
                            vARQ.WriteLine(vTexto);
                    }
                    // With more than one produced name, every file matching "base.*" for the
                    // extracted base name is deleted; with one name, the extracted files stay.
                    if(NetTopologyLib._LSucess.Count > 1)
                    {
                        //Remove todos os arquivos originais (desnecessários porque são múltiplos)
                        string[] vFiles = Directory.GetFiles(Program._dirDados, Path.GetFileNameWithoutExtension(vNomeSHP) + ".*");
                        foreach(string vFile in vFiles)
                            File.Delete(vFile);
                    }
                }
                else vRetorno = HttpStatusCode.ExpectationFailed;
            }
            // Stays the request status unless processing failed, so a ZIP with no .shp entry still
            // returns OK.
            return vRetorno;
        }

        /// <summary>
        /// Sets one Z per shape index: parsed from the Elevation column with the current culture
        /// when that column exists, else 0.0; a value that is not a number makes double.Parse
        /// throw.
        /// </summary>
        public static IFeatureSet AjustaElevacao (IFeatureSet fs)
        {
            if(fs.DataTable.Columns["Elevation"] != null)
                for(int i = 0; i < fs.ShapeIndices.Count; i++)
                    fs.Z[i] = double.Parse(fs.DataTable.Rows[i]["Elevation"].ToString());
            else
                for(int i = 0; i < fs.ShapeIndices.Count; i++)
                    fs.Z[i] = 0.0;
            return fs;
        }

        /// <summary>
        /// Builds one polygon shapefile from dados.limites, appends its name to the control file,
        /// then saves it under Program._dirDados.
        /// </summary>
        public static void DownloadBoundary (CFT dados)
        {
            // Dots are dropped and slashes become hyphens, as in DownloadSHPOperacao.
            string vCliente = dados.cliente.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vFazenda = dados.fazenda.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vTalhao = dados.talhao.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vSaida = "OPC [" + vCliente + "]-[" + vFazenda + "]-[" + vTalhao + "] - (" + I18n.TXT("@OPC_LIMITES") + ").shp";

            TELA_DOWNLOAD.UpdateStatusBar(I18n.TXT("@OPC_status_Convertendo") + ": " + dados.tarefaFULL);
            //Chama o processador do SHP (IFeatureSet)
            IFeatureSet vIFS = MontaBoundarySHP(dados.limites);
            //Salva os boundarys automaticamente atualiza o DBF
            using(StreamWriter vArq = new StreamWriter(_arqControle, true, Encoding.UTF8))
            {
                vArq.WriteLine(vSaida);
            }
            // Overwrite is true, so a second download for the same cliente, fazenda and talhao
            // replaces the first file.
            vIFS.SaveAs(Program._dirDados + vSaida, true);
            vIFS = null;
        }

        /// <summary>
        /// Each ring of each polygon of each boundary becomes a separate polygon feature, with X =
        /// lon and Y = lat.
        /// </summary>
        public static IFeatureSet MontaBoundarySHP (List<Boundary> limites)
        {
            //Cria o objeto que será a saída
            IFeatureSet vIFS = new FeatureSet(FeatureType.Polygon);
            // Regular means X and Y only, with no Z or M values.
            vIFS.CoordinateType = CoordinateType.Regular;
            //Projeção é Lat/Lon  Geographic   WGS84
            vIFS.Projection = KnownCoordinateSystems.Geographic.World.WGS1984;
            //Percorre todos os pontos para cirar o IFeatureSet
            foreach(Boundary vP in limites)
                foreach(Polygon vL in vP.multipolygons)
                    foreach(Ring rr in vL.rings)
                    {
                        List<Coordinate> vPolyCoord = new List<Coordinate>();
                        foreach(Point vPCoord in rr.points)
                            vPolyCoord.Add(new Coordinate(vPCoord.lon, vPCoord.lat));
                        Feature vF2 = new Feature(FeatureType.Polygon, vPolyCoord);
                        vIFS.AddFeature(vF2);
                    }
            return vIFS;
        }

        /// <summary>
        /// Looks through dados.curvas for the first item whose name appears in dados.tarefaFULL,
        /// turns it into line shapes by its type, and saves them as one line shapefile named after
        /// the task.
        /// </summary>
        public static void DownloadGuidance (CFT dados)
        {
            string vCliente = dados.cliente.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            string vFazenda = dados.fazenda.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            // Unlike the other parts, dots in talhao are kept here.
            string vTalhao = dados.talhao.Replace("/", "-").Replace("\\", "-");
            string vTarefa = dados.tarefaFULL.Replace(".", "").Replace("/", "-").Replace("\\", "-");
            List<object> vCurvas = dados.curvas;
            TELA_DOWNLOAD.UpdateStatusBar(I18n.TXT("@OPC_status_Requesting") + ": " + dados.tarefaFULL);
            //Carrega os Guidance
            bool vAchou = false;
            List<Shapes> vListaShapes = new List<Shapes>();
            // Each curve's ToString output is deserialized twice: first as Guidance to read its
            // name and type, then as its concrete type.
            Serializer desserializador = new Serializer();
            foreach(var vCurva in vCurvas)
            {
                // vAchou stops the loop after the first name match, even when that match adds no
                // shapes because its type or label check fails.
                if(vAchou)
                    break;
                Guidance vLinha = desserializador.Deserialize<Guidance>(vCurva.ToString());
                // Contains is a substring test, so a short name can match a longer task text; the
                // order of dados.curvas decides which item is taken.
                if(dados.tarefaFULL.Contains(vLinha.name))
                {
                    vAchou = true;
                    switch(vLinha.type)
                    {
                        case "AdaptiveCurve":
                            // A type is used only when tarefaFULL also holds that type's
                            // translated label; a name match with another label adds nothing.
                            if(dados.tarefaFULL.Contains(I18n.TXT("@OPC_Guidance_ADA")))
                            {
                                AdaptiveCurve vAdaptada = desserializador.Deserialize<AdaptiveCurve>(vCurva.ToString());
                                vListaShapes.AddRange(vAdaptada.shapes);
                            }
                            break;
                        case "ABCurve":
                            if(dados.tarefaFULL.Contains(I18n.TXT("@OPC_Guidance_CAB")))
                            {
                                ABCurve vCAB = desserializador.Deserialize<ABCurve>(vCurva.ToString());
                                vListaShapes.AddRange(vCAB.shapes);
                            }
                            break;
                        case "ABLine":
                            if(dados.tarefaFULL.Contains(I18n.TXT("@OPC_Guidance_LAB")))
                            {
                                ABLine vLAB = desserializador.Deserialize<ABLine>(vCurva.ToString());
                                Point vA = vLAB.aPoint;
                                Point vB = vLAB.bPoint;
                                // An AB line becomes one two-point shape from aPoint to bPoint,
                                // while the curve types already carry their shapes.
                                Shapes vReta = new Shapes()
                                {
                                    points = new List<Point>()
                                    {
                                        vA, vB
                                    }
                                };
                                vListaShapes.Add(vReta);
                            }
                            break;
                        default: break;
                    }
                }
            }
            TELA_DOWNLOAD.UpdateStatusBar(I18n.TXT("@OPC_status_Convertendo") + ": " + dados.tarefaFULL);
            string vSaida = "OPC [" + vCliente + "]-[" + vFazenda + "]-[" + vTalhao + "] - (" + vTarefa + ").shp";
            // With no shapes found, the feature set is empty and is still listed and saved.
            IFeatureSet vIFS = MontaGuidanceSHP(vListaShapes);
            using(StreamWriter vArq = new StreamWriter(_arqControle, true, Encoding.UTF8))
            {
                vArq.WriteLine(vSaida);
            }
            vIFS.SaveAs(Program._dirDados + vSaida, true);
            vIFS = null;
        }

        /// <summary>
        /// Each Shapes entry becomes one line feature through its points in order, with X = lon and
        /// Y = lat, in WGS84.
        /// </summary>
        public static IFeatureSet MontaGuidanceSHP (List<Shapes> shapes)
        {
            //Cria o objeto que será a saída
            IFeatureSet vIFS = new FeatureSet(FeatureType.Line);
            vIFS.CoordinateType = CoordinateType.Regular;
            //Projeção é Lat/Lon  Geographic   WGS84
            vIFS.Projection = KnownCoordinateSystems.Geographic.World.WGS1984;
            //Percorre todos os pontos para cirar o IFeatureSet
            foreach(Shapes vLinha in shapes)
            {
                List<Coordinate> vPolyCoord = new List<Coordinate>();
                foreach(Point vPCoord in vLinha.points)
                    vPolyCoord.Add(new Coordinate(vPCoord.lon, vPCoord.lat));
                Feature vF2 = new Feature(FeatureType.Line, vPolyCoord);
                vIFS.AddFeature(vF2);
            }
            return vIFS;
        }

        /// <summary>
        /// Appends shapeType (Point when tipo is null or empty) and resolution=OneHertz as the
        /// query string, so shapeUri must not already carry a query.
        /// </summary>
        public static Stream RequestSHPStream (string shapeUri, string tipo, out HttpStatusCode status)
        {
            if(string.IsNullOrEmpty(tipo))
                tipo = "Point";
            string vFormato = "?shapeType=" + tipo + "&resolution=OneHertz";
            shapeUri += vFormato;
            //As documentações disparam erros 406 para esse processo, caso acessados pelo browser.
            RestRequest vPedidoSHP = new RestRequest
            {
                Url = shapeUri,
                Method = HttpMethod.Get,
                Accept = "application/vnd.deere.axiom.v3+json"
            };
            HttpResponseMessage vResponse = Program._apiClient.ExecuteWithRetrySHP(vPedidoSHP, 3);
            // No answer, or a 202 meaning the request was accepted but not completed, is shown to
            // the user as a warning and mapped to RequestTimeout.
            if(vResponse == null || vResponse.StatusCode == HttpStatusCode.Accepted)
            {
                vResponse?.Dispose();
                MessageBox.Show(I18n.TXT("@OPC_ERRO_TIMEOUT_SHP"), Program._app, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                status = HttpStatusCode.RequestTimeout;
                return null;
            }
            status = vResponse.StatusCode;
            Stream vRetorno = null;
            //Conteúdo retorno (ZIP com SHP) armazenado em cache para ser lido depois
            if(status == HttpStatusCode.OK)
            {
                TELA_DOWNLOAD.UpdateStatusBar(I18n.TXT("@OPC_status_Baixando"));
                // The response is not disposed here because the stream reads from its content;
                // DownloadSHPOperacao closes the stream through its ZipArchive.
                vRetorno = vResponse.Content.ReadAsStreamAsync().GetAwaiter().GetResult();
            }
            else vResponse.Dispose();
            return vRetorno;
        }

        #endregion

        #region Código do exemplo de download da Logzonez - Atualizado com REST v3 e transferência de arquivos

        /// <summary>
        /// Takes the operation's async link, passes it through the polling overload to get the
        /// final address, then writes the fetched content with FileWriter.writeToFile.
        /// </summary>
        public static void download (FieldOperation fieldOperation, string outputPath, string outputFilename)
        {
            var presignedUrl = getDownloadUrl(getDownloadUrl(fieldOperation));
            var fileContent = retrieveFileContent(presignedUrl);
            FileWriter.writeToFile(fileContent, outputPath, outputFilename);
        }

        public static void download (string asyncShapefileUrl, string outputPath, string outputFilename)
        {
            var presignedUrl = getDownloadUrl(asyncShapefileUrl);
            var fileContent = retrieveFileContent(presignedUrl);
            FileWriter.writeToFile(fileContent, outputPath, outputFilename);
        }

        /// <summary>
        /// Single throws when the operation has no link, or more than one, whose rel equals the
        /// shapeFileAsync name.
        /// </summary>
        public static string getDownloadUrl (FieldOperation fieldOperation)
        {
            var asyncShapefileUrl = fieldOperation.links.Single(
                    link => link.rel == LinkRel.shapeFileAsync.ToString()).uri;

            return asyncShapefileUrl;
        }

        /// <summary>
        /// A fresh calculator makes every call start polling with a 1-second wait.
        /// </summary>
        public static string getDownloadUrl (string asyncShapefileUrl)
        {
            var intervalCalc = new ExponentialBackoffCalculator();

            return getDownloadUrl(asyncShapefileUrl, intervalCalc);
        }

        public class ExponentialBackoffCalculator
        {
            private int iteration;

            public ExponentialBackoffCalculator ()
            {
                iteration = 0;
            }

            // calculates the exponential backoff interval in millis
            // 2^iteration seconds
            // ex. 2^2 = 4s = 4000ms..
            // ex2. 2^5 = 32s = 32000ms..
            public long getNextIntervalInMillis ()
            {
                // iteration++ is post-increment, so the first call gives 2^0 * 1000 = 1000 ms, the
                // second 2000 ms and the third 4000 ms.
                double exponentialBackoffInterval = Math.Pow(2, iteration++) * 1000;
                return (long)exponentialBackoffInterval;
            }
        }

        public static string getDownloadUrl (
            string asyncShapefileUrl, ExponentialBackoffCalculator intervalCalc)
        {
            RestRequest request = AbstractApiBase.oauthRequestTo(asyncShapefileUrl).Method("GET")
                .addHeader(new HttpHeader("Accept", "application/vnd.deere.axiom.v3+json"))
                .build();

            // Program._client follows the redirect, so the answer's request holds the file's address.
            HttpResponseMessage response;
            // The same request is sent again while the answer is 202 Accepted, each wait longer
            // than the last; any other status ends the loop, and no limit on tries is set.
            while((response = Program._apiClient.Execute(request)).StatusCode == HttpStatusCode.Accepted)
                sleep((int)intervalCalc.getNextIntervalInMillis());

            // Any status other than 200 gives null instead of an address.
            return response.StatusCode == HttpStatusCode.OK ? response.RequestMessage.RequestUri.AbsoluteUri : null;
        }

        /// <summary>
        /// Returns the body stream only on 200, otherwise null; the download methods pass it
        /// straight to FileWriter.writeToFile.
        /// </summary>
        public static Stream retrieveFileContent (string presignedUrl)
        {
            RestRequest request = AbstractApiBase
               .oauthRequestTo(presignedUrl).Method("GET")
               .addHeader(new HttpHeader("Accept", "application/vnd.deere.axiom.v3+json"))
               .build();

            HttpResponseMessage response = Program._apiClient.Execute(request);
            return response.StatusCode == HttpStatusCode.OK ? response.Content.ReadAsStreamAsync().GetAwaiter().GetResult() : null;
        }

        /// <summary>
        /// Wraps Thread.Sleep so that any exception is printed to the console as a stack trace and
        /// polling goes on.
        /// </summary>
        private static void sleep (int millis)
        {
            try
            {
                Thread.Sleep(millis);
            }
            catch(Exception e)
            {
                Console.WriteLine(e.StackTrace);
            }
        }

        #endregion

    }
}
