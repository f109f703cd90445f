/*
 * Loads the embedded acad.ctb resource bytes once, when the class is first initialized.
 */
namespace vdxFcnv.Resources
{
    internal static class ResourcesEx
    {
        private const string ResorcePath = "vdxFcnv.Resources";


        public static byte[] acad_ctb = VectorDraw.Serialize.vdResourceManager.GetResourceBytes(typeof(ResourcesEx), "acad.ctb", ResorcePath, "", false);
 

     

    }
}
