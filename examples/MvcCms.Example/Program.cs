/*
 * Runs one pass through the CMS service against an in-memory store and prints each result to the
 * console. It builds a two-level category tree, then a sub page that is renamed, a category page
 * that is published, a comment with a reply, two weighted sidebar modules, a search over the page
 * list and a category with empty fields. Every step uses the single service returned by
 * Site.Start, so each later step sees what the earlier ones stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvcCms.Data.Entities;
using MvcCms.Service.Code.DataTables;
using MvcCms.Service.Models;

namespace MvcCms.Example
{
    public static class Program
    {
        public static void Main()
        {
            // Install seeds the store with one language and one portal, and Start builds the
            // service over that same store, so Install has to run first.
            var cms = Site.Start(Site.Install());

            var newsId = cms.CreateContentCategory(new ContentCategory { Title = "News", SinglePath = "news", Path = "news", Importance = 1 });
            var localId = cms.CreateContentCategory(new ContentCategory { Title = "Local", SinglePath = "local", Path = "news/local", ParentCategoryID = newsId, Importance = 1 });
            // The category is fetched as an object, not rebuilt, so the pages below can hold it as
            // their ContentCategory.
            var news = cms.GetContentCategory(newsId);
            Console.WriteLine("Categories in tree order: " + string.Join(", ", cms.ListCategoriesHierarchy().Select(cat => cat.Path)));

            // The repository finds a category's pages through ContentCategory.CategoryID, so a
            // page needs its category object set to appear in those queries.
            var pageId = cms.CreateContentPage(new ContentPage { Title = "Hello World", Body = "See http://localhost/news", IsSubPage = true, ContentCategory = news, AddedDate = DateTime.Now });
            cms.EditContentPage(cms.GetContentPage(pageId), "Hello Again");
            Console.WriteLine("Sub page: " + cms.GetContentSubPageByPath("hello-again", newsId).Title);
            foreach (var redirect in cms.ListRedirects())
                Console.WriteLine("Redirect: " + redirect.OldPage + " -> " + redirect.NewPage);

            // Approved is left at its default of false here, and the two reads around
            // SetPublishedPage show what that call changes.
            var draftId = cms.CreateContentPage(new ContentPage { Title = "News Front Page", Body = "Today's news", IsCategoryPage = true, ContentCategory = news });
            Console.WriteLine("Published before: " + cms.GetPublishedCategoryContentPage(newsId).Title);
            cms.SetPublishedPage(draftId);
            Console.WriteLine("Published after: " + cms.GetPublishedCategoryContentPage(newsId).Title);

            var page = cms.GetContentPage(pageId);
            var comment = new ContentComment { Body = "Nice <b>page</b>\nsee http://localhost/", ContentPage = page, UserName = "ann", AddedDate = DateTime.Now.AddMinutes(-5) };
            cms.CreateContentComment(comment);
            // ParentCommentID is read from comment after it was created, so this must come after
            // the first CreateContentComment. The repository writes the new ID onto the object it
            // is given.
            cms.CreateContentComment(new ContentComment { Body = "Thanks", ContentPage = page, ParentCommentID = comment.CommentID, AddedByAnonName = "Bob", AddedDate = DateTime.Now });
            foreach (var dto in cms.ListContentComments(pageId))
            {
                Console.WriteLine("Comment " + dto.ElapsedTime + " by " + dto.UserName + ": " + dto.Body);
                foreach (var reply in dto.Replies)
                    Console.WriteLine("  Reply " + reply.ElapsedTime + " by " + reply.AddedByAnonName + ": " + reply.Body);
            }

            cms.CreateModule(new WeightedContentModule { Title = "Big ad", TargetDiv = "sidebar", Weight = 3, Active = true, AddedDate = DateTime.Now });
            cms.CreateModule(new WeightedContentModule { Title = "Small ad", TargetDiv = "sidebar", Weight = 1, Active = true, AddedDate = DateTime.Now });
            // lastId carries the ID of the module shown in one round into the next call, starting
            // from 0.
            var lastId = 0;
            for (var i = 0; i < 4; i++)
            {
                var module = cms.GetNextWeightedModuleForTargetDiv("sidebar", false, new string[0], lastId);
                lastId = module.ModuleID;
                Console.WriteLine("Sidebar shows: " + module.Title);
            }

            // bSearchable holds one flag per column, and its two flags line up by position with
            // iColumns and with the two column names passed to SearchForDataTables.
            var request = new DataTablesRequest { sSearch = "Hello", sSingleSearchField = "All", iColumns = 2, bSearchable = new List<bool> { true, true } };
            var found = cms.ListPages().AsQueryable().SearchForDataTables(request, new[] { "ContentPageID", "Title" });
            Console.WriteLine("Search for Hello: " + string.Join(", ", found.Cast<DTOContentPageForEditor>().Select(p => p.Title)));

            // All text fields are empty here. The printed return value and the model state errors
            // below show how the service handled the attempt.
            Console.WriteLine("Category with an empty title: " + cms.CreateContentCategory(new ContentCategory { Title = "", SinglePath = "", Path = "" }));
            foreach (var state in cms.GetModelStateDictionary())
                foreach (var error in state.Value.Errors)
                    Console.WriteLine("  ModelState[" + state.Key + "]: " + error.ErrorMessage);
        }
    }
}
