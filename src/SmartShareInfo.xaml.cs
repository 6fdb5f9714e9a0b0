/*
 * Shows an information dialog with a localized confirm button and the product version read from
 * the registry. All setup runs in the constructor inside one try block, so an exception there
 * stops setup and leaves the remaining labels at their markup defaults. The window starts
 * transparent and topmost. After its first render it becomes visible and non-topmost, and the
 * process working set is trimmed. Dragging anywhere but a button moves it, and both buttons close
 * it.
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
using System.Windows.Interop;
using System.Runtime.InteropServices;

using Microsoft.Win32;


namespace SmartShareTray
{
    /// <summary>
    /// SmartShareInfo.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartShareInfo : System.Windows.Window
    {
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


        /// <summary>
        /// Adds or removes a message in this process's UIPI message filter, which controls whether
        /// lower-integrity processes may send it.
        /// </summary>
        [DllImport("user32")]
        public static extern bool ChangeWindowMessageFilter(UInt32 msg, ChangeWindowMessageFilterFlags flags);

        public enum ChangeWindowMessageFilterFlags : uint
        {
            Add = 1,
            Remove = 2
        }


        public const int WM_USER_DMS = 3004;
        public const int WM_USER_DMR = 3005;

        string xmlPath = string.Empty;

        public SmartShareInfo()
        {

            this.InitializeComponent();
            try
            {
                this.Topmost = true;
                this.Opacity = 0;
                this.Title = "SmartShare Information_" + csInfo.UserName;
                // Resolves to the Update\xml folder beside the application folder, for example
                // C:\App\Update\xml\ when running from C:\App\Bin\. The English file is used when
                // the user's language file is absent.
                xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_" + csInfo.UserLang + ".xml";
                if (!File.Exists(xmlPath))
                {
                    xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + "\\Update\\xml\\lgss_lang_eng.xml";
                }

                ok_button.Content = getXmlValue("common/confirm");

                // Shows an empty string when the version cannot be read.
                VersionText.Text = this.GetMainVersion();


            }
            catch { }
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
        /// Opens the subkey read-only under HKEY_USERS\.DEFAULT and returns its Version value
        /// converted with ToString. If the subkey is absent, OpenSubKey returns null and GetValue
        /// throws, which the catch turns into string.Empty. A key that lacks the value also yields
        /// an empty string.
        /// </summary>
        private string GetMainVersion()
        {
            try
            {
                string strRet = string.Empty;

                String subKeyName = @".DEFAULT\Software\GALRALIO\SELSALIO Smart Share\Parameters";
                RegistryKey key = Registry.Users.OpenSubKey(subKeyName, false);

                Object obj = key.GetValue("Version", null);
                key.Close();
                if (obj != null)
                {
                    strRet = obj.ToString();
                }
                return strRet;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Reloads the file on every call and returns the InnerText of the first node matching the
        /// root-relative XPath. It returns an empty string when the file or node is missing or
        /// loading fails. With no resolver set, external entities are not fetched.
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

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Clicks on buttons must not start a drag, so elements whose runtime type is named
                // Button are excluded.
                if (e.Source.GetType().Name.ToLowerInvariant() != "button")
                {
                    this.DragMove();
                }
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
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
