using System;
using System.Linq;
using MvcCms.Data;
using MvcCms.Data.Entities;
using MvcCms.Example;
using MvcCms.Service.CMSCode;
using MvcCms.Service.Code;
using Xunit;

//the service locator and the request context are the process's own, as they are a site's
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MvcCms.Service.Tests
{
    //each test starts the service as the site does, on a store of its own
    public abstract class CmsTest
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Store exists when Start runs.
        /// xUnit builds a new instance per test.
        /// </summary>
        protected readonly InMemoryStore Store = Site.Install();
        protected readonly ICmsService Cms;

        protected CmsTest()
        {
            Cms = Site.Start(Store);
        }

        protected ContentCategory Category(string title, ContentCategory parent = null, int importance = 1, bool customArea = false)
        {
            var single = title.ToUrlFormat();
            var path = parent == null ? single : parent.Path + "/" + single;
            // A child's path is the parent's path, "/" and its own part, e.g. "news/local".
            return Cms.GetContentCategory(Cms.CreateContentCategory(new ContentCategory { Title = title, SinglePath = single, Path = path, ParentCategoryID = parent?.CategoryID, Importance = importance, UsesCustomAreaRoute = customArea }));
        }

        protected ContentPage SubPage(ContentCategory category, string title)
        {
            return Cms.GetContentPage(Cms.CreateContentPage(new ContentPage { Title = title, IsSubPage = true, ContentCategory = category }));
        }

        //a write on a fresh request, which must be refused; the messages it left in the ModelState
        protected string[] ErrorsOf(Func<ICmsService, bool> write)
        {
            // A fresh service, so the ModelState holds only this write's messages.
            var cms = Site.Start(Store);
            Assert.False(write(cms));
            return cms.GetModelStateDictionary().SelectMany(state => state.Value.Errors).Select(error => error.ErrorMessage).ToArray();
        }
    }
}
