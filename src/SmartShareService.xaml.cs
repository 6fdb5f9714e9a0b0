/*
 * Asks the user a localized OK/No question about the service and reports the answer through
 * DialogResult, so it is meant to be opened with ShowDialog. The constructor stores which of three
 * prompts to show and hides the window. Window_Loaded then resolves the language file, labels the
 * buttons and picks the prompt, and Window_ContentRendered reveals the window. OK yields true,
 * while No and the close button yield false. Each text lookup goes through getXmlValue, which
 * reopens the XML file every time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

using System.Xml;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Windows.Threading;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SmartShareTray
{
    /// <summary>
    /// SmartShareService.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartShareService : System.Windows.Window
    {
        [DllImport("psapi", EntryPoint = "EmptyWorkingSet")]
        public static extern int EmptyWorkingSet(IntPtr handle);

        public const int WM_CLOSE = 0x0010;


        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

        [DllImport("user32")]
        public static extern bool ChangeWindowMessageFilter(UInt32 msg, ChangeWindowMessageFilterFlags flags);

        public enum ChangeWindowMessageFilterFlags : uint
        {
            Add = 1,
            Remove = 2
        }

        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }
        [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageTimeout(
        IntPtr windowHandle,
        uint Msg,
        IntPtr wParam,
        IntPtr lParam,
        SendMessageTimeoutFlags flags,
        uint timeout,
        out IntPtr result);

        public const int WM_USER_DMS = 3004;
        public const int WM_USER_DMR = 3005;

        string xmlPath = string.Empty;
        /// <summary>
        /// Prompt selector: 1 and 2 share a title but show different messages, and 3 uses the
        /// Service Close title. Other values leave the markup defaults.
        /// </summary>
        private int PageIndex = 1;

        public SmartShareService(int i)
        {
            this.InitializeComponent();
            PageIndex = i;
            // Kept transparent until the first render so the window does not show before its
            // labels are set.
            this.Opacity = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // All setup runs in one try; an exception stops it at that point and is ignored,
                // leaving later labels at their markup defaults.
                this.Topmost = true;
                // A base of C:\App\Bin\ gives C:\App\Update\xml\lgss_lang_ + UserLang + .xml, or
                // lgss_lang_eng.xml when that file does not exist.
                xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_" + csInfo.UserLang + ".xml";
                if (!File.Exists(xmlPath))
                {
                    xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_eng.xml";
                }

                Ok_button.Content = getXmlValue("common/ok");
                No_button.Content = getXmlValue("common/no");

                if (PageIndex == 1)
                {
                    this.Title = "SmartShare Service_" + csInfo.UserName;
                    // The stored text marks line breaks with "@@@".
                    ServiceText.Text = getXmlValue("tray/traymessbox_2").Replace("@@@", Environment.NewLine);
                }
                else if (PageIndex == 2)
                {
                    this.Title = "SmartShare Service_" + csInfo.UserName;
                    ServiceText.Text = getXmlValue("tray/traymessbox_1").Replace("@@@", Environment.NewLine);

                }
                else if (PageIndex == 3)
                {
                    this.Title = "SmartShare Service Close_" + csInfo.UserName;
                    ServiceText.Text = getXmlValue("tray/traymessbox_5").Replace("@@@", Environment.NewLine);

                }

            }
            catch { }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.Source.GetType().Name.ToLowerInvariant() != "button")
                {
                    this.DragMove();
                }
            }
        }

        private void No_button_Click(object sender, RoutedEventArgs e)
        {

            // Setting DialogResult on a window opened with ShowDialog closes it and makes
            // ShowDialog return this value.
            this.DialogResult = false;
        }

        private void Ok_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF throws InvalidOperationException when DialogResult is set on a window not
                // shown through ShowDialog; the catch absorbs it here.
                this.DialogResult = true;
            }
            catch
            {
            }
        }

        private void window_btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Does a full file reload on each call and applies a root-relative XPath. It returns the
        /// InnerText of the first match, or an empty string for a missing file or node or any
        /// exception.
        /// </summary>
        private string getXmlValue(string strNode)
        {
            try
            {
                string strRet = "";

                System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;

                if (File.Exists(xmlPath))
                {
                    xmlDoc.Load(xmlPath);

                    System.Xml.XmlNode root = xmlDoc.DocumentElement;
                    System.Xml.XmlNode node = root.SelectSingleNode(strNode);
                    if (node != null)
                    {
                        strRet = node.InnerText;
                    }
                }

                return strRet;
            }
            catch
            {
                return string.Empty;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // The window was topmost since loading so that it opened in front. Now it can be
            // covered again and becomes visible, and the working set is trimmed with errors
            // ignored.
            this.Topmost = false;
            this.Opacity = 1;
            try
            {
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            }
            catch { }
        }

    }
}
