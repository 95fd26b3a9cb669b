/*
 * Lets services record validation errors by key and ask whether there are any.
 */
namespace MvcCms.Service.Validation
{
    public interface IValidationDictionary
    {
        void AddError(string key, string errorMessage);
        bool IsValid { get; }
    }
}
