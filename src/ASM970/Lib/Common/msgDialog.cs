/*
 * Builds a message window entirely in code. It shows a 32-pixel system stop icon on the left,
 * wrapped message text beside it, and an OK button below on the right. The constructor does all of
 * the layout, and the caller shows the window. The OK button, Enter and Escape each close it.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ASM970.Lib.Common
{
    /// <summary>メッセージダイアログのアイコン(Win32 MB_ICON* と同じ値)</summary>
    public enum iconSelect
    {
        MB_ICONSTOP = 0x10,
    }

    /// <summary>
    /// アイコン・メッセージ・OKボタンのメッセージダイアログ。
    /// </summary>
    public class msgDialog : Window
    {
        /// <param name="icon">アイコン(停止アイコンのみ)</param>
        /// <param name="owner">親ウィンドウ(null = なし)</param>
        /// <param name="caption">タイトル</param>
        /// <param name="msgParams">message に埋め込む値({0}…、null = なし)</param>
        /// <param name="message">メッセージ</param>
        public msgDialog(iconSelect icon, Window owner, string caption, object[] msgParams, string message)
        {
            // With no owner the window is centred on the screen, otherwise over the owner. It
            // sizes itself to its content and cannot be resized.
            Owner = owner;
            Title = caption;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = (owner == null) ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            image.Width = 32;
            image.Height = 32;
            image.Margin = new Thickness(16, 16, 8, 8);
            image.VerticalAlignment = VerticalAlignment.Top;
            // Converts the Win32 icon handle to a WPF BitmapSource so that an Image control can
            // display it.
            image.Source = Imaging.CreateBitmapSourceFromHIcon(SystemIcons.Hand.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

            TextBlock text = new TextBlock();
            // msgParams fills {0}-style placeholders through string.Format. For example, message
            // "Camera {0} failed" with { "3" } shows "Camera 3 failed". When msgParams is null the
            // message is shown as is, and braces in it are not parsed.
            text.Text = (msgParams == null) ? message : string.Format(message, msgParams);
            text.TextWrapping = TextWrapping.Wrap;
            // The text wraps at 480 pixels, so a long message makes the window taller rather than
            // wider.
            text.MaxWidth = 480;
            text.Margin = new Thickness(8, 16, 16, 8);
            text.VerticalAlignment = VerticalAlignment.Center;

            Button ok = new Button();
            ok.Content = "OK";
            ok.MinWidth = 80;
            ok.Margin = new Thickness(16, 8, 16, 16);
            ok.HorizontalAlignment = HorizontalAlignment.Right;
            // Because the button is both default and cancel, Enter and Escape both trigger its
            // Click and close the window.
            ok.IsDefault = true;
            ok.IsCancel = true;
            ok.Click += (s, e) => Close();

            // The image is docked left, and the text, as the last child, fills the rest of the
            // DockPanel.
            DockPanel body = new DockPanel();
            DockPanel.SetDock(image, Dock.Left);
            body.Children.Add(image);
            body.Children.Add(text);

            StackPanel root = new StackPanel();
            root.Children.Add(body);
            root.Children.Add(ok);
            Content = root;
        }
    }
}
