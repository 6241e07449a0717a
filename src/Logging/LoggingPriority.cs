namespace HcUtility.Logging
{
    /// <summary>
    /// 日志优先级
    /// </summary>
    public struct LoggingPriority
    {
        /// <summary>
        /// 最低
        /// </summary>
        public const int Lowest = 0;
        /// <summary>
        /// 低
        /// </summary>
        public const int Low = 1;
        /// <summary>
        /// 一般
        /// </summary>
        public const int Normal = 2;
        /// <summary>
        /// 高
        /// </summary>
        public const int High = 3;
        /// <summary>
        /// 最高
        /// </summary>
        public const int Highest = 4;

    }
}
