/*
 * Chooses whether a model row is updated, inserted or deleted.
 */
namespace HcUtility.Comm
{
    public enum DbOperationType
    {
        DbotUpd,
        DbotIns,
        DbotDel
    }
}
