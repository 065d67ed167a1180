namespace ASM970.monitor.ImageWindow
{
    /// <summary>
    /// 魚眼画像の補正(切り出し)方式。
    /// </summary>
    public static class ImageCorrectID
    {
        /// <summary>補正なし</summary>
        public const int DISABLE = 0;
        /// <summary>単画面PTZ</summary>
        public const int SINGLE_PTZ = 1;
        /// <summary>4画面PTZ</summary>
        public const int QUAD_PTZ = 2;
    }
}
