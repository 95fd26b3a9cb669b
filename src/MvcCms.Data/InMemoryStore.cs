/*
 * Keeps each kind of entity in its own list in memory and answers lookups from those lists.
 * PortalRepository and MiscRepository take the store in their constructors and search its lists by
 * id or URL authority. Every id comes from one counter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MvcCms.Data.Entities;

namespace MvcCms.Data
{
    //The site's data, kept in the process: the code names no database engine.
    //One store is shared by the repositories; ids are given on create, counting up.
    public class InMemoryStore
    {
        /// <summary>
        /// Starts at 0, so the first NextId call returns 1; because one counter serves every list,
        /// no two entities get the same id from it, whatever their kind.
        /// </summary>
        private int _lastId;

        /// <summary>
        /// Only the reference is readonly: the contents of each list can still change.
        /// </summary>
        public readonly List<Portal> Portals = new List<Portal>();
        public readonly List<Language> Languages = new List<Language>();
        public readonly List<ContentCategory> Categories = new List<ContentCategory>();
        public readonly List<ContentPage> Pages = new List<ContentPage>();
        public readonly List<ContentComment> Comments = new List<ContentComment>();
        public readonly List<Redirect> Redirects = new List<Redirect>();
        public readonly List<Module> Modules = new List<Module>();
        public readonly List<Widget> Widgets = new List<Widget>();
        public readonly List<WeightedContent> WeightedContents = new List<WeightedContent>();

        public int NextId()
        {
            // Interlocked.Increment does the read, add and write as one atomic step, so concurrent
            // callers each get a distinct id.
            return Interlocked.Increment(ref _lastId);
        }
    }

    public class PortalRepository : IPortalRepository
    {
        private readonly InMemoryStore _store;

        public PortalRepository(InMemoryStore store)
        {
            _store = store;
        }

        public Portal GetPortal(int portalId)
        {
            // FirstOrDefault gives null when no portal has this id, and the first match if several
            // do.
            return _store.Portals.FirstOrDefault(p => p.PortalID == portalId);
        }

        public Portal GetPortal(string urlAuthority)
        {
            // String == compares ordinally and case-sensitively, so the authority must match
            // letter for letter.
            return _store.Portals.FirstOrDefault(p => p.URLAuthority == urlAuthority);
        }
    }

    public class MiscRepository : IMiscRepository
    {
        private readonly InMemoryStore _store;

        public MiscRepository(InMemoryStore store)
        {
            _store = store;
        }

        public Language GetLanguage(int languageId)
        {
            // Returns null for an unknown id.
            return _store.Languages.FirstOrDefault(l => l.LanguageID == languageId);
        }
    }
}
