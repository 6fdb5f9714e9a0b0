/*
 * Shows a confirmation dialog whose text and buttons depend on the index the caller passes, 0 to
 * 3. On load it picks the language XML, falling back to the eng file, fills in the button
 * captions, and joins message parts, turning "@@@" markers into line breaks. OK reboots the
 * machine for 0, runs SmartShareRestart.exe for 1 to 3, then closes. For index 3, No and the close
 * button start SmartShareIntro.exe unless a SmartShare process is running; for index 1, the close
 * button starts the tray when its window is missing. The window stays invisible until its first
 * render and can be dragged from anywhere except a button.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace SmartShareTray
{
    /// <summary>
    /// SmartShareSetting.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartShareSetting : Window
    {

        /// <summary>
        /// Called after the first render to trim this process's working set.
        /// </summary>
        [DllImport("psapi")]
        public static extern int EmptyWorkingSet(IntPtr handle);

        /// <summary>
        /// 0 to 3 select the text, the captions and the button actions; any other value leaves the
        /// message empty and makes every button just close.
        /// </summary>
        int WindowIndex;
        string xmlPath = string.Empty;

        public const int WM_CLOSE = 0x0010;
        public const int WM_USER_DMS = 3000 + 4;
        public const int WM_USER_DMR = 3000 + 5;

        /// <summary>
        /// With a null class name, FindWindow matches on the window title alone.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

        [DllImport("user32")]
        public static extern bool ChangeWindowMessageFilter(uint msg, ChangeWindowMessageFilterFlags flags);

        public enum ChangeWindowMessageFilterFlags : uint
        {
            Add = 1,
            Remove = 2
        }

        public SmartShareSetting(int w)
        {
            InitializeComponent();
            WindowIndex = w;
            // Stays fully transparent until Window_ContentRendered sets Opacity to 1.
            this.Opacity = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Topmost = true;
                this.Title = "SmartShare Setting_" + csInfo.UserName;

                // Same path rule as the service window: the Update folder sits one level above the
                // base directory.
                xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\xml\talnenor_lang_" + csInfo.UserLang + ".xml";

                if (!File.Exists(xmlPath))
                {
                    xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\xml\talnenor_lang_eng.xml";
                }

                // Default captions; index 0 replaces them with confirm and cancel.
                Ok_button.Content = getXmlValue("common/ok");
                No_button.Content = getXmlValue("common/no");

                if (WindowIndex == 0)
                {
                    Ok_button.Content = getXmlValue("common/confirm");
                    No_button.Content = getXmlValue("common/cancel");

                    // "@@@" in the XML text marks a line break, so "A@@@B" shows as A and B on
                    // separate lines; index 0 puts a blank line between its two parts, indexes 1
                    // and 2 a single break.
                    RebootText.Text = getXmlValue("starterror/msg4_1").Replace("@@@", Environment.NewLine) + Environment.NewLine + Environment.NewLine +
                                            getXmlValue("starterror/msg4_2").Replace("@@@", Environment.NewLine);
                }
                else if (WindowIndex == 1)
                {
                    RebootText.Text = getXmlValue("starterror/msg1_1").Replace("@@@", Environment.NewLine) + Environment.NewLine +
                                            getXmlValue("starterror/msg1_2").Replace("@@@", Environment.NewLine);
                }
                else if (WindowIndex == 2)
                {
                    RebootText.Text = getXmlValue("starterror/msg7_1").Replace("@@@", Environment.NewLine) + Environment.NewLine +
                                            getXmlValue("starterror/msg7_2").Replace("@@@", Environment.NewLine);
                }
                else if (WindowIndex == 3)
                {
                    RebootText.Text = getXmlValue("starterror/msg7_3").Replace("@@@", Environment.NewLine);
                }
            }
            catch { }

        }

        private void Ok_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (WindowIndex == 0)
                {
                    Process p1 = new Process();

                    p1.StartInfo.FileName = "cmd.exe";
                    // Shutdown with -r -f -t 00 restarts at once and forces running programs
                    // closed; the cmd window is hidden.
                    p1.StartInfo.Arguments = @"/c ShutDown.exe -r -f -t 00";
                    p1.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    p1.Start();

                }
                else if (WindowIndex == 1)
                {
                    // With bWait false this returns straight away; if the executable is missing,
                    // nothing starts and no error is raised.
                    Run_ShellWait(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\SmartShareRestart.exe", "start", false, ProcessWindowStyle.Normal);
                }
                else if (WindowIndex == 2)
                {
                    Run_ShellWait(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\SmartShareRestart.exe", "start", false, ProcessWindowStyle.Normal);
                }
                else if (WindowIndex == 3)
                {
                    // Same restart program, started with "start firewall" instead of "start".
                    Run_ShellWait(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\SmartShareRestart.exe", "start firewall", false, ProcessWindowStyle.Normal);
                }
            }
            catch { }
            // Runs for every index, even after an exception.
            Close();
        }

        private void No_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (WindowIndex == 0)
                {

                }
                else if (WindowIndex == 1)
                {

                }
                else if (WindowIndex == 2)
                {

                }
                else if (WindowIndex == 3)
                {
                    // The loop only tests whether any process named SmartShare exists; the first
                    // match returns before Close, so the dialog stays open and Intro is not
                    // started.
                    foreach (Process process in Process.GetProcessesByName("SmartShare"))
                    {
                        //창을 띄우지 않도록..
                        return;
                    }
                    // Reached only when no SmartShare process is running.
                    Process.Start(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\DMC\SmartShareIntro.exe", "start");
                }
            }
            catch { }
            Close();

        }

        private void window_btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Index 60 and index 0 take no action here and just close.
                if (WindowIndex == 60)
                {
                }
                else if (WindowIndex == 1)
                {
                    //트레이 켜주기..
                    IntPtr intPtr = FindWindow(null, "SmartShareTray_" + csInfo.UserName);
                    // The tray is started only when no window titled SmartShareTray_ plus the user
                    // name exists.
                    if (intPtr.Equals(IntPtr.Zero))
                    {
                        Process.Start(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\SmartShareTray.exe", "start");
                    }
                }
                else if (WindowIndex == 2)
                {

                }
                else if (WindowIndex == 3)
                {
                    // Same check as the No button: a running SmartShare process returns early,
                    // skipping Intro and Close.
                    foreach (Process process in Process.GetProcessesByName("SmartShare"))
                    {
                        //창을 띄우지 않도록..
                        return;
                    }
                    Process.Start(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\DMC\SmartShareIntro.exe", "start");
                }
            }
            catch { }
            Close();
        }

        /// <summary>
        /// Reparses the file on each call and returns the first XPath match's InnerText, or an
        /// empty string when the file or node is missing or loading fails.
        /// </summary>
        private string getXmlValue(string strNode)
        {
            try
            {
                string returnValue = "";

                XmlDocument xmlDoc = new XmlDocument();

                if (File.Exists(xmlPath))
                {
                    xmlDoc.Load(xmlPath);

                    XmlNode root = xmlDoc.DocumentElement;

                    XmlNode node = root.SelectSingleNode(strNode);

                    if (node != null)
                    {
                        returnValue = node.InnerText;
                    }
                }

                return returnValue;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Starts sPath only if the file exists, adding " " plus sSilent when sSilent is not blank.
        /// Returns true whenever no exception occurs, including when the file is missing, and false
        /// only on an exception, such as a null sSilent.
        /// </summary>
        public bool Run_ShellWait(string sPath, string sSilent, bool bWait, ProcessWindowStyle oPWStyle)
        {
            bool bReturn = false;

            try
            {
                Process install = new Process();

                if (File.Exists(sPath))
                {
                    install.StartInfo.FileName = sPath;

                    if (sSilent.Trim() != "")
                    {
                        install.StartInfo.Arguments = " " + sSilent;
                    }
                    install.StartInfo.WindowStyle = oPWStyle;
                    install.Start();

                    if (bWait == true)
                    {
                        // Polls every 500 ms until the process exits, calling DoEvents between
                        // polls so queued messages are still handled while it waits.
                        while (true)
                        {
                            if (install.HasExited == true)
                            {
                                break;
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(500);
                                System.Windows.Forms.Application.DoEvents();
                            }
                        }
                    }
                }
                bReturn = true;
            }
            catch (System.Exception)
            {
                bReturn = false;
            }

            return bReturn;
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            this.Topmost = false;
            // Made visible only now, after the first render, matching the Opacity 0 set in the
            // constructor.
            this.Opacity = 1.0;
            try
            {
                // Asks Windows to trim this process's working set; any failure is ignored.
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            }
            catch { }
        }

        [System.Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {

                // Dragging starts only when the event source's type name is not "button", ignoring
                // case, so pressing a button still clicks it instead of moving the window.
                if (e.Source.GetType().Name.ToLowerInvariant() != "button")
                {
                    this.DragMove();
                }
            }
        }

    }
}
