/*
 * Keeps categories, pages, comments, redirects, modules, widgets and weighted content in the lists
 * of one InMemoryStore. Each create takes its ID from the store's NextId and writes it onto the
 * object passed in, and each edit swaps the stored object with the same ID for the new one. Each
 * delete removes every match. The List methods return deferred LINQ queries over the live lists,
 * so they reflect later changes, and they throw if a list changes while they are being enumerated.
 * Most queries follow object references such as ContentCategory and Portal, so stored items need
 * these set or enumeration throws a NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvcCms.Data.Entities;

namespace MvcCms.Data
{
    public class CmsRepository : ICmsRepository
    {
        private readonly InMemoryStore _store;

        public CmsRepository(InMemoryStore store)
        {
            _store = store;
        }

        //an edit replaces the stored item; editing one that is not stored throws
        private static void Replace<T>(List<T> items, Predicate<T> match, T item)
        {
            // FindIndex returns -1 when nothing matches, and indexing with -1 throws
            // ArgumentOutOfRangeException. A match is replaced in place, so the list keeps its
            // order.
            items[items.FindIndex(match)] = item;
        }

        //"up" is the one before in the given order, "down" the one after
        private static T Neighbour<T>(IEnumerable<T> ordered, T item, string direction)
        {
            var list = ordered.ToList();
            // IndexOf compares with Equals, which here means the same instance, so item must come
            // from the same store. Worked example: for [A, B, C] and item B, "up" gives index 0
            // (A) and "down" gives 2 (C). C with "down" gives 3, which is out of range, so the
            // result is null. Any direction other than "up" moves down.
            var index = list.IndexOf(item) + (direction == "up" ? -1 : 1);
            return index >= 0 && index < list.Count ? list[index] : default(T);
        }

        private static DTOPage ToDTO(ContentPage page)
        {
            // A missing page maps to a null DTO, so the Get methods that use this return null
            // instead of throwing.
            return page == null ? null : new DTOPage { ContentPageID = page.ContentPageID, Title = page.Title, Path = page.Path, Body = page.Body };
        }

        private static DTOContentPageForEditor ToEditorDTO(ContentPage page)
        {
            return new DTOContentPageForEditor { ContentPageID = page.ContentPageID, Title = page.Title };
        }

        private IEnumerable<ContentPage> PagesOf(int catId)
        {
            // Every stored page must have a ContentCategory, or this throws when enumerated.
            return _store.Pages.Where(p => p.ContentCategory.CategoryID == catId);
        }

        private IEnumerable<ContentPage> CategoryPagesOf(int catId)
        {
            return PagesOf(catId).Where(p => p.IsCategoryPage);
        }

        #region Categories

        public ContentCategory GetContentCategory(int id)
        {
            return _store.Categories.FirstOrDefault(c => c.CategoryID == id);
        }

        public ContentCategory GetContentCategory(int id, string direction, bool issubcat, Portal portal)
        {
            var category = GetContentCategory(id);
            // With issubcat the siblings are the categories that share the category's parent;
            // without it they are the top-level ones, whose parent is null. OrderBy is stable, so
            // categories with equal Importance keep their store order.
            var siblings = ListCategories(portal).Where(c => issubcat ? c.ParentCategoryID == category.ParentCategoryID : c.ParentCategoryID == null);
            return Neighbour(siblings.OrderBy(c => c.Importance), category, direction);
        }

        public int CreateContentCategory(ContentCategory categoryToCreate)
        {
            // Any ID the caller set is overwritten. The new ID is both returned and left on the
            // object.
            categoryToCreate.CategoryID = _store.NextId();
            _store.Categories.Add(categoryToCreate);
            return categoryToCreate.CategoryID;
        }

        public void EditContentCategory(ContentCategory categoryToEdit)
        {
            Replace(_store.Categories, c => c.CategoryID == categoryToEdit.CategoryID, categoryToEdit);
        }

        public void DeleteContentCategory(ContentCategory categoryToDelete)
        {
            // Only the pages filed directly under this category and the category itself are
            // removed. Child categories and comments stay in their lists.
            _store.Pages.RemoveAll(p => p.ContentCategory.CategoryID == categoryToDelete.CategoryID);
            _store.Categories.RemoveAll(c => c.CategoryID == categoryToDelete.CategoryID);
        }

        public IEnumerable<ContentCategory> ListCategories(Portal portal)
        {
            return _store.Categories.Where(c => c.Portal.PortalID == portal.PortalID);
        }

        public IEnumerable<ContentCategory> ListAllCategories()
        {
            // Returns the store's own list rather than a copy, so categories created later show up
            // in it.
            return _store.Categories;
        }

        public IEnumerable<ContentCategory> ListAllCategoriesWithPages()
        {
            // Scans every page once for each category.
            return _store.Categories.Where(c => PagesOf(c.CategoryID).Any());
        }

        public IEnumerable<ContentCategory> ListCategoriesForBackOffice(Portal portal)
        {
            // Sorting by path puts a parent ahead of its children, for example "news" before
            // "news/local", because a prefix sorts first.
            return ListCategories(portal).OrderBy(c => c.Path);
        }

        public IEnumerable<DTOSubCategory> ListSubCats(int catId)
        {
            // Only direct children match; grandchildren carry a different ParentCategoryID.
            return _store.Categories.Where(c => c.ParentCategoryID == catId)
                .Select(c => new DTOSubCategory { CategoryID = c.CategoryID, Title = c.Title, Path = c.Path });
        }

        #endregion

        #region Pages

        public ContentPage GetContentPage(int id)
        {
            return _store.Pages.FirstOrDefault(p => p.ContentPageID == id);
        }

        public ContentPage GetContentPage(int id, string direction)
        {
            var page = GetContentPage(id);
            // The neighbour is chosen among the sub pages of the page's own category. Importance
            // is nullable, and pages without it sort first.
            return Neighbour(ListSubPages(page.ContentCategory.CategoryID).OrderBy(p => p.Importance), page, direction);
        }

        public DTOPage GetDTOContentPage(int id)
        {
            return ToDTO(GetContentPage(id));
        }

        public DTOPage GetCurrentPageForCategory(int catId)
        {
            // When more than one category page is approved, the earliest stored one wins. When
            // none is approved, the result is null.
            return ToDTO(CategoryPagesOf(catId).FirstOrDefault(p => p.Approved));
        }

        public DTOPage GetAltLanguagePage(int languageId, int parentPageId)
        {
            // Alternate-language pages are the ones whose ParentPageID points at the parent page.
            // Each needs its Language set.
            return ToDTO(ListAltLanguagePages(parentPageId).FirstOrDefault(p => p.Language.LanguageID == languageId));
        }

        public ContentPage GetAltLanguagePageForCMS(string languagePathId, int parentPageId)
        {
            return ListAltLanguagePages(parentPageId).FirstOrDefault(p => p.Language.PathID == languagePathId);
        }

        public IEnumerable<ContentPage> ListAltLanguagePages(int parentPageId)
        {
            return _store.Pages.Where(p => p.ParentPageID == parentPageId);
        }

        public IEnumerable<DTOContentPageForEditor> ListPages(int portalId)
        {
            return _store.Pages.Where(p => p.Portal.PortalID == portalId).Select(ToEditorDTO);
        }

        public IEnumerable<DTOContentPageForEditor> ListPages(Guid contributorId)
        {
            // Pages without a contributor are skipped rather than throwing.
            return _store.Pages.Where(p => p.Contributor != null && p.Contributor.UserID == contributorId).Select(ToEditorDTO);
        }

        public IEnumerable<DTOPage> ListPagesForCategory(int catId)
        {
            return PagesOf(catId).Select(ToDTO);
        }

        public IEnumerable<DTOPage> ListUnpublishedPagesForCategory(int catId)
        {
            // Only category pages are considered; sub pages never appear here.
            return CategoryPagesOf(catId).Where(p => !p.Approved).Select(ToDTO);
        }

        public IEnumerable<ContentPage> ListCategoryPagesByCategory(int catId, Portal portal)
        {
            return CategoryPagesOf(catId).Where(p => p.Portal.PortalID == portal.PortalID);
        }

        public IEnumerable<ContentPage> ListSubPages(int catId)
        {
            return PagesOf(catId).Where(p => p.IsSubPage);
        }

        public int CreateContentPage(ContentPage contentpageToCreate)
        {
            contentpageToCreate.ContentPageID = _store.NextId();
            _store.Pages.Add(contentpageToCreate);
            return contentpageToCreate.ContentPageID;
        }

        public void EditContentPage(ContentPage pageToEdit)
        {
            Replace(_store.Pages, p => p.ContentPageID == pageToEdit.ContentPageID, pageToEdit);
        }

        public void DeleteContentPage(ContentPage pageToDelete)
        {
            _store.Pages.RemoveAll(p => p.ContentPageID == pageToDelete.ContentPageID);
        }

        //publishing approves one category page and unapproves the others of its category
        public void SetPublishedPage(int contentPageId)
        {
            // An unknown ID makes GetContentPage return null and this line throw. The stored
            // objects are changed directly, so no Replace is needed. Example: category pages 5
            // (approved) and 7, then SetPublishedPage(7) leaves 5 false and 7 true. If the given
            // page is not a category page, every category page of its category ends up unapproved.
            foreach (var page in CategoryPagesOf(GetContentPage(contentPageId).ContentCategory.CategoryID))
            {
                page.Approved = page.ContentPageID == contentPageId;
            }
        }

        #endregion

        #region Comments

        public ContentComment GetContentComment(int commentId)
        {
            return _store.Comments.FirstOrDefault(c => c.CommentID == commentId);
        }

        public IEnumerable<ContentComment> ListContentComments(int pageId)
        {
            // Only top-level comments of the page are listed. Replies come from
            // ListContentCommentReplies.
            return _store.Comments.Where(c => c.ContentPage.ContentPageID == pageId && c.ParentCommentID == null);
        }

        public IEnumerable<ContentComment> ListContentComments(Guid userId)
        {
            // UserID is nullable, so anonymous comments with no UserID never match.
            return _store.Comments.Where(c => c.UserID == userId);
        }

        public IEnumerable<ContentComment> ListContentCommentReplies(int commentId)
        {
            // Returns direct replies only. Replies to replies need another call with their own
            // IDs.
            return _store.Comments.Where(c => c.ParentCommentID == commentId);
        }

        public void CreateContentComment(ContentComment contentcommentToCreate)
        {
            // Nothing is returned, so callers read the new CommentID from the object they passed.
            contentcommentToCreate.CommentID = _store.NextId();
            _store.Comments.Add(contentcommentToCreate);
        }

        public void EditContentComment(ContentComment contentcommentToEdit)
        {
            Replace(_store.Comments, c => c.CommentID == contentcommentToEdit.CommentID, contentcommentToEdit);
        }

        public void DeleteContentComment(ContentComment commentToDelete)
        {
            _store.Comments.RemoveAll(c => c.CommentID == commentToDelete.CommentID);
        }

        #endregion

        #region Redirects

        public IEnumerable<Redirect> ListRedirects(int portalId)
        {
            return _store.Redirects.Where(r => r.Portal.PortalID == portalId);
        }

        public Redirect GetRedirect(string oldURL, Portal portal)
        {
            // OldPage must equal oldURL exactly (ordinal, case-sensitive), and the first match in
            // the portal wins.
            return ListRedirects(portal.PortalID).FirstOrDefault(r => r.OldPage == oldURL);
        }

        public void CreateRedirect(Redirect redirectToCreate)
        {
            redirectToCreate.RedirectID = _store.NextId();
            _store.Redirects.Add(redirectToCreate);
        }

        public void EditRedirect(Redirect redirectToEdit)
        {
            Replace(_store.Redirects, r => r.RedirectID == redirectToEdit.RedirectID, redirectToEdit);
        }

        #endregion

        #region Modules, Widgets and Weighted Content

        public Module GetModule(int moduleId)
        {
            return _store.Modules.FirstOrDefault(m => m.ModuleID == moduleId);
        }

        public IEnumerable<Module> ListModules(Portal portal)
        {
            return _store.Modules.Where(m => m.Portal.PortalID == portal.PortalID);
        }

        public IEnumerable<DTOModule> ListModulesForPage(int pageId, Portal portal)
        {
            // Modules without a ContentPage are left out, and each match is projected to its ID
            // and title.
            return ListModules(portal).Where(m => m.ContentPage != null && m.ContentPage.ContentPageID == pageId)
                .Select(m => new DTOModule { ModuleID = m.ModuleID, Title = m.Title });
        }

        public void CreateModule(Module moduleToCreate)
        {
            moduleToCreate.ModuleID = _store.NextId();
            _store.Modules.Add(moduleToCreate);
        }

        public void EditModule(Module moduleToEdit)
        {
            Replace(_store.Modules, m => m.ModuleID == moduleToEdit.ModuleID, moduleToEdit);
        }

        public void DeleteModule(int moduleId)
        {
            _store.Modules.RemoveAll(m => m.ModuleID == moduleId);
        }

        public Widget GetWidget(int widgetId)
        {
            return _store.Widgets.FirstOrDefault(w => w.WidgetID == widgetId);
        }

        public IEnumerable<Widget> ListWidgets(Portal portal)
        {
            return _store.Widgets.Where(w => w.Portal.PortalID == portal.PortalID);
        }

        public IEnumerable<Widget> ListWidgetsForPage(int pageId, Portal portal)
        {
            return ListWidgets(portal).Where(w => w.ContentPage != null && w.ContentPage.ContentPageID == pageId);
        }

        public IEnumerable<Widget> ListWidgetsForZones(Portal portal)
        {
            // Widgets whose Zone is null or empty are left out.
            return ListWidgets(portal).Where(w => !string.IsNullOrEmpty(w.Zone));
        }

        public void CreateWidget(Widget widgetToCreate)
        {
            widgetToCreate.WidgetID = _store.NextId();
            _store.Widgets.Add(widgetToCreate);
        }

        public void EditWidget(Widget widgetToEdit)
        {
            Replace(_store.Widgets, w => w.WidgetID == widgetToEdit.WidgetID, widgetToEdit);
        }

        public void DeleteWidget(int widgetId)
        {
            _store.Widgets.RemoveAll(w => w.WidgetID == widgetId);
        }

        public WeightedContent GetWeightedContent(int weightedContentId)
        {
            return _store.WeightedContents.FirstOrDefault(w => w.WeightedContentID == weightedContentId);
        }

        public IEnumerable<WeightedContent> ListWeightedContents(Portal portal)
        {
            return _store.WeightedContents.Where(w => w.Portal.PortalID == portal.PortalID);
        }

        public void CreateWeightedContent(WeightedContent weightedContentToCreate)
        {
            weightedContentToCreate.WeightedContentID = _store.NextId();
            _store.WeightedContents.Add(weightedContentToCreate);
        }

        public void EditWeightedContent(WeightedContent weightedContentToEdit)
        {
            Replace(_store.WeightedContents, w => w.WeightedContentID == weightedContentToEdit.WeightedContentID, weightedContentToEdit);
        }

        public void DeleteWeightedContent(int weightedContentId)
        {
            _store.WeightedContents.RemoveAll(w => w.WeightedContentID == weightedContentId);
        }

        public IEnumerable<WeightedContentModule> ListWeightedContentModules(Portal portal)
        {
            // Weighted modules are stored in the same Modules list as plain modules, and OfType
            // picks out the subclass instances.
            return ListModules(portal).OfType<WeightedContentModule>();
        }

        public IEnumerable<WeightedContentModule> ListWeightedContentModulesByTargetDiv(Portal portal, string targetDiv, bool isAuthenticated)
        {
            // When authenticated, every module for the div is kept. Otherwise only those with
            // OnlyForMembers false are kept. TargetDiv must match exactly.
            return ListWeightedContentModules(portal).Where(m => m.TargetDiv == targetDiv && (isAuthenticated || !m.OnlyForMembers));
        }

        public IEnumerable<WeightedContentWidget> ListWeightedContentWidgetsByTargetDiv(Portal portal, string targetDiv, bool isAuthenticated)
        {
            return ListWeightedContentWidgets(portal, isAuthenticated).Where(w => w.TargetDiv == targetDiv);
        }

        public IEnumerable<WeightedContentWidget> ListWeightedContentWidgetsByZone(Portal portal, string zoneName, bool isAuthenticated)
        {
            return ListWeightedContentWidgets(portal, isAuthenticated).Where(w => w.Zone == zoneName);
        }

        //members-only items are left out of an anonymous request
        private IEnumerable<WeightedContentWidget> ListWeightedContentWidgets(Portal portal, bool isAuthenticated)
        {
            return ListWidgets(portal).OfType<WeightedContentWidget>().Where(w => isAuthenticated || !w.OnlyForMembers);
        }

        #endregion
    }
}
