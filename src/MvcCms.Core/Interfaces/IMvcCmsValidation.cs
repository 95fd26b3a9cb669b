/*
 * Checks a category or a page and returns whether it passes; msg is passed by ref so a message can
 * come back with the result.
 */
using MvcCms.Data.Entities;

namespace MvcCms.Core.Interfaces
{
    public interface IMvcCmsValidation
    {
        bool ValidateCategory(ContentCategory categoryToValidate, ref string msg);
        bool ValidatePage(ContentPage pageToValidate, ref string msg);
    }
}
