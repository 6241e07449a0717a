/*
 * DBResult variant whose typed payload is a single DataSet.
 */
using System.Data;
namespace HcUtility.Comm
{
    public class DBDataSetResult:DBResult
    {
        DataSet ds;
        public DataSet DataSet
        {
            get { return ds; }
            set { ds = value; }
        }
    }
}
