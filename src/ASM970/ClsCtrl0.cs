/*
 * Shared enum values: the device type whose only member is ASM570CC, and notice numbers the
 * monitor sends to the controller.
 */
namespace ASM970
{
    public class ClsCtrl0
    {
        /// <summary>機器種別(UserView.DeviceType の値)</summary>
        public enum DeviceTypes
        {
            ASM570CC = 1,
        }
    }
}

namespace ASM970.eventHandle
{
    /// <summary>モニタからコントローラへの通知番号</summary>
    public enum EVENT_CODE
    {
        /// <summary>
        /// Takes its number from MINTEvent.REQUEST_VIEW_NOTICE, so both names give 38.
        /// </summary>
        MONITORSTATENOTICE = (int)ASM970.Lib.RemoteTransObject.MINTEvent.REQUEST_VIEW_NOTICE,
        DESYNCPLAYRECONNECTREQUEST = 39,
    }
}
