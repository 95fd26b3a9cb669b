/*
 * These tests drive the service as Site.Start sets it up, each on its own store from CmsTest, and
 * check only what the service reads back. CategoryTests cover derived paths, the order categories
 * come in, the cached lists after writes, each validation message, and the logging of a write the
 * store refuses. PageTests cover page paths and importance, redirects on rename, publishing, reads
 * by neighbour and contributor, and alternate-language pages.
 */
using System;
using System.Linq;
using System.Web;
using log4net.Appender;
using log4net.Config;
using MvcCms.Data.Entities;
using MvcCms.Example;
using Xunit;

namespace MvcCms.Service.Tests
{
    public class CategoryTests : CmsTest
    {
        [Fact]
        public void CreateCategoryStoresItWithItsFirstPagePublishedInTheDefaultLanguage()
        {
            // Category passes a path made by ToUrlFormat. Creating it also gives a published first
            // page titled from the category, in the "en" language that Site.Install seeded.
            var news = Category("News");
            var page = Cms.GetPublishedCategoryContentPage(news.CategoryID);
            Assert.Equal("news", news.Path);
            Assert.Equal("News Category", page.Title);
            Assert.Equal("en", page.Language.PathID);
        }

        [Fact]
        public void CreateCategoryForANewPortalSetsItsPathsAndStoresItThere()
        {
            // A portal that is neither in the store nor the request's; its ID does not come from
            // NextId.
            var portal = new Portal { PortalID = 99, URLAuthority = "other.example" };
            // No path is given, so both paths are derived from the title: "My Blog" gives
            // "my-blog".
            Assert.True(Cms.CreateContentCategory(new ContentCategory { Title = "My Blog" }, portal));
            var stored = Cms.ListAllCategories().Single();
            Assert.Equal("my-blog", stored.Path);
            Assert.Equal("my-blog", stored.SinglePath);
            Assert.Same(portal, Cms.GetContentPage(Cms.GetCurrentPageForCategory(stored.CategoryID).ContentPageID).Portal);
            // ListCategories reads the request's portal, localhost, so the category that
            // ListAllCategories found is absent there.
            Assert.Empty(Cms.ListCategories());
        }

        [Fact]
        public void CategoriesAreReadInTreeImportanceAndDepthOrder()
        {
            // Importance defaults to 1, so the order is Alpha(1), Beta(2), Forum(3), with Child
            // placed under Alpha by CacheService's depth-first walk.
            var alpha = Category("Alpha");
            var beta = Category("Beta", importance: 2);
            var child = Category("Child", alpha);
            Category("Forum", importance: 3, customArea: true);
            Assert.Equal(new[] { "alpha", "alpha/child", "beta", "forum" }, Cms.ListCategoriesHierarchy().Select(cat => cat.Path));
            // The top nav keeps only categories without a parent, so Child is missing.
            Assert.Equal(new[] { "Alpha", "Beta", "Forum" }, Cms.ListTopNav().Select(cat => cat.Title));
            // "down" from Alpha gives the next category by importance, Beta, and "up" from Beta
            // gives Alpha back.
            Assert.Equal(beta, Cms.GetContentCategory(alpha.CategoryID, "down", false));
            Assert.Equal(alpha, Cms.GetContentCategory(beta.CategoryID, "up", false));
            Assert.Null(Cms.GetContentCategory(child.CategoryID, "up", true));
            Assert.Equal("Child", Cms.ListSubCategories(alpha.CategoryID).Single().Title);
            Assert.Equal(child, Cms.ListAllCategories().First());
            // Forum, made with UsesCustomAreaRoute, is left out of the back-office list.
            Assert.Equal(new[] { "alpha", "alpha/child", "beta" }, Cms.BuildCategoryListForBackOffice(Cms.ListCategoriesForBackOffice()).Select(cat => cat.Path));
            // Beta's only page is its category page. Once that page is deleted, Beta no longer
            // counts as a category with pages.
            Assert.True(Cms.DeleteContentPage(Cms.GetPublishedCategoryContentPage(beta.CategoryID)));
            Assert.DoesNotContain(beta, Cms.ListAllCategoriesWithPages());
        }

        [Fact]
        public void ARequestOnAHostWithNoPortalIsNotFound()
        {
            // Starting the service reads the current portal. With the seeded portal moved to
            // another host, the localhost request finds none and gets 404.
            Store.Portals[0].URLAuthority = "www.example.com";
            Assert.Equal(404, Assert.Throws<HttpException>(() => Site.Start(Store)).GetHttpCode());
        }

        [Fact]
        public void EditAndDeleteCategoryClearTheCachedCategories()
        {
            var news = Category("News");
            // The top nav is now cached, so the later reads show a new title only if each write
            // emptied the cache.
            Assert.Equal("News", Cms.ListTopNav().Single().Title);
            Assert.True(Cms.EditContentCategory(new ContentCategory { CategoryID = news.CategoryID, Title = "World", SinglePath = "world", Path = "world" }));
            Assert.Equal("World", Cms.ListTopNav().Single().Title);
            // The unvalidated edit accepts the empty title that the title rule refuses through
            // ErrorsOf.
            Assert.True(Cms.EditContentCategoryNoValidation(new ContentCategory { CategoryID = news.CategoryID, Title = "", SinglePath = "", Path = "" }));
            Assert.Equal("", Cms.ListTopNav().Single().Title);
            Assert.True(Cms.DeleteContentCategory(news));
            Assert.Null(Cms.GetContentCategory(news.CategoryID));
            // After the delete, neither the direct read nor the top nav sees News.
            Assert.Empty(Cms.ListTopNav());
        }

        [Fact]
        public void EachRuleRefusesTheWriteAndPutsItsMessageInTheModelState()
        {
            // News and its sub page "hello" supply the duplicates that the category and page rules
            // below refuse.
            var news = Category("News");
            SubPage(news, "Hello");
            Assert.Contains("Title is required.", ErrorsOf(cms => cms.CreateContentCategory(new ContentCategory { Title = " ", SinglePath = "x", Path = "x" }) != 0));
            // "admin" is one of Site.ReservedPathNames.
            Assert.Contains("The title entered is being used by the system, please revise.", ErrorsOf(cms => cms.CreateContentCategory(new ContentCategory { Title = "Admin", SinglePath = "admin", Path = "admin" }) != 0));
            Assert.Contains("A category with this path already exists, please revise the title.", ErrorsOf(cms => cms.CreateContentCategory(new ContentCategory { Title = "News", SinglePath = "news", Path = "news" }) != 0));
            // "Hello!" formats to the path "hello", which the existing sub page already has.
            Assert.Contains("A page with this title already exists in this category, please revise the title.", ErrorsOf(cms => cms.CreateContentPage(new ContentPage { Title = "Hello!", IsSubPage = true, ContentCategory = news }) != 0));
            Assert.Contains("Body is required.", ErrorsOf(cms => cms.CreateContentComment(new ContentComment { Body = "" })));
            // A blank " " counts as missing, and both messages are kept, OldPage's first.
            Assert.Equal(new[] { "OldPage is required.", "NewPage is required." }, ErrorsOf(cms => cms.CreateRedirect(new Redirect { OldPage = "", NewPage = " " })));
            Assert.Contains("Title is required.", ErrorsOf(cms => cms.CreateModule(new Module { Title = "" })));
            // The refused writes changed nothing: there is still one category and one sub page.
            Assert.Single(Cms.ListCategories());
            Assert.Single(Cms.ListSubPages(news.CategoryID));
        }

        [Fact]
        public void AWriteTheStoreRefusesIsLoggedAndReturnsFalse()
        {
            // Adds an in-memory appender next to the console one that Site configured, so the test
            // can read what gets logged.
            var log = new MemoryAppender();
            BasicConfigurator.Configure(log);
            // No redirect has ID 999. The call returns false instead of throwing, and a single
            // logged event names the method and carries the exception.
            Assert.False(Cms.EditRedirect(new Redirect { RedirectID = 999, OldPage = "/a", NewPage = "/b" }));
            var logged = log.GetEvents().Single();
            Assert.Contains("EditRedirect", logged.RenderedMessage);
            Assert.IsType<ArgumentOutOfRangeException>(logged.ExceptionObject);
        }
    }

    public class PageTests : CmsTest
    {
        [Fact]
        public void CreatePageSetsPathLanguageAndImportanceAfterTheLastSubPage()
        {
            var news = Category("News");
            // "First Page!" drops its "!" and becomes "first-page".
            var first = SubPage(news, "First Page!");
            var second = SubPage(news, "Second Page");
            Assert.Equal("first-page", first.Path);
            // The first sub page in a category takes Importance 1, and each later one takes the
            // last value plus one.
            Assert.Equal(1, first.Importance);
            Assert.Equal(2, second.Importance);
            // No language was given, so the page takes the portal's default.
            Assert.Same(Store.Portals[0].DefaultLanguage, second.Language);
        }

        [Fact]
        public void RenameStoresARedirectFromTheOldUrlUnlessTheUrlStaysTheSame()
        {
            var page = SubPage(Category("News"), "Hello World");
            // "Hello, World!" gives the same path, hello-world, as "Hello World". Only the title
            // changes, and no redirect is stored.
            Assert.True(Cms.EditContentPage(page, "Hello, World!"));
            Assert.Empty(Cms.ListRedirects());
            Assert.Equal("Hello, World!", Cms.GetContentPage(page.ContentPageID).Title);
            Assert.True(Cms.EditContentPage(page, "Hello Again"));
            // The redirect pairs full URLs built from the request's host, the category path and
            // the page path.
            Assert.Equal("http://localhost/news/hello-again", Cms.GetRedirect("http://localhost/news/hello-world").NewPage);
            Assert.Equal("Hello Again", Cms.GetContentSubPageByPath("hello-again", page.ContentCategory.CategoryID).Title);
        }

        [Fact]
        public void PublishApprovesOneCategoryPageAndUnapprovesItsSiblings()
        {
            var news = Category("News");
            var first = Cms.GetPublishedCategoryContentPage(news.CategoryID);
            // A second category page starts unpublished, so the first one stays published.
            var draftId = Cms.CreateContentPage(new ContentPage { Title = "Draft", IsCategoryPage = true, ContentCategory = news });
            Assert.Equal("Draft", Cms.ListUnpublishedPagesForCategory(news.CategoryID).Single().Title);
            Assert.Equal(first, Cms.GetPublishedCategoryContentPage(news.CategoryID));
            // Publishing the draft moves the first page into the unpublished list, which leaves
            // one approved category page.
            Assert.True(Cms.SetPublishedPage(draftId));
            Assert.Equal(draftId, Cms.GetPublishedCategoryContentPage(news.CategoryID).ContentPageID);
            Assert.Equal(first.ContentPageID, Cms.ListUnpublishedPagesForCategory(news.CategoryID).Single().ContentPageID);
            Assert.True(Cms.DeleteContentPage(first));
            Assert.Null(Cms.GetContentPage(first.ContentPageID));
        }

        [Fact]
        public void PagesAreReadByIdNeighbourPathCategoryAndContributor()
        {
            var news = Category("News");
            Category("Local", news);
            // Beta is created before Alpha, so Beta has Importance 1 and Alpha has 2. That is why
            // "down" from Beta gives Alpha.
            var beta = SubPage(news, "Beta");
            var alpha = SubPage(news, "Alpha");
            alpha.Contributor = new User { UserID = Guid.NewGuid() };
            // The edit stores a contributor, so Alpha can be listed by that user's ID.
            Assert.True(Cms.EditContentPage(alpha));
            Assert.Equal(alpha, Cms.GetContentPage(beta.ContentPageID, "down"));
            Assert.Equal("Alpha", Cms.GetDTOContentPage(alpha.ContentPageID).Title);
            Assert.Equal("News Category", Cms.GetCurrentPageForCategory(news.CategoryID).Title);
            // "news/local" is Local's full path in the hierarchy, and the page returned is Local's
            // published category page.
            Assert.Equal("Local Category", Cms.GetPublishedSubCategoryContentPage("news/local").Title);
            // ListPages returns every page in title order.
            Assert.Equal(new[] { "Alpha", "Beta", "Local Category", "News Category" }, Cms.ListPages().Select(page => page.Title));
            Assert.Equal("Alpha", Cms.ListPages(alpha.Contributor.UserID).Single().Title);
            // News holds its category page and two sub pages; Local's page belongs to Local.
            Assert.Equal(3, Cms.ListPagesForCategory(news.CategoryID).Count());
            Assert.Equal(new[] { beta, alpha }, Cms.ListSubPages(news.CategoryID));
            Assert.Equal("News Category", Cms.ListCategoryPagesByCategory(news.CategoryID).Single().Title);
        }

        [Fact]
        public void AlternateLanguagePagesAreFoundByLanguageAndPathId()
        {
            var news = Category("News");
            var page = SubPage(news, "Hello");
            // A second language is added straight to the store. The French page is tied to the
            // English one by ParentPageID.
            var french = new Language { LanguageID = Store.NextId(), PathID = "fr" };
            Store.Languages.Add(french);
            Cms.CreateContentPage(new ContentPage { Title = "Bonjour", ContentCategory = news, Language = french, ParentPageID = page.ContentPageID });
            Assert.Equal("Bonjour", Cms.GetAltLanguagePage(french.LanguageID, page.ContentPageID).Title);
            Assert.Equal("Bonjour", Cms.GetAltLanguagePageForCMS("fr", page.ContentPageID).Title);
            // The only alternate page is French, so asking for "en" gives none.
            Assert.Null(Cms.GetAltLanguagePageForCMS("en", page.ContentPageID));
            Assert.Equal("Bonjour", Cms.ListAltLanguagePages(page.ContentPageID).Single().Title);
        }
    }
}
