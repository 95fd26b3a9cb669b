/*
 * Answers portal, category and page reads for the current request from a private dictionary, and
 * asks the repositories only on a key's first use. Every public read goes through Cached, whose
 * key is a prefix plus a portal authority, portal ID, category ID or page ID, so equal arguments
 * share one entry. Reads that depend on the portal call GetCurrentPortal first, so a host with no
 * portal fails before any category query runs. Nothing expires on its own: ClearCategories empties
 * every entry at once, portals and pages included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MvcCms.Data;
using MvcCms.Data.Entities;

namespace MvcCms.Service.Cache
{
    //Keeps its answers until ClearCategories. The entries are its own, not HttpRuntime.Cache,
    //which Mono's System.Web can't read outside an ASP.NET host.
    public class CacheService : ICacheService
    {
        private readonly ICmsRepository _repository;
        private readonly IPortalRepository _portalRepository;
        /// <summary>
        /// Key to answer. A null answer is stored as well, so a missing page is not looked up again
        /// before ClearCategories.
        /// </summary>
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public CacheService(ICmsRepository repository, IPortalRepository portalRepository)
        {
            _repository = repository;
            _portalRepository = portalRepository;
        }

        /// <summary>
        /// The answer runs inside the lock. A lock is re-entrant on one thread, so an answer may
        /// itself call Cached, as GetPublishedCategoryContentPage does through GetCurrentPortal. If
        /// the answer throws, no entry is written and the next call asks again.
        /// </summary>
        private T Cached<T>(string key, Func<T> answer)
        {
            lock (_cache)
            {
                object value;
                if (!_cache.TryGetValue(key, out value))
                {
                    value = answer();
                    _cache[key] = value;
                }
                return (T)value;
            }
        }

        //the portal whose URL authority is the request's; a host with no portal is not found
        public Portal GetCurrentPortal()
        {
            var authority = HttpContext.Current.Request.Url.Authority;
            return Cached("portal" + authority, () => _portalRepository.GetPortal(authority) ?? throw new HttpException(404, "No portal for " + authority));
        }

        public ContentPage GetPublishedCategoryContentPage(int catId)
        {
            return Cached("published" + catId, () => _repository.ListCategoryPagesByCategory(catId, GetCurrentPortal()).FirstOrDefault(page => page.Approved));
        }

        public ContentPage GetContentSubPageByPath(string path, int catId)
        {
            return ListSubPages(catId).FirstOrDefault(page => page.Path == path);
        }

        public ContentPage GetPublishedSubCategoryContentPage(string path)
        {
            var category = ListCategoriesHierarchy().FirstOrDefault(cat => cat.Path == path);
            return category == null ? null : GetPublishedCategoryContentPage(category.CategoryID);
        }

        public IEnumerable<ContentPage> ListSubPages(int catId)
        {
            // ToList stores a finished list rather than a query that would run against the store
            // on each enumeration. OrderBy is stable, so pages of equal Importance keep the
            // repository's order.
            return Cached("subpages" + catId, () => _repository.ListSubPages(catId).OrderBy(page => page.Importance).ToList());
        }

        public IEnumerable<ContentPage> ListAltLanguagePages(int parentPageId)
        {
            return Cached("altlanguagepages" + parentPageId, () => _repository.ListAltLanguagePages(parentPageId).ToList());
        }

        //the portal's categories, each followed by its sub categories
        public IList<ContentCategory> ListCategoriesHierarchy()
        {
            var portal = GetCurrentPortal();
            return Cached("hierarchy" + portal.PortalID, () =>
            {
                // Sorting before AddBranch puts the siblings at every level in Importance order.
                var categories = _repository.ListCategories(portal).OrderBy(cat => cat.Importance).ToList();
                var hierarchy = new List<ContentCategory>();
                AddBranch(categories, null, hierarchy);
                return hierarchy;
            });
        }

        private static void AddBranch(List<ContentCategory> categories, int? parentId, List<ContentCategory> hierarchy)
        {
            // Depth first: each category is followed by its whole subtree before its next sibling.
            // For example, Alpha(1), Beta(2) and Alpha's Child give Alpha, Child, Beta. A category
            // whose parent is not in the list is never reached.
            foreach (var category in categories.Where(cat => cat.ParentCategoryID == parentId))
            {
                hierarchy.Add(category);
                AddBranch(categories, category.CategoryID, hierarchy);
            }
        }

        public IEnumerable<ContentCategory> ListTopNav()
        {
            var portal = GetCurrentPortal();
            return Cached("topnav" + portal.PortalID, () => _repository.ListCategories(portal).Where(cat => cat.ParentCategoryID == null).OrderBy(cat => cat.Importance).ToList());
        }

        public void ClearCategories()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }
    }
}
