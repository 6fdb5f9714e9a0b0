using System;
using System.Windows;

namespace SmartShareTray
{
    /// <summary>
    /// SmartShareTray.exe error 0..4 | info | service 1..3 | serviceing 1..2 | setting 0..3
    /// opens the named dialog with the given index; the exit code is 0 when the dialog answers
    /// true, 1 otherwise, and 2 for a dialog name it does not know.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            int index = args.Length > 1 ? int.Parse(args[1]) : 0;
            Window dialog;
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "error": dialog = new SmartShareError(index); break;
                case "info": dialog = new SmartShareInfo(); break;
                case "service": dialog = new SmartShareService(index); break;
                case "serviceing": dialog = new SmartShareServiceIng(index); break;
                case "setting": dialog = new SmartShareSetting(index); break;
                default: return 2;
            }
            return dialog.ShowDialog() == true ? 0 : 1;
        }
    }
}
