using System.Linq;
using MvcCms.Core.Interfaces;
using MvcCms.Data;
using MvcCms.Data.Entities;

namespace MvcCms.Service.Validation
{
    public class MvcCmsValidation : IMvcCmsValidation
    {
        private readonly ICmsRepository _repository;

        public MvcCmsValidation(ICmsRepository repository)
        {
            _repository = repository;
        }

        //a category's path is unique in its portal
        public bool ValidateCategory(ContentCategory categoryToValidate, ref string msg)
        {
            if (_repository.ListCategories(categoryToValidate.Portal).Any(c => c.Path == categoryToValidate.Path && c.CategoryID != categoryToValidate.CategoryID))
            {
                msg = "A category with this path already exists, please revise the title.";
                return false;
            }
            return true;
        }

        //a sub page's path is unique among the sub pages of its category, as they are found by path
        public bool ValidatePage(ContentPage pageToValidate, ref string msg)
        {
            if (pageToValidate.IsSubPage && _repository.ListSubPages(pageToValidate.ContentCategory.CategoryID).Any(p => p.Path == pageToValidate.Path && p.ContentPageID != pageToValidate.ContentPageID))
            {
                msg = "A page with this title already exists in this category, please revise the title.";
                return false;
            }
            return true;
        }
    }
}
