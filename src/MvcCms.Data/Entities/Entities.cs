/*
 * Define the stored data as property bags that refer to one another through object references,
 * such as a page's Portal, ContentCategory and Language. Parent links instead use nullable integer
 * IDs, where null means top level. The repository's queries follow these references, so items
 * missing them fail those queries. WeightedContentModule and WeightedContentWidget extend Module
 * and Widget with targeting, weight and access fields, and they are stored in the same lists as
 * their base types.
 */
using System;
using System.Collections.Generic;

namespace MvcCms.Data.Entities
{
    public class Portal
    {
        public int PortalID { get; set; }
        public string URLAuthority { get; set; }
        public Language DefaultLanguage { get; set; }
    }

    public class Language
    {
        public int LanguageID { get; set; }
        public string PathID { get; set; }
    }

    public class User
    {
        public Guid UserID { get; set; }
    }

    public class Role
    {
        public string RoleName { get; set; }
    }

    public class ContentCategory
    {
        public int CategoryID { get; set; }
        /// <summary>
        /// Null makes this a top-level category in the repository's sibling lookup.
        /// </summary>
        public int? ParentCategoryID { get; set; }
        public string Title { get; set; }
        public string SinglePath { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// Orders sibling categories in the repository's up and down lookup.
        /// </summary>
        public int Importance { get; set; }
        public bool UsesCustomAreaRoute { get; set; }
        public User Editor { get; set; }
        public Portal Portal { get; set; }

        //the path holds one segment for the category and one for each parent
        public int NumberOfParents
        {
            // Worked example: "news/local" splits into 2 segments, giving 1, while "news" and ""
            // each give 0. A null Path throws.
            get { return Path.Split('/').Length - 1; }
        }
    }

    public class ContentPage
    {
        public int ContentPageID { get; set; }
        /// <summary>
        /// Set on alternate-language pages to the ID of the page they translate.
        /// </summary>
        public int? ParentPageID { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public string Body { get; set; }
        public string Description { get; set; }
        public string Summary { get; set; }
        /// <summary>
        /// Orders sub pages for the up and down lookup, where null sorts first.
        /// </summary>
        public int? Importance { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime UpdateDate { get; set; }
        public DateTime ReleaseDate { get; set; }
        public DateTime ExpireDate { get; set; }
        /// <summary>
        /// For category pages, SetPublishedPage turns this on for the chosen page and off for the
        /// rest of its category.
        /// </summary>
        public bool Approved { get; set; }
        public bool ShowContributorLink { get; set; }
        public bool Listed { get; set; }
        public bool CommentsEnabled { get; set; }
        public bool AnonCommentsEnabled { get; set; }
        public bool OnlyForMembers { get; set; }
        public bool OnlyForPayingMembers { get; set; }
        public int ViewCount { get; set; }
        public int Votes { get; set; }
        public int TotalRating { get; set; }
        /// <summary>
        /// Category pages and sub pages are selected by these two flags; a page with neither is
        /// still in the category's full page list.
        /// </summary>
        public bool IsCategoryPage { get; set; }
        public bool IsSubPage { get; set; }
        public User Contributor { get; set; }
        public User Editor { get; set; }
        public ContentCategory ContentCategory { get; set; }
        public Language Language { get; set; }
        public Portal Portal { get; set; }
    }

    public class ContentComment
    {
        public int CommentID { get; set; }
        /// <summary>
        /// Null lists the comment on its page; a value makes it a reply to that comment.
        /// </summary>
        public int? ParentCommentID { get; set; }
        public string Body { get; set; }
        public DateTime AddedDate { get; set; }
        public string AddedByAnonName { get; set; }
        public string Email { get; set; }
        public Guid? UserID { get; set; }
        public string UserName { get; set; }
        public Guid? AddedByID { get; set; }
        public ContentPage ContentPage { get; set; }
    }

    public class Redirect
    {
        public int RedirectID { get; set; }
        /// <summary>
        /// Matched exactly against the requested old URL, within the redirect's portal.
        /// </summary>
        public string OldPage { get; set; }
        public string NewPage { get; set; }
        public string Description { get; set; }
        public Portal Portal { get; set; }
    }

    public class Module
    {
        public int ModuleID { get; set; }
        public string Title { get; set; }
        public DateTime AddedDate { get; set; }
        public bool Active { get; set; }
        public int Importance { get; set; }
        public ContentPage ContentPage { get; set; }
        public Portal Portal { get; set; }
    }

    public class Widget
    {
        public int WidgetID { get; set; }
        /// <summary>
        /// Widgets with a non-empty Zone are the ones listed for zones.
        /// </summary>
        public string Zone { get; set; }
        public ContentPage ContentPage { get; set; }
        public Portal Portal { get; set; }
    }

    public class WeightedContent
    {
        public int WeightedContentID { get; set; }
        public Portal Portal { get; set; }
    }

    public class WeightedContentModule : Module
    {
        public string TargetDiv { get; set; }
        public int Weight { get; set; }
        /// <summary>
        /// When true, the item is left out of lists for anonymous requests.
        /// </summary>
        public bool OnlyForMembers { get; set; }
        public bool ShowOnlyForRolesEnabled { get; set; }
        public List<Role> AllowedRoles { get; set; }
    }

    public class WeightedContentWidget : Widget
    {
        public string TargetDiv { get; set; }
        public int Weight { get; set; }
        public bool OnlyForMembers { get; set; }
        public bool ShowOnlyForRolesEnabled { get; set; }
        public List<Role> AllowedRoles { get; set; }
    }
}
