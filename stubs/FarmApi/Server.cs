// Stand-in for the remote farm-data API and its sign-in server, which can't be reached from
// these machines: an HttpListener on 127.0.0.1 that serves the organizations, clients, farms,
// fields, boundaries, operations and guidance lines of a JSON data file, signs in with one-time
// codes, makes each operation's shapefile zip from its records and stores uploaded files.
// Start: mono FarmApi.exe <data.json> [port=5080] [pageSize=2] [expiresIn=3600]
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using DotSpatial.Data;
using DotSpatial.Topology;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FarmApi
{
    public class Server
    {
        /// <summary>The lists that an item's links lead to, under their data names.</summary>
        private static readonly string[] listas = { "clients", "farms", "fields", "boundaries", "fieldOperations", "guidanceLines" };
        private readonly JObject dados;
        private readonly string pastaDados, raiz;
        private readonly int tamanhoPagina, expiraEm;
        private readonly HashSet<string> codigos = new HashSet<string>(), acessos = new HashSet<string>(),
            refreshes = new HashSet<string>(), pedidos = new HashSet<string>();
        private readonly Dictionary<string, string> envios = new Dictionary<string, string>();
        private readonly HttpListener listener = new HttpListener();

        public Server (string dataFile, int port, int pageSize, int expiresIn)
        {
            dados = JObject.Parse(File.ReadAllText(dataFile));
            pastaDados = Path.GetDirectoryName(Path.GetFullPath(dataFile));
            raiz = "http://127.0.0.1:" + port + "/";
            tamanhoPagina = pageSize;
            expiraEm = expiresIn;
            listener.Prefixes.Add(raiz);
        }

        public static void Main (string[] args)
        {
            int Arg (int i, int padrao) => args.Length > i ? int.Parse(args[i]) : padrao;
            var server = new Server(args[0], Arg(1, 5080), Arg(2, 2), Arg(3, 3600));
            server.Start();
            Console.WriteLine("Listening on " + server.raiz);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public void Start ()
        {
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while(listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch(HttpListenerException) { return; }
                    catch(ObjectDisposedException) { return; }
                    Responde(ctx);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop ()
        {
            listener.Close();
        }

        /// <summary>A new access token and refresh token, as the token endpoint gives them.</summary>
        public string[] IssueToken ()
        {
            string[] par = { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };
            acessos.Add(par[0]);
            refreshes.Add(par[1]);
            return par;
        }

        /// <summary>Where the files uploaded to an organization are stored.</summary>
        public string UploadFolder (string organizationId)
        {
            return Path.Combine(pastaDados, "uploads", organizationId);
        }

        private void Responde (HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse resp = ctx.Response;
            string caminho = req.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if(caminho == "/oauth2/v1/authorize")
                {
                    string codigo = Guid.NewGuid().ToString("N").Substring(0, 8);
                    codigos.Add(codigo);
                    Console.WriteLine("Sign-in code: " + codigo);
                    Escreve(resp, 200, "text/html", "<html><body><h1>Sign-in code</h1><p style='font-size:2em'>" + codigo + "</p></body></html>");
                }
                else if(caminho == "/oauth2/v1/token" && req.HttpMethod == "POST")
                    Token(req, resp);
                else if(caminho.StartsWith("/download/"))
                    Zip(resp, caminho.Substring("/download/".Length), req.QueryString["shapeType"]);
                else if(caminho == "/platform" || caminho.StartsWith("/platform/"))
                {
                    string auth = req.Headers["Authorization"] ?? "";
                    if(!auth.StartsWith("Bearer ") || !acessos.Contains(auth.Substring(7)))
                        Escreve(resp, 401, "application/json", "{\"message\":\"unauthorized\"}");
                    else
                        Api(req, resp, caminho.Substring("/platform".Length).Trim('/'));
                }
                else
                    Escreve(resp, 404, "text/plain", "not found");
            }
            catch(Exception e) when(e is ArgumentException || e is NullReferenceException || e is FormatException)
            {
                Escreve(resp, 404, "text/plain", "not found");
            }
        }

        private void Token (HttpListenerRequest req, HttpListenerResponse resp)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(req.InputStream).ReadToEnd());
            bool valido = form["grant_type"] == "authorization_code" ? codigos.Remove(form["code"] ?? "")
                : form["grant_type"] == "refresh_token" && refreshes.Contains(form["refresh_token"] ?? "");
            if(!valido)
            {
                Escreve(resp, 400, "application/json", "{\"error\":\"invalid_grant\"}");
                return;
            }
            string[] par = IssueToken();
            Escreve(resp, 200, "application/json", JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "access_token", par[0] }, { "refresh_token", par[1] }, { "token_type", "Bearer" },
                { "expires_in", expiraEm }, { "scope", "org2 eq2 ag3 files offline_access" }
            }));
        }

        private void Api (HttpListenerRequest req, HttpListenerResponse resp, string caminho)
        {
            if(caminho == "")
                Json(resp, 200, new JObject { ["links"] = new JArray(Link("organizations", "organizations")) });
            else if(caminho.StartsWith("files/") && req.HttpMethod == "PUT")
            {
                if(!envios.TryGetValue(caminho.Substring("files/".Length), out string destino))
                {
                    Escreve(resp, 400, "text/plain", "unknown upload address");
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(destino));
                using(FileStream arquivo = File.Create(destino))
                    req.InputStream.CopyTo(arquivo);
                Escreve(resp, 204, "text/plain", "");
            }
            else if(caminho.EndsWith("/files") && req.HttpMethod == "POST")
            {
                var org = (JObject)Busca(caminho.Substring(0, caminho.Length - "/files".Length));
                string nome = Path.GetFileName((string)JObject.Parse(new StreamReader(req.InputStream).ReadToEnd())["name"]);
                string id = Guid.NewGuid().ToString("N");
                envios[id] = Path.Combine(UploadFolder((string)org["id"]), nome);
                resp.AddHeader("Location", raiz + "platform/files/" + id);
                Escreve(resp, 201, "text/plain", "");
            }
            else if(caminho.EndsWith("/shapefile"))
            {
                string operacao = caminho.Substring(0, caminho.Length - "/shapefile".Length);
                // The file is "being made" the first time it is asked for, and always for one marked neverReady.
                if((bool?)Busca(operacao)["neverReady"] == true || pedidos.Add(operacao))
                    Escreve(resp, 202, "text/plain", "");
                else
                {
                    resp.Redirect(raiz + "download/" + operacao + "?shapeType=" + req.QueryString["shapeType"]);
                    resp.StatusCode = 307;
                    resp.Close();
                }
            }
            else
                Pagina(resp, caminho, int.Parse(req.QueryString["start"] ?? "0"));
        }

        /// <summary>
        /// The data at a path such as organizations/0/clients/1/farms: list names and indexes in turn.
        /// </summary>
        private JToken Busca (string caminho)
        {
            JToken no = dados;
            string[] partes = caminho.Split('/');
            for(int i = 0; i < partes.Length; i++)
                no = i % 2 == 0 ? no[partes[i]] : no[int.Parse(partes[i])];
            return no ?? throw new ArgumentException(caminho);
        }

        private void Pagina (HttpListenerResponse resp, string caminho, int inicio)
        {
            var lista = (JArray)Busca(caminho);
            string nomeLista = caminho.Split('/').Last();
            var valores = new JArray();
            for(int i = inicio; i < Math.Min(inicio + tamanhoPagina, lista.Count); i++)
            {
                var item = (JObject)lista[i].DeepClone();
                string caminhoItem = caminho + "/" + i;
                var links = new JArray();
                foreach(string filha in listas.Where(l => item[l] != null))
                {
                    item.Remove(filha);
                    links.Add(Link(filha, caminhoItem + "/" + filha));
                }
                if(nomeLista == "organizations")
                {
                    links.Add(Link("uploadFile", caminhoItem + "/files"));
                    if((bool?)item["connected"] == false)
                        links.Add(Link("connections", caminhoItem + "/connections"));
                }
                if(nomeLista == "fieldOperations")
                {
                    item.Remove("records");
                    links.Add(Link("shapeFileAsync", caminhoItem + "/shapefile"));
                }
                if(links.Count > 0)
                    item["links"] = links;
                valores.Add(item);
            }
            var pagina = new JObject { ["values"] = valores, ["links"] = new JArray() };
            if(inicio + tamanhoPagina < lista.Count)
                ((JArray)pagina["links"]).Add(Link("nextPage", caminho + "?start=" + (inicio + tamanhoPagina)));
            Json(resp, 200, pagina);
        }

        /// <summary>
        /// The operation's records as a zipped shapefile: a point per record, or with shapeType
        /// Polygon the record's ring; every other member of a record is an attribute.
        /// </summary>
        private void Zip (HttpListenerResponse resp, string operacao, string tipo)
        {
            JArray registros = (JArray)Busca(operacao)["records"];
            bool poligono = tipo == "Polygon";
            var fs = new FeatureSet(poligono ? FeatureType.Polygon : FeatureType.Point);
            fs.Projection = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;
            var atributos = ((JObject)registros[0]).Properties().Where(p => p.Name != "lon" && p.Name != "lat" && p.Name != "ring").ToList();
            foreach(JProperty p in atributos)
                fs.DataTable.Columns.Add(p.Name, p.Value.Type == JTokenType.String ? typeof(string) : typeof(double));
            foreach(JObject registro in registros)
            {
                IEnumerable<Coordinate> pontos = poligono
                    ? registro["ring"].Select(c => new Coordinate((double)c[0], (double)c[1]))
                    : new[] { new Coordinate((double)registro["lon"], (double)registro["lat"]) };
                fs.AddFeature(new Feature(poligono ? FeatureType.Polygon : FeatureType.Point, pontos));
                DataRow linha = fs.DataTable.Rows[fs.DataTable.Rows.Count - 1];
                foreach(JProperty p in atributos)
                    linha[p.Name] = ((JValue)registro[p.Name]).Value;
            }
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            fs.SaveAs(Path.Combine(pasta, "operation.shp"), true);
            var memoria = new MemoryStream();
            using(var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
                foreach(string arquivo in Directory.GetFiles(pasta))
                    zip.CreateEntryFromFile(arquivo, Path.GetFileName(arquivo));
            Directory.Delete(pasta, true);
            resp.StatusCode = 200;
            resp.ContentType = "application/zip";
            resp.OutputStream.Write(memoria.ToArray(), 0, (int)memoria.Length);
            resp.Close();
        }

        private JObject Link (string rel, string caminho)
        {
            return new JObject { ["rel"] = rel, ["uri"] = raiz + "platform/" + caminho };
        }

        private static void Json (HttpListenerResponse resp, int status, JObject corpo)
        {
            Escreve(resp, status, "application/json", corpo.ToString(Formatting.None));
        }

        private static void Escreve (HttpListenerResponse resp, int status, string tipo, string corpo)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(corpo);
            resp.StatusCode = status;
            resp.ContentType = tipo;
            resp.OutputStream.Write(bytes, 0, bytes.Length);
            resp.Close();
        }
    }
}
