using System;
using System.Windows.Forms;

namespace QUADARIO.SystemTest.Utils
{
    public static class ScreenInfoUtils
    {
        /// <summary>
        /// Width and height of the virtual screen, which spans all monitors.
        /// </summary>
        public static Tuple<int, int> GetVirtualScreenSize()
        {
            var screen = SystemInformation.VirtualScreen;
            return Tuple.Create(screen.Width, screen.Height);
        }
    }
}
