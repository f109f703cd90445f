using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AGK_Translation_Loader
{
    /// <summary>
    /// Texts of the program by marked key ("@OPC_..."), read from OpsCenter.lng beside the
    /// program: one key a line, then its pt-BR and its en-US text, separated by tabs.
    /// </summary>
    public static class I18n
    {
        public static Encoding encoding = Encoding.UTF8;
        public static string language = "pt-BR";
        private static readonly Dictionary<string, string[]> textos = new Dictionary<string, string[]>();

        public static void Load ()
        {
            textos.Clear();
            foreach(string linha in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpsCenter.lng"), encoding))
            {
                string[] partes = linha.Split('\t');
                if(partes.Length == 3)
                    textos[partes[0]] = partes;
            }
        }

        /// <summary>The key itself when the file has no text for it.</summary>
        public static string TXT (string key)
        {
            return textos.TryGetValue(key, out string[] texto) ? texto[language == "en-US" ? 2 : 1] : key;
        }
    }
}
