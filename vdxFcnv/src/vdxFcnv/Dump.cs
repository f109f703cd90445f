/*
 * StartUp always reads true; assignments to it are discarded.
 */
namespace vdxFcnv
{
    public static class Dump
    {
        public static bool StartUp
        {
            get
            {
                return true;
            }
            set { }
        }
    }
}
