/*
 * DBResult variant whose typed payload is a single ModelObjectBase instance.
 */
using HcUtility.Core;
namespace HcUtility.Comm
{
    public class DBModelObjectResult:DBResult
    {
        ModelObjectBase model;
        public ModelObjectBase ModelObject
        {
            get { return model; }
            set { model = value; }
        }
    }
}
