/*
 * Serves the web layer for widgets, modules, weighted content, content categories, pages, comments
 * and redirects, scoped to the portal the cache service reports when the object is built. Most
 * write methods follow one sequence. They attach a freshly loaded Portal from IPortalRepository,
 * run a private Validate method that files errors in the shared validation dictionary, and call
 * the repository inside a try block that logs any exception and returns false or 0. Where category
 * or page data changed, they then clear the category cache. Category creation chains into page
 * creation, and a page title edit chains into redirect creation before the page is saved. Weighted
 * lookups filter candidates by role, then hand them to WeightedContentManager for a weighted
 * random pick.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommonServiceLocator;
using MvcCms.Data;
using MvcCms.Data.Entities;
using MvcCms.Service.Cache;
using MvcCms.Service.Code;
using MvcCms.Service.Logging;
using MvcCms.Service.Validation;
using MvcCms.Core.Interfaces;
namespace MvcCms.Service.CMSCode
{
    /// <summary>
    /// Holds one portal for its lifetime: every list, create and edit that reads _currentPortal
    /// works on the portal that was current at construction, not at call time.
    /// </summary>
    public class CmsService : ICmsService
    {
        /// <summary>
        /// Also used after writes to clear the category cache, and to serve cached category, sub
        /// page, alternate language and top navigation lookups.
        /// </summary>
        private readonly ICacheService _cacheService;
        /// <summary>
        /// Set only in the constructor and null when no cache service was supplied; any method that
        /// then reads PortalID or DefaultLanguage from it throws NullReferenceException.
        /// </summary>
        private readonly Portal _currentPortal;
        private readonly ICmsRepository _repository;
        /// <summary>
        /// Shared by every Validate method on this instance. This class only adds errors to it and
        /// never clears it, and each Validate method returns the dictionary's overall IsValid
        /// rather than a result for its own entity alone.
        /// </summary>
        public IValidationDictionary _validationDictionary;

        /// <summary>
        /// Supplies the external ValidateCategory and ValidatePage checks, which report their
        /// reason through a ref string that is then filed under Title.
        /// </summary>
        private readonly IMvcCmsValidation _mvccmsValidationService;

        public CmsService(IValidationDictionary validationDictionary, ICmsRepository repository, ICacheService cacheService,
                            IMvcCmsValidation mvcCmsValidation)
        {
            _validationDictionary = validationDictionary;
            _repository = repository;
            if(cacheService != null)
            {
                // The portal is read once here and later calls use this snapshot; GetRedirect is
                // the one method that asks the cache service again.
                _currentPortal = cacheService.GetCurrentPortal();
            }
            _cacheService = cacheService;
            _mvccmsValidationService = mvcCmsValidation;
        }

        #region CMS CODE

        //for injecting modelstate errors from jsonresult post checks
        public ModelStateDictionary GetModelStateDictionary()
        {
            // Works only when the injected dictionary is a ModelStateWrapper; any other
            // implementation throws InvalidCastException at this cast.
            return ((ModelStateWrapper)_validationDictionary)._modelState;
        }

        #region Validation

        /// <summary>
        /// Adds one error per failed check and returns the dictionary's IsValid. A null Title
        /// throws at Trim instead of adding an error, so callers must supply a string.
        /// </summary>
        private bool ValidateModule(Module moduleToValidate)
        {

            if (moduleToValidate.Title.Trim().Length == 0)
                _validationDictionary.AddError("Title", "Title is required.");

            if (moduleToValidate.AddedDate.ToString().Trim().Length == 0)
                _validationDictionary.AddError("AddedDate", "AddedDate is required.");

            if (moduleToValidate.Active.ToString().Trim().Length == 0)
                _validationDictionary.AddError("Active", "Active is required.");

            if (moduleToValidate.Importance.ToString().Trim().Length == 0)
                _validationDictionary.AddError("Importance", "Importance is required.");

            // Portal must be assigned before this runs; CreateModule and EditModule load it from
            // IPortalRepository first, which is why that step comes before validation.
            if (moduleToValidate.Portal == null)
                _validationDictionary.AddError("", "Portal is required.");

            return _validationDictionary.IsValid;
        }

        /// <summary>
        /// Both URLs are required. Neither is null-checked, so a null OldPage or NewPage throws at
        /// Trim.
        /// </summary>
        private bool ValidateRedirect(Redirect redirectToValidate)
        {

            if (redirectToValidate.OldPage.Trim().Length == 0)
                _validationDictionary.AddError("OldPage", "OldPage is required.");
            if (redirectToValidate.NewPage.Trim().Length == 0)
                _validationDictionary.AddError("NewPage", "NewPage is required.");

            return _validationDictionary.IsValid;
        }

        private bool ValidateCategory(ContentCategory categoryToValidate)
        {

            var msg = "";

            // The external check can reject the category and provides its own message, which is
            // stored against the Title key.
            if (!_mvccmsValidationService.ValidateCategory(categoryToValidate, ref msg))
                _validationDictionary.AddError("Title", msg);

            // Wrapping the path in commas makes the lookup match only a whole comma-separated
            // entry: SinglePath "news" becomes ",news," and does not match inside an entry such as
            // "newsletter".
            var checkedValue = "," + categoryToValidate.SinglePath.ToLower() + ",";

            // Skipped outside a web request and for categories that use a custom area route, so
            // those may take system path names. A missing ReservedPathNames application value
            // would throw at ToString.
            if (HttpContext.Current != null && !categoryToValidate.UsesCustomAreaRoute && HttpContext.Current.Application["ReservedPathNames"].ToString().ToLower().Contains(checkedValue))
                _validationDictionary.AddError("Title", "The title entered is being used by the system, please revise.");
            if (categoryToValidate.Title.Trim().Length == 0)
                _validationDictionary.AddError("Title", "Title is required.");
            if (categoryToValidate.Portal == null)
                _validationDictionary.AddError("", "Portal is required.");
            // Path must be set by the caller before validation; an empty one is reported as a
            // title that could not be turned into a URL path.
            if (categoryToValidate.Path.Trim().Length == 0)
                _validationDictionary.AddError("", "The title you entered was not able to be converted to a valid url path.  Please try again.");

            return _validationDictionary.IsValid;
        }

        /// <summary>
        /// Expects Path to be derived from Title already; EditContentPage and both
        /// CreateContentPage overloads set it just before calling.
        /// </summary>
        private bool ValidatePage(ContentPage pageToValidate)
        {
            if (pageToValidate.Portal == null)
                _validationDictionary.AddError("", "Portal is required.");

            string msg = "";

            if (!_mvccmsValidationService.ValidatePage(pageToValidate, ref msg))
                _validationDictionary.AddError("Title", msg);

            // Uses the same comma-delimited whole-entry match as ValidateCategory, but applied to
            // Path instead of SinglePath.
            var checkedValue = "," + pageToValidate.Path.ToLower() + ",";
            // Only new pages (ContentPageID 0) are checked against reserved names, so an existing
            // page keeps its path on edit even if that name is now reserved.
            if (HttpContext.Current != null && HttpContext.Current.Application["ReservedPathNames"].ToString().ToLower().Contains(checkedValue) && pageToValidate.ContentPageID == 0)
                _validationDictionary.AddError("Title", "The title entered is being used by the system, please revise.");

            if (pageToValidate.Title.Trim().Length == 0)
                _validationDictionary.AddError("Title", "Title is required.");
            if (pageToValidate.Path.Trim().Length == 0)
                _validationDictionary.AddError("Title", "The title you entered was not able to be converted to a valid url path.  Please try again.");

            return _validationDictionary.IsValid;
        }

        /// <summary>
        /// CreateContentComment calls this after HTML-encoding the body, so the emptiness check
        /// sees the encoded text.
        /// </summary>
        private bool ValidateComment(ContentComment commentToValidate)
        {

            if (commentToValidate.Body.Trim().Length == 0)
                _validationDictionary.AddError("Body", "Body is required.");

            return _validationDictionary.IsValid;
        }

        #endregion

        #region Widgets Section
        //
        // Widget
        public Module GetModule(int moduleId)
        {
            return _repository.GetModule(moduleId);
        }

        /// <summary>
        /// Picks one module for a target div. It loads the portal's weighted modules for that div
        /// and authentication state, drops the one shown last time, filters by role, then lets
        /// WeightedContentManager choose by weight.
        /// </summary>
        public WeightedContentModule GetNextWeightedModuleForTargetDiv(string targetDiv, bool isAuthenticated, string[] roles, int lastWeightedModuleId)
        {

            // Scoped to the cached portal and to the caller's authentication state; the result is
            // enumerated several times below by Count and foreach.
            var modulesForCurrentTargetDiv = _repository.ListWeightedContentModulesByTargetDiv(_currentPortal, targetDiv, isAuthenticated);

            // The previous module is excluded only when there is an alternative. With modules A, B
            // and C and last id B, only A and C remain; with B alone, B is kept so something can
            // still be shown. A lastWeightedModuleId of 0 or less turns the exclusion off.
            if (modulesForCurrentTargetDiv.Count() > 1 && lastWeightedModuleId > 0)
            {
                //make sure we dont return the same module as last time if there is more than one
                modulesForCurrentTargetDiv =
                    modulesForCurrentTargetDiv.Where(m => m.ModuleID != lastWeightedModuleId);
            }

            var filteredModules = new List<WeightedContentModule>();

            if (modulesForCurrentTargetDiv.Count() > 0)
            {
                //perform role filtering
                foreach (var module in modulesForCurrentTargetDiv)
                {

                    //if the widget is not role editable continue on
                    if (!module.ShowOnlyForRolesEnabled)
                    {
                        // A module without role restriction is always eligible, whatever roles
                        // holds.
                        filteredModules.Add(module);
                        continue;
                    }
                    //check to see if our widget is pass role security

                    var sharedRoles = from r in module.AllowedRoles where roles.Contains(r.RoleName) select r;

                    // A restricted module is kept only when roles is non-null and shares at least
                    // one name with AllowedRoles. With roles null, every restricted module is
                    // dropped and only unrestricted ones remain.
                    if (roles != null && sharedRoles.Any())
                        filteredModules.Add(module);



                }
            }
            //since we go to a decent amount of work to get weighted modules, may as well work some more and randomize/weight this list now.
            return Code.WeightedContentManager.GetNextRandomModuleWithWeightedRatio(filteredModules);
        }

        /// <summary>
        /// Applies the same role filtering as the module lookup to the widgets of a named zone.
        /// There is no exclusion of the previous pick, so the same widget can come back on
        /// consecutive calls.
        /// </summary>
        public WeightedContentWidget GetNextWeightedWidgetForZone(String zoneName, bool isAuthenticated, string[] roles)
        {

            var widgetsForZone = _repository.ListWeightedContentWidgetsByZone(_currentPortal, zoneName, isAuthenticated);

            var filteredwidgets = new List<WeightedContentWidget>();

            if (widgetsForZone.Count() > 0)
            {
                //perform role filtering
                foreach (var widget in widgetsForZone)
                {

                    //if the widget is not role editable continue on
                    if (!widget.ShowOnlyForRolesEnabled)
                    {
                        filteredwidgets.Add(widget);
                        continue;
                    }
                    //check to see if our widget is pass role security

                    var sharedRoles = from r in widget.AllowedRoles where roles.Contains(r.RoleName) select r;

                    // As in the module lookup, the deferred query only runs after roles is known
                    // to be non-null, so a null roles array drops restricted widgets without
                    // throwing.
                    if (roles != null && sharedRoles.Any())
                        filteredwidgets.Add(widget);



                }
            }
            //since we go to a decent amount of work to get weighted widgets, may as well work some more and randomize/weight this list now.
            return Code.WeightedContentManager.GetNextRandomWidgetWithWeightedRatio(filteredwidgets);
        }

        /// <summary>
        /// Target-div variant of the zone lookup. Apart from the repository query it matches
        /// GetNextWeightedWidgetForZone step for step, so a change to the role rule belongs in all
        /// three methods.
        /// </summary>
        public WeightedContentWidget GetNextWeightedWidgetForTargetDiv(String targetDiv, bool isAuthenticated, string[] roles)
        {

            var widgetsForTargetDiv = _repository.ListWeightedContentWidgetsByTargetDiv(_currentPortal, targetDiv, isAuthenticated);

            var filteredwidgets = new List<WeightedContentWidget>();

            if (widgetsForTargetDiv.Count() > 0)
            {
                //perform role filtering
                foreach (var widget in widgetsForTargetDiv)
                {

                    //if the widget is not role editable continue on
                    if (!widget.ShowOnlyForRolesEnabled)
                    {
                        filteredwidgets.Add(widget);
                        continue;
                    }
                    //check to see if our widget is pass role security

                    var sharedRoles = from r in widget.AllowedRoles where roles.Contains(r.RoleName) select r;

                    if (roles != null && sharedRoles.Any())
                        filteredwidgets.Add(widget);



                }
            }
            //since we go to a decent amount of work to get weighted widgets, may as well work some more and randomize/weight this list now.
            return Code.WeightedContentManager.GetNextRandomWidgetWithWeightedRatio(filteredwidgets);
        }

        public Widget GetWidget(int widgetId)
        {
            return _repository.GetWidget(widgetId);
        }

        public WeightedContent GetWeightedContent(int weightedContentId)
        {
            return _repository.GetWeightedContent(weightedContentId);
        }

        // Create Widget
        public bool CreateModule(Module moduleToCreate)
        {


            // Resolved at call time through the service locator rather than the constructor, so
            // the container must have IPortalRepository registered.
            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            // Reloaded by id through IPortalRepository instead of assigning _currentPortal, and
            // assigned before validation because ValidateModule requires a Portal.
            moduleToCreate.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            if (!ValidateModule(moduleToCreate))
                return false;

            try
            {

                _repository.CreateModule(moduleToCreate);

            }
            catch (Exception ex)
            {
                // Any repository exception is logged with the current stack method names and
                // turned into false; callers get neither the exception nor a validation error.
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike CreateModule, no validation runs here; the only failure signal is a repository
        /// exception.
        /// </summary>
        public bool CreateWidget(Widget widgetToCreate)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            widgetToCreate.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            

            try
            {

                _repository.CreateWidget(widgetToCreate);
                
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Follows the CreateWidget flow: attach the reloaded portal, save, and log and return
        /// false on any exception.
        /// </summary>
        public bool CreateWeightedContent(WeightedContent weightedContentToCreate)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            weightedContentToCreate.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            

            try
            {

                _repository.CreateWeightedContent(weightedContentToCreate);
                
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        // List Widget
        public IEnumerable<Module> ListModules()
        {
            // List methods pass the cached portal, so results come from the portal current at
            // construction.
            return _repository.ListModules(_currentPortal);
        }
        public IEnumerable<Widget> ListWidgets()
        {
            return _repository.ListWidgets(_currentPortal);
        }

        public IEnumerable<WeightedContent> ListWeightedContents()
        {
            return _repository.ListWeightedContents(_currentPortal);
        }
        public IEnumerable<WeightedContentModule> ListWeightedContentModules()
        {
            return _repository.ListWeightedContentModules(_currentPortal);
        }


        public IEnumerable<DTOModule> ListModulesForPage(int pageId)
        {
            return _repository.ListModulesForPage(pageId, _currentPortal);
        }

        public IEnumerable<Widget> ListWidgetsForPage(int pageId)
        {

            return _repository.ListWidgetsForPage(pageId, _currentPortal);
        }

        public IEnumerable<Widget> ListWidgetsForZones()
        {

            return _repository.ListWidgetsForZones(_currentPortal);
        }

        // Delete Widget
        public bool DeleteModule(int moduleId)
        {

            try
            {

                // Module, widget and weighted content deletes go straight to the repository with
                // no cache clearing, unlike category and page deletes.
                _repository.DeleteModule(moduleId);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        public bool DeleteWidget(int widgetId)
        {

            try
            {

                _repository.DeleteWidget(widgetId);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool DeleteWeightedContent(int weightedContentId)
        {

            try
            {

                _repository.DeleteWeightedContent(weightedContentId);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }


        // Edit Widget
        public bool EditModule(Module moduleToEdit)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            // The portal is overwritten with the current one before saving, so an edit always
            // keeps the module on this portal whatever the caller set.
            moduleToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            if (!ValidateModule(moduleToEdit))
                return false;

            try
            {

                _repository.EditModule(moduleToEdit);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Widget edits skip validation, as widget creation does; only repository exceptions make
        /// this return false.
        /// </summary>
        public bool EditWidget(Widget widgetToEdit)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            widgetToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            

            try
            {

                _repository.EditWidget(widgetToEdit);
                
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool EditWeightedContent(WeightedContent weightedContentToEdit)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            weightedContentToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            

            try
            {

                _repository.EditWeightedContent(weightedContentToEdit);
                
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        #endregion

        #region Content Category Section

        //backoffice display
        public IEnumerable<ContentCategory> BuildCategoryListForBackOffice(IEnumerable<ContentCategory> categories)
        {
            //These are categories that have been created by the system and are not allowed to be used.  They should not be displayed in the back office.
            var filteredcats = categories.Where(cat => cat.UsesCustomAreaRoute.Equals(false));

            //We need to keep the display order even if it is a tiered structure for the backofice cat display
            return filteredcats.OrderBy(cat => cat.Path);
        }

        //
        // Content Category
        public ContentCategory GetContentCategory(int id)
        {
            // Looks up by id alone, without the portal the four-argument repository overload
            // receives.
            return _repository.GetContentCategory(id);
        }

        public ContentCategory GetContentCategory(int id, string direction, bool issubcat)
        {

            // direction and issubcat are handed to the repository unchanged together with the
            // current portal; how they select the category is decided there.
            return _repository.GetContentCategory(id, direction, issubcat, _currentPortal);

        }

        /// <summary>
        /// Returns the new category id, or 0 when validation fails or any step throws. On success
        /// it also creates the category's first page.
        /// </summary>
        public int CreateContentCategory(ContentCategory categoryToCreate)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            // ValidateCategory needs Portal set and reads Path and SinglePath; this overload does
            // not derive them from Title, so the caller must set them.
            categoryToCreate.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            if (!ValidateCategory(categoryToCreate))
                return 0;

            int createdCategory;

            try
            {
                var miscRepo = ServiceLocator.Current.GetInstance<IMiscRepository>();

                createdCategory = _repository.CreateContentCategory(categoryToCreate);

                // Cleared right after the insert, so cached category lists include the new
                // category even if page creation below fails.
                _cacheService.ClearCategories();

                // Reloaded by its new id so the page below links to the stored category and takes
                // its Editor as contributor and editor.
                categoryToCreate = GetContentCategory(createdCategory);

                var content = categoryToCreate.Title + " Content Goes Here";
                // A custom area route category gets a fixed placeholder body, which states that
                // this page content is not displayed.
                if (categoryToCreate.UsesCustomAreaRoute)
                {
                    content = @"N/A This is a custom area route, content here is not displayed.";
                }
                //create our first page for this category
                var newPage = new ContentPage
                {
                    Body = content,
                    Title = categoryToCreate.Title + " Category",
                    Description = categoryToCreate.Title + " description",
                    Summary = categoryToCreate.Title + " published version",
                    Importance = 1,
                    AddedDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    Approved = true,
                    ShowContributorLink = false,
                    Listed = true,
                    CommentsEnabled = false,
                    AnonCommentsEnabled = false,
                    OnlyForMembers = false,
                    OnlyForPayingMembers = false,
                    ViewCount = 0,
                    Votes = 0,
                    TotalRating = 0,
                    ReleaseDate = DateTime.Now,
                    ExpireDate = DateTime.Parse("12/12/2012"),
                    IsCategoryPage = true,
                    Contributor = categoryToCreate.Editor,
                    Editor = categoryToCreate.Editor,
                    ContentCategory = categoryToCreate,
                    IsSubPage = false,
                    Language = miscRepo.GetLanguage(_currentPortal.DefaultLanguage.LanguageID)

                };

                newPage.AddedDate = DateTime.Now;

                // The returned id is not checked. A page rejected by ValidatePage, or a failed
                // insert, returns 0 there, but this method still returns the category id. Errors
                // from the page's validation land in the shared dictionary.
                CreateContentPage(newPage);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return 0;
            }

            return createdCategory;
        }

        /// <summary>
        /// Used when setting up a new portal. It derives Path and SinglePath from Title, assigns
        /// the given portal and skips ValidateCategory entirely, returning true unless something
        /// throws. The page language still comes from the current portal's default language.
        /// </summary>
        public bool CreateContentCategory(ContentCategory categoryToCreate, Portal newPortal)
        {
            categoryToCreate.Path = categoryToCreate.Title.ToUrlFormat();
            categoryToCreate.SinglePath = categoryToCreate.Title.ToUrlFormat();
            categoryToCreate.Portal = newPortal;


            int createdCategory;

            try
            {
                var miscRepo = ServiceLocator.Current.GetInstance<IMiscRepository>();

                createdCategory = _repository.CreateContentCategory(categoryToCreate);

                _cacheService.ClearCategories();

                // Reloaded for the same reason as in the other overload: the page must reference
                // the stored category.
                categoryToCreate = GetContentCategory(createdCategory);


                //create our first page for this category
                var newPage = new ContentPage
                {
                    Body = categoryToCreate.Title + " Content Goes Here",
                    Title = categoryToCreate.Title + " Category",
                    Description = categoryToCreate.Title + " description",
                    Summary = categoryToCreate.Title + " published version",
                    Importance = 1,
                    AddedDate = DateTime.Now,
                    UpdateDate = DateTime.Now,
                    Approved = true,
                    ShowContributorLink = false,
                    Listed = true,
                    CommentsEnabled = false,
                    AnonCommentsEnabled = false,
                    OnlyForMembers = false,
                    OnlyForPayingMembers = false,
                    ViewCount = 0,
                    Votes = 0,
                    TotalRating = 0,
                    ReleaseDate = DateTime.Now,
                    ExpireDate = DateTime.Parse("12/12/2012"),
                    IsCategoryPage = true,
                    Contributor = categoryToCreate.Editor,
                    Editor = categoryToCreate.Editor,
                    ContentCategory = categoryToCreate,
                    IsSubPage = false,
                    Language = miscRepo.GetLanguage(_currentPortal.DefaultLanguage.LanguageID),
                    Portal = newPortal

                };

                newPage.AddedDate = DateTime.Now;

                // Goes through the private overload, which neither reloads the portal nor sets
                // Language or Importance, so newPortal and the initializer values are kept. That
                // overload fails silently, so this method can return true without a page.
                CreateContentPage(newPage, true);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        //
        // List Content Category
        public IEnumerable<ContentCategory> ListCategories()
        {

            return _repository.ListCategories(_currentPortal);
        }

        public IEnumerable<ContentCategory> ListAllCategories()
        {

            // Covers every portal. Ordering by NumberOfParents descending puts the deepest
            // categories first, for example a category with two parents before one with none.
            var categories = _repository.ListAllCategories();

            return categories.OrderByDescending(cat => cat.NumberOfParents);
        }

        public IEnumerable<ContentCategory> ListAllCategoriesWithPages()
        {

            var categories = _repository.ListAllCategoriesWithPages();

            // Same cross-portal listing and deepest-first order as ListAllCategories, but over the
            // repository's categories with pages.
            return categories.OrderByDescending(cat => cat.NumberOfParents);
        }


        public IEnumerable<ContentCategory> ListCategoriesForBackOffice()
        {

            return _repository.ListCategoriesForBackOffice(_currentPortal);
        }

        public IList<ContentCategory> ListCategoriesHierarchy()
        {

            // Served from the cache service rather than the repository.
            return _cacheService.ListCategoriesHierarchy();
        }

        public IEnumerable<DTOSubCategory> ListSubCategories(int catId)
        {

            return _repository.ListSubCats(catId);
        }

        public IEnumerable<ContentCategory> ListTopNav()
        {

            return _cacheService.ListTopNav();

        }

        //
        // Edit Content Category
        public bool EditContentCategoryNoValidation(ContentCategory categoryToEdit)
        {

            // For changes that must not re-run the title and reserved-name checks. It still
            // attaches the current portal and clears the category cache.
            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            categoryToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            try
            {

                _repository.EditContentCategory(categoryToEdit);
                _cacheService.ClearCategories();

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool EditContentCategory(ContentCategory categoryToEdit)
        {

            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            categoryToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            // Validation runs after the portal is attached because ValidateCategory reports an
            // error when Portal is null.
            if (!ValidateCategory(categoryToEdit))
                return false;

            try
            {

                _repository.EditContentCategory(categoryToEdit);
                _cacheService.ClearCategories();

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        //
        // Delete Content Category
        public bool DeleteContentCategory(ContentCategory categoryToDelete)
        {

            try
            {

                _repository.DeleteContentCategory(categoryToDelete);
                // Cleared only after a successful delete; if the repository throws, the cache is
                // left untouched.
                _cacheService.ClearCategories();

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        #endregion

        #region Content Page Section
        //
        // Content Post
        public ContentPage GetContentPage(int id)
        {

            return _repository.GetContentPage(id);
        }

        public DTOPage GetAltLanguagePage(int languageId, int parentPageId)
        {
            return _repository.GetAltLanguagePage(languageId, parentPageId);
        }

        public ContentPage GetAltLanguagePageForCMS(string languagePathId, int parentPageId)
        {
            return _repository.GetAltLanguagePageForCMS(languagePathId, parentPageId);
        }

        public ContentPage GetContentPage(int id, string direction)
        {

            return _repository.GetContentPage(id, direction);
        }

        //
        // DTO Content Post
        public DTOPage GetDTOContentPage(int id)
        {

            return _repository.GetDTOContentPage(id);
        }

        public ContentPage GetPublishedCategoryContentPage(int catId)
        {

            return _cacheService.GetPublishedCategoryContentPage(catId);

        }

        public DTOPage GetCurrentPageForCategory(int catId)
        {
            return _repository.GetCurrentPageForCategory(catId);
        }
        public ContentPage GetContentSubPageByPath(string path, int catid)
        {
            return _cacheService.GetContentSubPageByPath(path, catid);

        }
        public ContentPage GetPublishedSubCategoryContentPage(string path)
        {
            return _cacheService.GetPublishedSubCategoryContentPage(path);
        }

        //
        // List Content Post
        public IEnumerable<DTOContentPageForEditor> ListPages()
        {

            return _repository.ListPages(_currentPortal.PortalID).OrderBy(page => page.Title);
        }

        public IEnumerable<DTOPage> ListPagesForCategory(int catId)
        {

            return _repository.ListPagesForCategory(catId);
        }

        public IEnumerable<DTOPage> ListUnpublishedPagesForCategory(int catId)
        {

            return _repository.ListUnpublishedPagesForCategory(catId);
        }

        public IEnumerable<DTOContentPageForEditor> ListPages(Guid contributorId)
        {

            return _repository.ListPages(contributorId).OrderBy(page => page.Title);
        }

        /// <summary>
        /// Recursive: each reply's own replies are loaded with another repository call, so a thread
        /// of n comments costs n queries and nests to its full depth.
        /// </summary>
        private IEnumerable<DTOComment> ListContentCommentReplies(int commentId)
        {

            var comments = _repository.ListContentCommentReplies(commentId);

            var dtoComments = new List<DTOComment>();
            foreach (var comment in comments)
            {

                // AddedByAnonEmail holds the avatar URL from GetAddedByAvatarUrl, while Email
                // carries the stored address. Body has URLs turned into links and UserName becomes
                // a profile link.
                var newDtoComment = new DTOComment
                {
                    AddedByAnonEmail = GeneralMethods.GetAddedByAvatarUrl(comment),
                    AddedByAnonName = comment.AddedByAnonName,
                    AddedDate = comment.AddedDate,
                    ElapsedTime = comment.AddedDate.ToTimeSinceString(),
                    Body = comment.Body.ConvertUrlsToLinks(),
                    CommentID = comment.CommentID,
                    ParentCommentID = comment.ParentCommentID,
                    Replies = ListContentCommentReplies(comment.CommentID),
                    Email = comment.Email,
                    UserID = comment.UserID,
                    UserName = comment.UserName.ToProfileLink(),
                    AddedByID = comment.AddedByID
                };

                dtoComments.Add(newDtoComment);
            }

            return dtoComments;
        }


        public IEnumerable<ContentComment> ListContentComments(Guid userId)
        {

            return _repository.ListContentComments(userId);
        }

        /// <summary>
        /// Entry point for a page's comments. It builds the same DTO shape as the reply method and
        /// nests each comment's replies through it.
        /// </summary>
        public IEnumerable<DTOComment> ListContentComments(int pageId)
        {

            var comments = _repository.ListContentComments(pageId);

            IList<DTOComment> dtoComments = new List<DTOComment>();
            foreach (var comment in comments)
            {
                var newDtoComment = new DTOComment
                {
                    AddedByAnonEmail = GeneralMethods.GetAddedByAvatarUrl(comment),
                    AddedByAnonName = comment.AddedByAnonName,
                    AddedDate = comment.AddedDate,
                    ElapsedTime = comment.AddedDate.ToTimeSinceString(),
                    Body = comment.Body.ConvertUrlsToLinks(),
                    CommentID = comment.CommentID,
                    ParentCommentID = comment.ParentCommentID,
                    Replies = ListContentCommentReplies(comment.CommentID),
                    Email = comment.Email,
                    UserID = comment.UserID,
                    UserName = comment.UserName.ToProfileLink(),
                    AddedByID = comment.AddedByID
                };

                dtoComments.Add(newDtoComment);
            }

            return dtoComments;
        }

        public ContentComment GetContentComment(int commentId)
        {

            return _repository.GetContentComment(commentId);
        }

        //
        // Content Page
        public IEnumerable<ContentPage> ListCategoryPagesByCategory(int catId)
        {

            return _repository.ListCategoryPagesByCategory(catId, _currentPortal);
        }

        public IEnumerable<ContentPage> ListSubPages(int catId)
        {

            return _cacheService.ListSubPages(catId);

        }


        public IEnumerable<ContentPage> ListAltLanguagePages(int parentPageId)
        {
            return _cacheService.ListAltLanguagePages(parentPageId);
        }

        /// <summary>
        /// Handles title changes that alter the page URL. A redirect keeps the old URL working,
        /// then the page is saved under the new title.
        /// </summary>
        public bool EditContentPage(ContentPage pageToEdit, string newTitle)
        {



            // Titles are compared in URL form, so title edits that ToUrlFormat maps to the same
            // path create no redirect.
            var newTitleUrl = newTitle.ToUrlFormat();
            var oldTitleUrl = pageToEdit.Title.ToUrlFormat();

            if (newTitleUrl != oldTitleUrl)
            {
                //create the old url redirect, create a record with the old url, and redirect to the new url
                var scheme = "http://";
                // Needs a live HTTP request: outside one HttpContext.Current is null and this line
                // throws before anything is saved.
                if (HttpContext.Current.Request.IsSecureConnection)
                {
                    scheme = "https://";
                }

                var path = pageToEdit.ContentCategory.Path;

                // Both URLs are built as scheme, portal URLAuthority, "/", category Path, "/" and
                // the title's URL form. For a category path P and old and new title forms A and B,
                // scheme+authority+"/P/A" redirects to scheme+authority+"/P/B".
                var r = new Redirect
                {
                    Description = "Auto Generated By MvcCms",
                    NewPage = scheme + _currentPortal.URLAuthority + "/" + path + "/" + newTitleUrl,
                    OldPage = scheme + _currentPortal.URLAuthority + "/" + path + "/" + oldTitleUrl,
                };

                // The result is not checked, so a rejected or failed redirect does not stop the
                // page edit that follows.
                CreateRedirect(r);
            }

            //now we set the title to the new title and edit the page record, since we have already created any missing url.
            pageToEdit.Title = newTitle;

            // The one-argument overload recomputes Path from the new Title, so the stored path
            // matches the redirect's target.
            return EditContentPage(pageToEdit);

        }

        /// <summary>
        /// Overwrites Portal and Path before validating. Path always follows Title, so any Path the
        /// caller set is replaced.
        /// </summary>
        public bool EditContentPage(ContentPage pageToEdit)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            pageToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);
            pageToEdit.Path = pageToEdit.Title.ToUrlFormat();

            if (!ValidatePage(pageToEdit))
                return false;

            try
            {

                _repository.EditContentPage(pageToEdit);

                // Category and sub page lookups are served from the cache, so page writes clear
                // the category cache as category writes do.
                _cacheService.ClearCategories();

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }


        public bool EditContentComment(ContentComment contentcommentToEdit)
        {

            // Only the body is checked; ownership and page membership are left to the repository
            // and the caller.
            if (!ValidateComment(contentcommentToEdit))
                return false;

            try
            {

                _repository.EditContentComment(contentcommentToEdit);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        //
        // Delete Content Page
        public bool DeleteContentPage(ContentPage pageToDelete)
        {
            try
            {

                _repository.DeleteContentPage(pageToDelete);

                // Cleared after the delete so cached sub page and category page lookups stop
                // returning the removed page.
                _cacheService.ClearCategories();
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool DeleteContentComment(ContentComment commentToDelete)
        {

            try
            {

                _repository.DeleteContentComment(commentToDelete);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool SetPublishedPage(int contentPageId)
        {
            try
            {
                _repository.SetPublishedPage(contentPageId);
                // The category cache is cleared after publishing, as after other page writes, so
                // cached category page lookups are reloaded.
                _cacheService.ClearCategories();
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the new page id from the repository, or 0 when validation fails or the insert
        /// throws.
        /// </summary>
        public int CreateContentPage(ContentPage contentpageToCreate)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            var portal = portalRepo.GetPortal(_currentPortal.PortalID);

            contentpageToCreate.Portal = portal;


            // Path always comes from Title, and ValidatePage relies on it being set.
            contentpageToCreate.Path = contentpageToCreate.Title.ToUrlFormat();

            // A page without a language takes the reloaded portal's default language.
            if (contentpageToCreate.Language == null)
            {
                contentpageToCreate.Language = portal.DefaultLanguage;
            }

            // A missing Importance becomes one more than the highest among the category's sub
            // pages: importances 1, 3 and 2 give 4, and a category with no sub pages gives 1.
            // ContentCategory must be non-null here.
            if (!contentpageToCreate.Importance.HasValue)
            {
                var orderedSubPages = ListSubPages(contentpageToCreate.ContentCategory.CategoryID).OrderByDescending(page => page.Importance);
                if (orderedSubPages.Count() > 0)
                {
                    // Sorted descending, so the first page holds the maximum; the loop reads only
                    // that page and breaks.
                    foreach (var page in orderedSubPages)
                    {
                        contentpageToCreate.Importance = page.Importance + 1;

                        break;
                    }
                }
                else
                {
                    contentpageToCreate.Importance = 1;
                }
            }


            // Runs after Portal, Path, Language and Importance are settled, so ValidatePage sees
            // the final values.
            if (!ValidatePage(contentpageToCreate))
                return 0;

            try
            {

                var result = _repository.CreateContentPage(contentpageToCreate);

                _cacheService.ClearCategories();

                return result;
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return 0;
            }


        }

        /// <summary>
        /// Called by the new-portal category setup. It sets only Path, so the caller provides
        /// Portal, Language and Importance. Validation failures and exceptions return without any
        /// signal beyond the dictionary and the log.
        /// </summary>
        private void CreateContentPage(ContentPage contentpageToCreate, bool fromCreatePortal)
        {
            contentpageToCreate.Path = contentpageToCreate.Title.ToUrlFormat();

            if (!ValidatePage(contentpageToCreate))
                return;

            try
            {

                _repository.CreateContentPage(contentpageToCreate);

                _cacheService.ClearCategories();
            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return;
            }
        }


        public bool CreateContentComment(ContentComment contentcommentToCreate)
        {

            // Encoded before validation and storage, so markup a user types is stored as text;
            // ToComment then formats the encoded string.
            contentcommentToCreate.Body = HttpUtility.HtmlEncode(contentcommentToCreate.Body).ToComment();

            if (!ValidateComment(contentcommentToCreate))
                return false;

            try
            {

                _repository.CreateContentComment(contentcommentToCreate);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        #endregion

        #region Redirect Section
        //
        // Redirect
        public IEnumerable<Redirect> ListRedirects()
        {

            return _repository.ListRedirects(_currentPortal.PortalID);
        }

        public Redirect GetRedirect(string oldURL)
        {

            // Asks the cache service for the portal on each call instead of using _currentPortal.
            return _repository.GetRedirect(oldURL, _cacheService.GetCurrentPortal());
        }

        public bool EditRedirect(Redirect redirectToEdit)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            redirectToEdit.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            if (!ValidateRedirect(redirectToEdit))
                return false;

            try
            {

                _repository.EditRedirect(redirectToEdit);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }

        public bool CreateRedirect(Redirect redirectToCreate)
        {


            var portalRepo = ServiceLocator.Current.GetInstance<IPortalRepository>();

            // Attached before validation as in the other writes; EditContentPage relies on this
            // method with URLs it has already built.
            redirectToCreate.Portal = portalRepo.GetPortal(_currentPortal.PortalID);

            if (!ValidateRedirect(redirectToCreate))
                return false;

            try
            {

                _repository.CreateRedirect(redirectToCreate);

            }
            catch (Exception ex)
            {
                AppLogging.GetLogger().Error(GeneralMethods.GetStackNames(), ex);
                return false;
            }

            return true;
        }
        #endregion
        #endregion

    }
}
