/*
 * Shows a topmost progress window whose behaviour depends on the index the caller passes, 1 or 2.
 * On load it finds the language XML, falling back to the eng file, and shows the matching message.
 * It starts a 70 ms spinner timer and a one-minute timeout timer, then calls ServiceStart, which
 * stops, messages or launches the SmartShareDMS and SmartShareDMR processes of the current
 * session. When the minute is up, CloseTimer_Tick stops or messages those processes again and sets
 * DialogResult to false. Each window is found by a title or class name ending in csInfo.UserName,
 * so only this user's instances are affected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;

namespace SmartShareTray
{
    /// <summary>
    /// SmartShareServiceIng.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartShareServiceIng : Window
    {
        /// <summary>
        /// Spinner timer: each tick turns the loading element 30 degrees further.
        /// </summary>
        System.Windows.Threading.DispatcherTimer loadingTimer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Timeout timer: CloseTimer_Tick disables it on its first tick, so the timeout action runs
        /// only once.
        /// </summary>
        System.Windows.Threading.DispatcherTimer CloseTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Set in Window_Loaded before any getXmlValue call, because getXmlValue reads only from
        /// this path.
        /// </summary>
        string xmlPath = string.Empty;
        public const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Custom message ids 3004 and 3005 sent to the DMS and DMR windows; the receiving windows
        /// must use the same numbers.
        /// </summary>
        public const int WM_USER_DMS = 3000 + 4;
        public const int WM_USER_DMR = 3000 + 5;
        
        /// <summary>
        /// 1 and 2 select the text, the startup action and the timeout action; any other value
        /// leaves the text unset and sends nothing, but the window still closes after a minute.
        /// </summary>
        int WindowIndex = 1;

        /// <summary>
        /// Rotation in degrees, cycling 0, 30, ..., 330 and then back to 0.
        /// </summary>
        int SpinnerAngle = 0;

        [DllImport("psapi")]
        public static extern int EmptyWorkingSet(IntPtr handle);

        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern IntPtr FindWindow(string strClassName, string strWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessageTimeout(IntPtr windowHandle, uint Msg, IntPtr wParam, IntPtr lParam,
  SendMessageTimeoutFlags flags, uint timeout, out IntPtr result);

        public enum ChangeWindowMessageFilterFlags : uint
        {
            Add = 1,
            Remove = 2
        }

        /// <summary>
        /// Only SMTO_ABORTIFHUNG is passed below, so a send returns early instead of waiting the
        /// full timeout when the target window is hung.
        /// </summary>
        [Flags]
        public enum SendMessageTimeoutFlags : uint
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8
        }

        /// <summary>
        /// Stores the mode before Window_Loaded runs, because Window_Loaded reads it.
        /// </summary>
        public SmartShareServiceIng(int w)
        {
            InitializeComponent();
            WindowIndex = w;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Topmost only until the first render, when Window_ContentRendered clears it.
            this.Topmost = true;
            try
            {
                this.Title = "SmartShare Service ING_" + csInfo.UserName;

                // GetParent of a base directory with a trailing separator returns that same
                // directory, so .Parent is one level up: for a base of ...\App\Bin\ this gives
                // ...\App\Update\xml\talnenor_lang_ plus UserLang plus .xml.
                xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\xml\talnenor_lang_" + csInfo.UserLang + ".xml";

                // If the eng file is missing too, getXmlValue returns empty strings and the
                // message stays blank.
                if (!File.Exists(xmlPath))
                {
                    xmlPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\Update\xml\talnenor_lang_eng.xml";
                }

                if (WindowIndex == 1)
                {
                    this.ServiceText.Text = getXmlValue("tray/traymessbox_8");
                }
                else if (WindowIndex == 2)
                {
                    this.ServiceText.Text = getXmlValue("tray/traymessbox_9");
                }


                // 70 ms ticks and 30-degree steps make one full turn every 12 ticks, about 0.84 s.
                loadingTimer.Interval = new TimeSpan(0, 0, 0, 0, 70);
                loadingTimer.Tick += new EventHandler(loadingTimer_Tick);
                loadingTimer.IsEnabled = true;

                // TimeSpan(hours, minutes, seconds) here means one minute.
                CloseTimer.Interval = new TimeSpan(0, 1, 0);
                CloseTimer.Tick += new EventHandler(CloseTimer_Tick);
                CloseTimer.IsEnabled = true;
                // Runs on the UI thread after both timers are enabled; its Sleep and blocking
                // sends delay the first ticks until it returns.
                ServiceStart(WindowIndex);

            }
            catch { }
        }

        private void CloseTimer_Tick(object sender, EventArgs e)
        {
            CloseTimer.IsEnabled = false;
            try
            {

                // Mode 2 ends both DMS and DMR, but only when their windows exist and only
                // processes in this session, so other users' instances are left alone.
                if (WindowIndex == 2)
                {
                    IntPtr intPtr = FindWindow(null, "SmartShareDMS_" + csInfo.UserName);
                    if (!intPtr.Equals(IntPtr.Zero))
                    {
                        using (Process current = Process.GetCurrentProcess())
                        foreach (Process p in Process.GetProcessesByName("SmartShareDMS"))
                        {
                            using (p)
                            if (p.SessionId == current.SessionId)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch
                                {
                                    // When Kill throws, a WM_CLOSE is sent to the window instead,
                                    // waiting at most 500 ms.
                                    if (!intPtr.Equals(IntPtr.Zero))
                                    {
                                        SendMessageTimeout(intPtr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 500, out intPtr);
                                    }
                                }
                            }
                        }
                    }

                    // DMR is found by class name, whereas DMS is found by window title.
                    intPtr = FindWindow("SmartShareDMR_" + csInfo.UserName, null);
                    if (!intPtr.Equals(IntPtr.Zero))
                    {
                        using (Process current = Process.GetCurrentProcess())
                        foreach (Process p in Process.GetProcessesByName("SmartShareDMR"))
                        {
                            using (p)
                            if (p.SessionId == current.SessionId)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch
                                {
                                    if (!intPtr.Equals(IntPtr.Zero))
                                    {
                                        SendMessageTimeout(intPtr, WM_CLOSE, IntPtr.Zero, IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 500, out intPtr);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (WindowIndex == 1)
                {

                    // Mode 1 sends DMS the same message and wParam that ServiceStart sent at
                    // startup.
                    IntPtr intPtrDMS = FindWindow(null, "SmartShareDMS_" + csInfo.UserName);
                    if (!intPtrDMS.Equals(IntPtr.Zero))
                        SendMessageTimeout(intPtrDMS, WM_USER_DMS, new IntPtr(6), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 500, out intPtrDMS);
                }
            }
            catch { }
            // Reached even when every step above failed; setting DialogResult closes a window
            // opened with ShowDialog.
            this.DialogResult = false;
        }

        private void loadingTimer_Tick(object sender, EventArgs e)
        {
            loadingTimer.IsEnabled = false;
            // Wraps before the transform is applied, so the applied angle stays within 0 to 330.
            if (SpinnerAngle >= 360)
                SpinnerAngle = 0;

            // A new transform replaces the old one each tick, so the angle is absolute rather than
            // added to the previous rotation.
            loading.RenderTransform = new RotateTransform(SpinnerAngle);
            SpinnerAngle = SpinnerAngle + 30;

            loadingTimer.IsEnabled = true;
        }

        /// <summary>
        /// Loads and parses the whole file on every call; strNode is an XPath from the root
        /// element, so "tray/traymessbox_8" selects that child of a tray child. Returns the first
        /// match's InnerText, or an empty string when the file or node is missing or loading fails.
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
        /// Mode 1 stops this session's DMR processes, then messages DMS, or launches it when no DMS
        /// window exists. Mode 2 only sends messages to both windows and stops nothing.
        /// </summary>
        private void ServiceStart(int index)
        {
            try
            {
                if (index == 1)
                {
                    IntPtr intPtr = FindWindow("SmartShareDMR_" + csInfo.UserName, null);
                    if (!intPtr.Equals(IntPtr.Zero))
                    {
                        using (Process current = Process.GetCurrentProcess())
                        foreach (Process p in Process.GetProcessesByName("SmartShareDMR"))
                        {
                            using (p)
                            if (p.SessionId == current.SessionId)
                            {
                                try
                                {
                                    p.Kill();
                                }
                                catch
                                {
                                }
                            }
                        }
                    }

                    // Blocks the UI thread for 200 ms before looking up the DMS window, so the
                    // spinner pauses meanwhile.
                    System.Threading.Thread.Sleep(200);

                    intPtr = FindWindow(null, "SmartShareDMS_" + csInfo.UserName);
                    if (!intPtr.Equals(IntPtr.Zero))
                        SendMessageTimeout(intPtr, WM_USER_DMS, new IntPtr(6), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 500, out intPtr);
                    else
                    {
                        if (File.Exists(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\DMS\SmartShareDMS.exe"))
                        {
                            // The returned Process is disposed at once while the started program
                            // keeps running; ?. covers Start returning null.
                            try { Process.Start(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName + @"\DMS\SmartShareDMS.exe", "-autoservice")?.Dispose(); }
                            catch { }
                        }
                    }
                }
                else if (index == 2)
                {
                    IntPtr intPtr = FindWindow(null, "SmartShareDMS_" + csInfo.UserName);
                    if (!intPtr.Equals(IntPtr.Zero))
                    {
                        // DMS gets up to 1000 ms here, twice the wait used for the other sends.
                        SendMessageTimeout(intPtr, WM_USER_DMS, new IntPtr(2), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 1000, out intPtr);
                    }

                    intPtr = FindWindow("SmartShareDMR_" + csInfo.UserName, null);
                    if (!intPtr.Equals(IntPtr.Zero))
                    {
                        SendMessageTimeout(intPtr, WM_USER_DMR, new IntPtr(42), IntPtr.Zero, SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 500, out intPtr);
                    }
                }
            }
            catch { }

        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Drops Topmost after the first render so other windows can cover this one again.
            this.Topmost = false;

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing and Closed both stop the timers, so no spinner update or timeout action runs
            // once closing has begun.
            CloseTimer.IsEnabled = false;
            loadingTimer.IsEnabled = false;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseTimer.IsEnabled = false;
            loadingTimer.IsEnabled = false;
        }

    }
}
