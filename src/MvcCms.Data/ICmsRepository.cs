/*
 * Declare data access for the CMS entities as Get, List, Create, Edit and Delete methods, grouped
 * by entity. In the in-memory implementation, Get returns the stored item or null, List returns
 * deferred queries, and Create sets the new ID on the object it receives. IPortalRepository and
 * IMiscRepository look up portals and languages; Site registers instances of these repositories
 * with its service locator, which hands out the first registered object of the requested type.
 */
using System;
using System.Collections.Generic;
using MvcCms.Data.Entities;

namespace MvcCms.Data
{
    public interface ICmsRepository
    {
        ContentCategory GetContentCategory(int id);
        /// <summary>
        /// Returns the neighbouring category in importance order: "up" gives the previous one,
        /// anything else the next one, and null at either end.
        /// </summary>
        ContentCategory GetContentCategory(int id, string direction, bool issubcat, Portal portal);
        int CreateContentCategory(ContentCategory categoryToCreate);
        void EditContentCategory(ContentCategory categoryToEdit);
        void DeleteContentCategory(ContentCategory categoryToDelete);
        IEnumerable<ContentCategory> ListCategories(Portal portal);
        IEnumerable<ContentCategory> ListAllCategories();
        IEnumerable<ContentCategory> ListAllCategoriesWithPages();
        IEnumerable<ContentCategory> ListCategoriesForBackOffice(Portal portal);
        IEnumerable<DTOSubCategory> ListSubCats(int catId);

        ContentPage GetContentPage(int id);
        /// <summary>
        /// Returns the neighbouring sub page in the same category, with the same "up" and "down"
        /// meaning as the category overload.
        /// </summary>
        ContentPage GetContentPage(int id, string direction);
        DTOPage GetDTOContentPage(int id);
        /// <summary>
        /// Gives the approved category page of a category, or null when there is none.
        /// </summary>
        DTOPage GetCurrentPageForCategory(int catId);
        DTOPage GetAltLanguagePage(int languageId, int parentPageId);
        ContentPage GetAltLanguagePageForCMS(string languagePathId, int parentPageId);
        IEnumerable<ContentPage> ListAltLanguagePages(int parentPageId);
        IEnumerable<DTOContentPageForEditor> ListPages(int portalId);
        IEnumerable<DTOContentPageForEditor> ListPages(Guid contributorId);
        IEnumerable<DTOPage> ListPagesForCategory(int catId);
        IEnumerable<DTOPage> ListUnpublishedPagesForCategory(int catId);
        IEnumerable<ContentPage> ListCategoryPagesByCategory(int catId, Portal portal);
        IEnumerable<ContentPage> ListSubPages(int catId);
        int CreateContentPage(ContentPage contentpageToCreate);
        void EditContentPage(ContentPage pageToEdit);
        void DeleteContentPage(ContentPage pageToDelete);
        /// <summary>
        /// Approves the given category page and unapproves the other category pages of its
        /// category.
        /// </summary>
        void SetPublishedPage(int contentPageId);

        ContentComment GetContentComment(int commentId);
        /// <summary>
        /// Lists only the top-level comments of a page; replies come from
        /// ListContentCommentReplies.
        /// </summary>
        IEnumerable<ContentComment> ListContentComments(int pageId);
        IEnumerable<ContentComment> ListContentComments(Guid userId);
        IEnumerable<ContentComment> ListContentCommentReplies(int commentId);
        void CreateContentComment(ContentComment contentcommentToCreate);
        void EditContentComment(ContentComment contentcommentToEdit);
        void DeleteContentComment(ContentComment commentToDelete);

        IEnumerable<Redirect> ListRedirects(int portalId);
        Redirect GetRedirect(string oldURL, Portal portal);
        void CreateRedirect(Redirect redirectToCreate);
        void EditRedirect(Redirect redirectToEdit);

        Module GetModule(int moduleId);
        IEnumerable<Module> ListModules(Portal portal);
        IEnumerable<DTOModule> ListModulesForPage(int pageId, Portal portal);
        void CreateModule(Module moduleToCreate);
        void EditModule(Module moduleToEdit);
        void DeleteModule(int moduleId);

        Widget GetWidget(int widgetId);
        IEnumerable<Widget> ListWidgets(Portal portal);
        IEnumerable<Widget> ListWidgetsForPage(int pageId, Portal portal);
        IEnumerable<Widget> ListWidgetsForZones(Portal portal);
        void CreateWidget(Widget widgetToCreate);
        void EditWidget(Widget widgetToEdit);
        void DeleteWidget(int widgetId);

        WeightedContent GetWeightedContent(int weightedContentId);
        IEnumerable<WeightedContent> ListWeightedContents(Portal portal);
        void CreateWeightedContent(WeightedContent weightedContentToCreate);
        void EditWeightedContent(WeightedContent weightedContentToEdit);
        void DeleteWeightedContent(int weightedContentId);
        IEnumerable<WeightedContentModule> ListWeightedContentModules(Portal portal);
        /// <summary>
        /// With isAuthenticated false, members-only modules are left out.
        /// </summary>
        IEnumerable<WeightedContentModule> ListWeightedContentModulesByTargetDiv(Portal portal, string targetDiv, bool isAuthenticated);
        IEnumerable<WeightedContentWidget> ListWeightedContentWidgetsByTargetDiv(Portal portal, string targetDiv, bool isAuthenticated);
        IEnumerable<WeightedContentWidget> ListWeightedContentWidgetsByZone(Portal portal, string zoneName, bool isAuthenticated);
    }

    public interface IPortalRepository
    {
        Portal GetPortal(int portalId);
        /// <summary>
        /// Finds a portal by its URL authority, such as the "localhost" that Site.Install seeds.
        /// </summary>
        Portal GetPortal(string urlAuthority);
    }

    public interface IMiscRepository
    {
        Language GetLanguage(int languageId);
    }
}
