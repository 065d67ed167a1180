/*
 * Holds a from and to time pair and tells whether a given time lies between them, with both ends
 * counted as inside.
 */
using System;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.OperationLog;

namespace ASM970.monitor
{
    public class ClsPlaybackList
    {
        public DateTime fromDateTime
        {
            get;
            set;
        }
		
        public DateTime toDateTime
        {
            get;
            set;
        }

        /// <summary>
        /// 期間範囲か判定を行う。
        /// </summary>
        public bool IsBetweenFromTo(DateTime chkDateTimeValue)
        {
            // If fromDateTime is later than toDateTime, no time passes both checks, so the result
            // is false.
            if ((this.fromDateTime <= chkDateTimeValue) &&
                (this.toDateTime >= chkDateTimeValue))
            {
                return true;
            }
            return false;
        }
    }
}
