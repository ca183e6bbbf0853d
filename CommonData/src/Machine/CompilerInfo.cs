using System.Diagnostics;

namespace CommonData.Machine
{
    public static class CompilerInfo
    {
        public static bool Debug
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        public static bool Release => !Debug;
    }
}
