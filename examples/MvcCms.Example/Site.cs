using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using CommonServiceLocator;
using log4net.Config;
using MvcCms.Data;
using MvcCms.Data.Entities;
using MvcCms.Service.Cache;
using MvcCms.Service.CMSCode;
using MvcCms.Service.Validation;

namespace MvcCms.Example
{
    //What the site does before a controller calls the service. A request made here stands in for
    //ASP.NET's host, and an in-memory store for the database.
    public static class Site
    {
        public const string ReservedPathNames = ",admin,account,home,";

        static Site()
        {
            //before any HttpContext is made: Mono's System.Web can't read configuration after that
            BasicConfigurator.Configure();
        }

        //the one portal and its default language, as an install would seed them
        public static InMemoryStore Install()
        {
            var store = new InMemoryStore();
            var language = new Language { LanguageID = store.NextId(), PathID = "en" };
            store.Languages.Add(language);
            store.Portals.Add(new Portal { PortalID = store.NextId(), URLAuthority = "localhost", DefaultLanguage = language });
            return store;
        }

        public static ICmsService Start(InMemoryStore store)
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            HttpContext.Current.Application["ReservedPathNames"] = ReservedPathNames;

            var repository = new CmsRepository(store);
            var portalRepository = new PortalRepository(store);
            ServiceLocator.SetLocatorProvider(() => new Locator(repository, portalRepository, new MiscRepository(store)));

            return new CmsService(new ModelStateWrapper(new ModelStateDictionary()), repository,
                new CacheService(repository, portalRepository), new MvcCmsValidation(repository));
        }

        private class Locator : ServiceLocatorImplBase
        {
            private readonly object[] _services;

            public Locator(params object[] services)
            {
                _services = services;
            }

            protected override object DoGetInstance(Type serviceType, string key)
            {
                return DoGetAllInstances(serviceType).First();
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                return _services.Where(serviceType.IsInstanceOfType);
            }
        }
    }
}
