/*
 * Window where the user picks a screen division. Each button's Tag holds "count,pattern". Clicking
 * a button stores both numbers and raises onMonitorDivided, so a listener can read MonitorNumber
 * and MonitorStyle from the sender. The window then closes, which raises onCloseWindow. Closing
 * without a choice raises only onCloseWindow.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ASM970.control.GUI.LPanel
{
    /// <summary>画面分割を選ぶ対象の機器</summary>
    public enum MonDevice
    {
        MONITOR,
    }

    /// <summary>
    /// 画面分割の選択ウィンドウ。選ぶと onMonitorDivided を発生させて閉じる。
    /// </summary>
    public partial class MonitorStyleWindow : Window
    {
        /// <summary>分割が選ばれた(sender = このウィンドウ)</summary>
        public event RoutedEventHandler onMonitorDivided;
        /// <summary>ウィンドウが閉じた</summary>
        public event EventHandler onCloseWindow;

        /// <summary>
        /// MONITOR is the only member, so this stays the value unless SelectMonitorID is called.
        /// </summary>
        private MonDevice device = MonDevice.MONITOR;

        /// <summary>選ばれた画面数(1/4/7/9/10/13/16)</summary>
        public short MonitorNumber { get; private set; }
        /// <summary>選ばれた表示パターン(4分割の A～D = 0～3、その他は 0)</summary>
        public short MonitorStyle { get; private set; }

        public MonitorStyleWindow()
        {
            InitializeComponent();
        }

        public void SelectMonitorID(MonDevice device)
        {
            this.device = device;
        }

        public MonDevice GetDeviceType()
        {
            return device;
        }

        private void Style_Click(object sender, RoutedEventArgs e)
        {
            // A Tag of "4,2" gives MonitorNumber 4 and MonitorStyle 2. A Tag without a comma, or
            // with non-numeric parts, throws here.
            string[] tag = ((string)((Button)sender).Tag).Split(',');
            MonitorNumber = short.Parse(tag[0]);
            MonitorStyle = short.Parse(tag[1]);
            // Handlers run before Close, so they read the new values while the window is still
            // open.
            if (onMonitorDivided != null)
            {
                onMonitorDivided(this, new RoutedEventArgs());
            }
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (onCloseWindow != null)
            {
                onCloseWindow(this, EventArgs.Empty);
            }
        }
    }
}
