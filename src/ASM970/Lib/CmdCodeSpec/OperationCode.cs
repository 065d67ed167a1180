/*
 * Operation codes for intelligent display actions: Cancel is 0 and Alarm is 1.
 */
namespace ASM970.Lib.CmdCodeSpec
{
    /// <summary>インテリジェント表示(AVMD等)の操作</summary>
    public enum OperationCode
    {
        Cancel = 0,
        Alarm = 1,
    }
}
