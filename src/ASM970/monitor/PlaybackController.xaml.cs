/*
 * Playback keypad window. The constructor puts a function number in each button's Tag. A click, or
 * the window closing, stores that number (or ACTION_CLOSED) and then raises playbackActionHandler.
 * The event carries EventArgs.Empty, so a subscriber learns the action only by calling
 * getActionType inside its handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ASM970.monitor
{
    /// <summary>
    /// 再生操作キーパッド。ボタンを押すとその機能番号を、閉じると ACTION_CLOSED を
    /// getActionType() で返せるようにして playbackActionHandler を発生させる。
    /// </summary>
    public partial class PlaybackController : Window
    {
        /// <summary>コントローラへ送る機能番号(FunctionNo)</summary>
        public const int FUNC_PLAY = 44;
        public const int FUNC_BPLAY = 45;
        public const int FUNC_PAUSE = 46;
        public const int FUNC_FF = 47;
        public const int FUNC_REW = 48;
        public const int FUNC_NEXTFRAME = 49;
        public const int FUNC_PREVFRAME = 50;
        /// <summary>キーパッドが閉じられた</summary>
        public const int ACTION_CLOSED = 99;

        public event EventHandler playbackActionHandler;

        /// <summary>
        /// Stays -1 until the first click or close, so getActionType called before any action
        /// returns -1.
        /// </summary>
        private int actionType = -1;

        public PlaybackController()
        {
            InitializeComponent();
            BtnPlay.Tag = FUNC_PLAY;
            BtnBPlay.Tag = FUNC_BPLAY;
            BtnPause.Tag = FUNC_PAUSE;
            BtnFF.Tag = FUNC_FF;
            BtnRew.Tag = FUNC_REW;
            BtnNextFrame.Tag = FUNC_NEXTFRAME;
            BtnPrevFrame.Tag = FUNC_PREVFRAME;
        }

        /// <summary>最後の操作(機能番号、閉じた後は ACTION_CLOSED)</summary>
        public int getActionType()
        {
            return actionType;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This unboxing cast needs an int in the sender's Tag; a button routed here with any
            // other Tag would throw InvalidCastException.
            raiseAction((int)((Button)sender).Tag);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            raiseAction(ACTION_CLOSED);
        }

        private void raiseAction(int action)
        {
            // Stored before the event fires, so handlers that call getActionType see this action
            // and not the previous one.
            actionType = action;
            EventHandler handler = playbackActionHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
