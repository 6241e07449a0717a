/*
 * Category name constants passed to LoggingUtil.Write with each entry.
 */
namespace HcUtility.Logging
{
    /// <summary>
    /// 日志种类
    /// </summary>
    public struct LoggingCategory
    {
        public const string General = "General";
        public const string Trace = "Trace";
    }
}
