using System.IO;
using AGK_Translation_Loader;
using Microsoft.Win32;
using Xunit;

namespace OpsCenter.Tests
{
    [Collection("api")]
    public class StartUpTests
    {
        [Fact]
        public void TextsComeInTheChosenLanguageAndAnUnknownKeyStaysItself ()
        {
            Assert.Equal("Limites", I18n.TXT("@OPC_LIMITES"));
            I18n.language = "en-US";
            try
            {
                Assert.Equal("Boundary", I18n.TXT("@OPC_LIMITES"));
                Assert.Equal("@OPC_NO_SUCH_KEY", I18n.TXT("@OPC_NO_SUCH_KEY"));
            }
            finally
            {
                I18n.language = "pt-BR";
            }
        }

        [Fact]
        public void PastaimpChoosesTheDataFolderOnlyWhenItExists ()
        {
            // SetDataFolder runs once a start; each call here begins as a start with no user name does.
            string existing = Api.NewFolder();
            Registry.SetValue(@"HKEY_CURRENT_USER\Teltano\AgroCAD\PASTAIMP", "", existing);
            Utils._user = null;
            Utils.SetDataFolder();
            Assert.Equal(existing, Program._dirDados);

            string missing = Path.Combine(existing, "missing");
            Registry.SetValue(@"HKEY_CURRENT_USER\Teltano\AgroCAD\PASTAIMP", "", missing);
            Utils._user = null;
            Utils.SetDataFolder();
            Assert.Equal(Path.Combine(Utils.basePathAgroCAD, "Data") + "/", Program._dirDados);
            Assert.Equal(missing, Registry.GetValue(@"HKEY_CURRENT_USER\Teltano\AgroCAD\PASTAIMP", "", null));
        }
    }
}
