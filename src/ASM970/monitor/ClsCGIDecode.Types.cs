/*
 * Nested types of ClsCGIDecode. They include the handler that receives a raw request, the play
 * commands and status index used with CGIPLAYStatus, and the private request kinds that chkCGI
 * tells apart.
 */
namespace ASM970.monitor
{
    public partial class ClsCGIDecode
    {
        /// <summary>
        /// CGI受信の通知(受信した要求文字列)
        /// </summary>
        public delegate void MyRecvHandler(object sender, string RecvCGI);

        /// <summary>
        /// CGI再生コマンド(UserView.PlayControl のコマンド、CGIPLAYStatus の添字)
        /// </summary>
        public enum CGIPLAY
        {
            CGI_PLAY_CONFIRMSTOP = 0,
            CGI_PLAY_PLAY = 1,
            CGI_PLAY_BPLAY = 2,
            CGI_PLAY_PAUSE = 3,
            CGI_PLAY_FF = 4,
            CGI_PLAY_REW = 5,
            CGI_PLAY_NEXT = 6,
            CGI_PLAY_PREV = 7,
        }

        /// <summary>
        /// CGIPLAYStatus の添字(DISCONNECT = "STOP")
        /// </summary>
        public enum CGIPLAYSTATUS
        {
            DISCONNECT = 6,
        }

        /// <summary>
        /// CGIの種類(chkCGI)
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Implicit values 0 to 3 follow declaration order, so reordering the members changes
            /// their numbers.
            /// </summary>
            Live,
            Play,
            AVMD,
            Sync,
        }
    }
}
