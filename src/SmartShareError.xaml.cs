/*
 * Shows one of five localized error messages, chosen by the index passed to the constructor. The
 * window starts transparent, becomes topmost on load, and turns fully visible and non-topmost once
 * its content has rendered. Load fixes the language file path, and each label is then looked up by
 * XPath through getXmlValue, which reopens the file on every call. Both buttons close the window,
 * and dragging anywhere except a button moves it.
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

namespace SmartShareTray
{
    /// <summary>
    /// SmartShareError.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartShareError : System.Windows.Window
    {
        /// <summary>
        /// Trims the current process's working set; called once after the first render, with any
        /// failure ignored.
        /// </summary>
        [DllImport("psapi", EntryPoint = "EmptyWorkingSet")]
        public static extern int EmptyWorkingSet(IntPtr handle);

        public const int WM_CLOSE = 0x0010;


        [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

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
        /// Selects the message, 0 through 4; any other value leaves the title and text as defined
        /// in the markup.
        /// </summary>
        private int WindowIndex = 0;

        public SmartShareError(int w)
        {
            this.InitializeComponent();
            WindowIndex = w;
            // Kept transparent so the window does not show before its text is filled in;
            // Window_ContentRendered restores full opacity.
            this.Opacity = 0;

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = true;
            // BaseDirectory normally ends with a separator, so GetParent returns the application
            // folder itself and .Parent its parent: running from C:\App\Bin\ reads
            // C:\App\Update\xml\lgss_lang_ + UserLang + .xml.
            xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_" + csInfo.UserLang + ".xml";
            if (!File.Exists(xmlPath))
            {
                // If this English file is also missing, getXmlValue returns empty strings for
                // every label.
                xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_eng.xml";
            }
            ok_button.Content = getXmlValue("common/confirm");
            if (WindowIndex == 0)
            {
                this.Title = "SmartShare Guests_" + csInfo.UserName;
                // The stored text marks line breaks with "@@@", which are expanded here.
                ErrorText.Text = getXmlValue("starterror/msg1_3").Replace("@@@", Environment.NewLine);
            }
            else if (WindowIndex == 1)
            {
                this.Title = "SmartShare DMS Error_" + csInfo.UserName;
                ErrorText.Text = getXmlValue("tray/traymessbox_6").Replace("@@@", Environment.NewLine);

            }
            else if (WindowIndex == 2)
            {
                this.Title = "SmartShare Setup Error_" + csInfo.UserName;
                ErrorText.Text = getXmlValue("starterror/msg2_2").Replace("@@@", Environment.NewLine);

            }
            else if (WindowIndex == 3)
            {
                this.Title = "SmartShare NetFramework Error_" + csInfo.UserName;
                // This case joins two messages, each with its own @@@ expansion, separated by one
                // extra line break.
                ErrorText.Text = getXmlValue("starterror/msg5_1").Replace("@@@", Environment.NewLine) + Environment.NewLine + getXmlValue("starterror/msg5_2").Replace("@@@", Environment.NewLine);

            }
            else if (WindowIndex == 4)
            {
                this.Title = "SmartShare Network Error_" + csInfo.UserName;
                ErrorText.Text = getXmlValue("tray/traymessbox_11").Replace("@@@", Environment.NewLine);
            }
        }

        private void ok_button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void window_btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reloads the whole file on each call and evaluates strNode as an XPath relative to the
        /// root element, so "common/confirm" selects the confirm child of a common child of the
        /// root. It returns the first match's InnerText, and returns "" for a missing file, a
        /// missing node or any load or parse exception. Clearing the resolver stops external DTDs
        /// and entities from being fetched.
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
            // Topmost was set on load to bring the window to the front; dropping it now lets other
            // windows cover it again.
            this.Topmost = false;
            this.Opacity = 1;
            try
            {
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            }
            catch { }
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only the runtime type name is compared, so clicks on Button controls still reach
                // their handlers while any other element starts a window drag.
                if (e.Source.GetType().Name.ToLowerInvariant() != "button")
                {
                    this.DragMove();
                }
            }
        }

    }
}
