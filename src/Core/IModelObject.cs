namespace HcUtility.Core
{
    /// <summary>
    /// Marks a model object. ModelObjectBase implements it; no member is called through it.
    /// </summary>
    public interface IModelObject
    {
    }
}
