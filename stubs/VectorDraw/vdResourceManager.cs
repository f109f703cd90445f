// Stand-in for the resource manager of the drawing library's own serializer, which is not to be
// had: it only returns the bytes of a resource embedded in the caller's assembly.
using System;
using System.IO;

namespace VectorDraw.Serialize
{
    public static class vdResourceManager
    {
        /// <summary>
        /// The bytes of the embedded resource path + "." + name in the assembly of type; null when
        /// there is none. The last two arguments are accepted and not used by this stand-in.
        /// </summary>
        public static byte[] GetResourceBytes (Type type, string name, string path, string alternatePath, bool compressed)
        {
            using(Stream stream = type.Assembly.GetManifestResourceStream(path + "." + name))
            {
                if(stream == null)
                    return null;
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
