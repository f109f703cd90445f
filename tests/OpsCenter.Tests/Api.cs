using System;
using System.IO;
using AGK_Translation_Loader;
using FarmApi;
using OpsCenter.Sources.democlient;
using OpsCenter.Sources.generated.v3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OpsCenter.Tests
{
    /// <summary>The stand-in of the farm-data API on 127.0.0.1:5081, with the sample data.</summary>
    public class Api : IDisposable
    {
        public readonly Server Server;

        public Api ()
        {
            I18n.Load();
            Server = new Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-data.json"), 5081, 2, 3600);
            Server.Start();
        }

        /// <summary>Stores a token as Credencial_Salvar does, then runs Program.Start.</summary>
        public async System.Threading.Tasks.Task<string[]> SignIn (int expiresIn = 3600)
        {
            string[] token = Server.IssueToken();
            ApiCredentials.Credencial_Salvar(new Token { AccessToken = token[0], RefreshToken = token[1], ExpiresIn = expiresIn });
            await Program.Start();
            return token;
        }

        public static string NewFolder ()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose ()
        {
            Server.Stop();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<Api>
    {
    }
}
