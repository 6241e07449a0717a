/*
 * Carries the outcome of a database operation: a success flag, a user-facing message and an
 * untyped Data payload. Success starts false and Message empty, so a result whose Success is never
 * set reads as a failure.
 */
using HcUtility.Core;

namespace HcUtility.Comm
{
    /// <summary>
    /// 数据库操作的返回信息
    /// </summary>
    public class DBResult
    {
        public DBResult()
        { }

        public bool Success
        {
            get
            {
                return success;
            }
            set
            {
                success = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }
        private object data;
        public object Data
        {
            get { return data; }
            set { data = value; }
        }
        private bool success = false;
        private string message = string.Empty;
    }
}
