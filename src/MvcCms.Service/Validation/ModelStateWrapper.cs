/*
 * Adapts MVC's ModelStateDictionary to IValidationDictionary. Errors added through it go into that
 * model state, and IsValid reads the state directly.
 */
using System.Web.Mvc;

namespace MvcCms.Service.Validation
{
    public class ModelStateWrapper : IValidationDictionary
    {
        public ModelStateDictionary _modelState;

        public ModelStateWrapper(ModelStateDictionary modelState)
        {
            _modelState = modelState;
        }

        public void AddError(string key, string errorMessage)
        {
            _modelState.AddModelError(key, errorMessage);
        }

        public bool IsValid
        {
            get { return _modelState.IsValid; }
        }
    }
}
