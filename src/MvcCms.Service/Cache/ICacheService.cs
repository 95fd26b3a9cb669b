/*
 * Declares the cached lookups of the service layer: the current portal, published category and sub
 * pages by id or path, alternate-language pages, categories and top navigation.
 */
using System.Collections.Generic;
using MvcCms.Data.Entities;

namespace MvcCms.Service.Cache
{
    public interface ICacheService
    {
        Portal GetCurrentPortal();
        ContentPage GetPublishedCategoryContentPage(int catId);
        ContentPage GetContentSubPageByPath(string path, int catId);
        ContentPage GetPublishedSubCategoryContentPage(string path);
        IEnumerable<ContentPage> ListSubPages(int catId);
        IEnumerable<ContentPage> ListAltLanguagePages(int parentPageId);
        IList<ContentCategory> ListCategoriesHierarchy();
        IEnumerable<ContentCategory> ListTopNav();
        /// <summary>
        /// This is the only member that returns nothing.
        /// </summary>
        void ClearCategories();
    }
}
