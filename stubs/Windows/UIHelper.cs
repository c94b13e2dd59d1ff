// Stand-in for the vendor's UI helper: sets a file dialog's start folder.
using System.IO;
using Microsoft.Win32;

namespace Apps.UIHelper.Extern
{
    public static class UIHelper
    {
        public static void CheckInitDirectory(OpenFileDialog dialog, string dir)
        {
            if (Directory.Exists(dir))
            {
                dialog.InitialDirectory = dir;
            }
        }
    }
}
