using System.Linq;
using System.Threading.Tasks;
using OpsCenter.Sources.democlient;
using OpsCenter.Sources.generated.v3;
using Xunit;

namespace OpsCenter.Tests
{
    [Collection("api")]
    public class SignInTests
    {
        private readonly Api api;

        public SignInTests (Api api)
        {
            this.api = api;
        }

        [Fact]
        public async Task StoredTokenSignsInAndListsOrganizationsByNameAcrossPages ()
        {
            await api.SignIn();

            Assert.True(Program._autenticado);
            Assert.Equal(new[] { "Alfa Sementes (**)", "Beta Graos", "Zeta Agro" }, TELA_DOWNLOAD.LOrgs.Select(org => org.name));
            Assert.Same(TELA_DOWNLOAD.LOrgs, TELA_UPLOAD.LOrgs);
        }

        [Fact]
        public async Task ExpiredTokenIsRefreshedThenSignsIn ()
        {
            string[] stored = await api.SignIn(-60);

            Assert.True(Program._autenticado);
            Assert.NotEqual(stored[0], ApiCredentials.Credencial_Ler().AccessToken);
            Assert.Equal(stored[1], ApiCredentials.Credencial_Ler().RefreshToken);
        }

        [Fact]
        public async Task RefusedRefreshLeavesTheProgramSignedOut ()
        {
            ApiCredentials.Credencial_Limpar();
            ApiCredentials.Credencial_Salvar(new Token { AccessToken = "old", RefreshToken = "unknown", ExpiresIn = -60 });

            await Program.Start();

            Assert.Null(Program._apiClient);
            Assert.False(Program._autenticado);
        }
    }
}
