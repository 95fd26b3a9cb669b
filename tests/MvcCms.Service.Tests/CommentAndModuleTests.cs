/*
 * These tests check comments, redirects, modules, widgets and weighted content through the
 * service, each on a fresh store from CmsTest. The comment tests follow a body from raw text to
 * the encoded, threaded form a page shows, which relies on GeneralMethods' formatting helpers. The
 * rotation tests call the weighted pickers many times, because each pick is random, and check
 * which items can never be chosen and how often the rest are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvcCms.Data.Entities;
using Xunit;

namespace MvcCms.Service.Tests
{
    public class CommentAndRedirectTests : CmsTest
    {
        [Fact]
        public void CommentIsEncodedAndMarkedUpThenEditedAndDeleted()
        {
            var page = SubPage(Category("News"), "Hello");
            // The body holds markup and a bare "\n". On create it is HTML-encoded and the newline
            // becomes "<br />".
            var comment = new ContentComment { Body = "<b>Hi</b>\nthere", ContentPage = page };
            Assert.True(Cms.CreateContentComment(comment));
            Assert.Equal("&lt;b&gt;Hi&lt;/b&gt;<br />there", Cms.GetContentComment(comment.CommentID).Body);
            // Editing stores the body as given, without that markup step.
            Assert.True(Cms.EditContentComment(new ContentComment { CommentID = comment.CommentID, Body = "Edited", ContentPage = page }));
            Assert.Equal("Edited", Cms.GetContentComment(comment.CommentID).Body);
            Assert.True(Cms.DeleteContentComment(comment));
            Assert.Null(Cms.GetContentComment(comment.CommentID));
        }

        [Fact]
        public void PageCommentsComeAsAThreadWithAvatarsLinksAndProfiles()
        {
            var page = SubPage(Category("News"), "Hello");
            var member = Guid.NewGuid();
            // The leading space and capitals are trimmed and lowered before hashing, and the "&"
            // in the user name is encoded in the profile link. The comment is dated two hours
            // back, and truncation keeps it at "2 hours" even though the test takes some
            // milliseconds.
            var comment = new ContentComment { Body = "see http://localhost/a", ContentPage = page, UserID = member, UserName = "ann&bob", Email = " Ann@Example.com", AddedDate = DateTime.Now.AddHours(-2) };
            Cms.CreateContentComment(comment);
            // Because ParentCommentID is set, this reply appears under the first comment's
            // Replies, not as a second thread.
            Cms.CreateContentComment(new ContentComment { Body = "Thanks", ContentPage = page, ParentCommentID = comment.CommentID, AddedByAnonName = "Bob", AddedDate = DateTime.Now });
            var thread = Cms.ListContentComments(page.ContentPageID).Single();
            Assert.Equal("see <a href=\"http://localhost/a\">http://localhost/a</a>", thread.Body);
            Assert.Equal("2 hours ago", thread.ElapsedTime);
            Assert.Equal("<a href=\"/profile/ann&amp;bob\">ann&amp;bob</a>", thread.UserName);
            // The gravatar URL is returned in AddedByAnonEmail.
            Assert.Equal("https://www.gravatar.com/avatar/257c57037d384ae37ea27a07e8a01665", thread.AddedByAnonEmail);
            var reply = thread.Replies.Single();
            Assert.Equal("Thanks", reply.Body);
            // An anonymous reply has no UserName, so ToProfileLink gives "".
            Assert.Equal("", reply.UserName);
            Assert.Equal("just now", reply.ElapsedTime);
            // Comments can also be listed by the member's user ID.
            Assert.Equal(comment, Cms.ListContentComments(member).Single());
        }

        [Fact]
        public void RedirectsAreCreatedEditedListedAndFoundByOldUrl()
        {
            var redirect = new Redirect { OldPage = "/old", NewPage = "/new" };
            Assert.True(Cms.CreateRedirect(redirect));
            Assert.True(Cms.EditRedirect(new Redirect { RedirectID = redirect.RedirectID, OldPage = "/old", NewPage = "/newer" }));
            Assert.Equal("/newer", Cms.GetRedirect("/old").NewPage);
            // Redirects are found by OldPage; "/new" was only ever a target.
            Assert.Null(Cms.GetRedirect("/new"));
            Assert.Single(Cms.ListRedirects());
        }
    }

    public class ModuleTests : CmsTest
    {
        private WeightedContentModule Weighted(string title, int weight, bool membersOnly = false, string role = null)
        {
            // With no role, ShowOnlyForRolesEnabled is false, though AllowedRoles still holds one
            // Role whose name is null.
            var module = new WeightedContentModule { Title = title, TargetDiv = "side", Weight = weight, OnlyForMembers = membersOnly, ShowOnlyForRolesEnabled = role != null, AllowedRoles = new List<Role> { new Role { RoleName = role } } };
            Assert.True(Cms.CreateModule(module));
            return module;
        }

        [Fact]
        public void ModulesAreCreatedEditedListedForTheirPageAndDeleted()
        {
            var page = SubPage(Category("News"), "Hello");
            var module = new Module { Title = "Poll", ContentPage = page };
            Assert.True(Cms.CreateModule(module));
            Assert.True(Cms.EditModule(new Module { ModuleID = module.ModuleID, Title = "Vote", ContentPage = page }));
            Assert.Equal("Vote", Cms.GetModule(module.ModuleID).Title);
            Assert.Equal("Vote", Cms.ListModulesForPage(page.ContentPageID).Single().Title);
            Assert.Single(Cms.ListModules());
            Assert.True(Cms.DeleteModule(module.ModuleID));
            Assert.Empty(Cms.ListModules());
        }

        [Fact]
        public void WidgetsAreCreatedEditedListedByPageAndZoneAndDeleted()
        {
            var page = SubPage(Category("News"), "Hello");
            var onPage = new Widget { ContentPage = page };
            var inZone = new Widget { Zone = "footer" };
            Assert.True(Cms.CreateWidget(onPage));
            Assert.True(Cms.CreateWidget(inZone));
            Assert.True(Cms.EditWidget(new Widget { WidgetID = inZone.WidgetID, Zone = "header" }));
            Assert.Equal("header", Cms.GetWidget(inZone.WidgetID).Zone);
            Assert.Equal(onPage, Cms.ListWidgetsForPage(page.ContentPageID).Single());
            // The page widget has no zone, so only the zoned widget, now in "header", is listed
            // for zones.
            Assert.Equal(inZone.WidgetID, Cms.ListWidgetsForZones().Single().WidgetID);
            Assert.True(Cms.DeleteWidget(onPage.WidgetID));
            Assert.Single(Cms.ListWidgets());
        }

        [Fact]
        public void WeightedContentIsCreatedEditedListedAndDeleted()
        {
            var content = new WeightedContent();
            Assert.True(Cms.CreateWeightedContent(content));
            var edited = new WeightedContent { WeightedContentID = content.WeightedContentID };
            Assert.True(Cms.EditWeightedContent(edited));
            // The edit stores the very instance passed in, so the read returns that object.
            Assert.Same(edited, Cms.GetWeightedContent(content.WeightedContentID));
            Assert.Same(edited, Cms.ListWeightedContents().Single());
            Assert.True(Cms.DeleteWeightedContent(content.WeightedContentID));
            Assert.Empty(Cms.ListWeightedContents());
        }

        [Fact]
        public void RotationLeavesOutTheLastModuleMembersOnlyItemsAndOtherRolesItems()
        {
            var open = Weighted("Open", 1);
            var members = Weighted("Members", 1, membersOnly: true);
            var editors = Weighted("Editors", 1, role: "editor");
            var none = new string[0];
            // Picks are random, so twenty rounds show that in each call only one module can
            // qualify.
            for (var i = 0; i < 20; i++)
            {
                // A guest with no roles and nothing to skip gets Open: Members needs membership
                // and Editors needs the editor role.
                Assert.Equal(open, Cms.GetNextWeightedModuleForTargetDiv("side", false, none, 0));
                // A member who skips Open's ID gets Members, since Editors still needs the role.
                Assert.Equal(members, Cms.GetNextWeightedModuleForTargetDiv("side", true, none, open.ModuleID));
                // A guest with the editor role who skips Open gets Editors.
                Assert.Equal(editors, Cms.GetNextWeightedModuleForTargetDiv("side", false, new[] { "editor" }, open.ModuleID));
            }
            // No module targets "other".
            Assert.Null(Cms.GetNextWeightedModuleForTargetDiv("other", true, none, 0));
            Assert.Equal(3, Cms.ListWeightedContentModules().Count());
        }

        [Fact]
        public void RotationPicksInProportionToWeight()
        {
            Weighted("Heavy", 3);
            Weighted("Light", 1);
            Weighted("Never", 0);
            // Null roles are accepted. Weights 3, 1 and 0 give Heavy an expected 2000 × 3/4 = 1500
            // picks, and the range allows 200 either way.
            var picks = Enumerable.Range(0, 2000).Select(i => Cms.GetNextWeightedModuleForTargetDiv("side", false, null, 0).Title).ToList();
            Assert.DoesNotContain("Never", picks);
            Assert.InRange(picks.Count(title => title == "Heavy"), 1300, 1700);
        }

        [Fact]
        public void WeightedWidgetsAreFoundByZoneAndTargetDiv()
        {
            var inZone = new WeightedContentWidget { Zone = "footer", Weight = 1 };
            var inDiv = new WeightedContentWidget { TargetDiv = "side", Weight = 1 };
            Cms.CreateWidget(inZone);
            Cms.CreateWidget(inDiv);
            // This widget outweighs the others 1000 to 1 and matches both the zone and the div. It
            // is members-only, so a guest never gets it and the weight-1 widgets are the only
            // choices.
            Cms.CreateWidget(new WeightedContentWidget { Zone = "footer", TargetDiv = "side", Weight = 1000, OnlyForMembers = true });
            Assert.Equal(inZone, Cms.GetNextWeightedWidgetForZone("footer", false, null));
            Assert.Equal(inDiv, Cms.GetNextWeightedWidgetForTargetDiv("side", false, null));
        }
    }
}
