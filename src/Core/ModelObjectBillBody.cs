/*
 * Body-row model whose type and timestamp field names are empty, so CheckTimeMark and the
 * procedure handlers skip body rows.
 */
namespace HcUtility.Core
{
    public abstract class ModelObjectBillBody:ModelObjectBill
    {
        public override string GetYwTypeFieldName()
        {
            return string.Empty;
        }

        public override string GetTimeMarkFieldName()
        {
            return string.Empty;
        }
    }
}
