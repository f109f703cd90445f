using System.IO;

namespace OpsCenter.Sources.democlient.utils
{
    public static class FileWriter
    {
        public static void writeToFile (Stream content, string path, string fileName)
        {
            Directory.CreateDirectory(path);
            using(content)
            using(FileStream file = File.Create(Path.Combine(path, fileName)))
                content.CopyTo(file);
        }
    }
}
