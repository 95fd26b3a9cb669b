/*
 * Hold flattened copies of entity fields for views and editors, so callers do not carry object
 * references such as Portal or ContentCategory. The repository fills DTOPage,
 * DTOContentPageForEditor, DTOSubCategory and DTOModule by copying the matching properties.
 */
using System;
using System.Collections.Generic;

namespace MvcCms.Data.Entities
{
    public class DTOPage
    {
        public int ContentPageID { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
        public string Body { get; set; }
    }

    public class DTOContentPageForEditor
    {
        public int ContentPageID { get; set; }
        public string Title { get; set; }
    }

    public class DTOSubCategory
    {
        public int CategoryID { get; set; }
        public string Title { get; set; }
        public string Path { get; set; }
    }

    public class DTOModule
    {
        public int ModuleID { get; set; }
        public string Title { get; set; }
    }

    public class DTOComment
    {
        public int CommentID { get; set; }
        /// <summary>
        /// Null marks a top-level comment, and a value gives the comment it answers.
        /// </summary>
        public int? ParentCommentID { get; set; }
        public string Body { get; set; }
        public DateTime AddedDate { get; set; }
        public string ElapsedTime { get; set; }
        public string AddedByAnonEmail { get; set; }
        public string AddedByAnonName { get; set; }
        public string Email { get; set; }
        public Guid? UserID { get; set; }
        public string UserName { get; set; }
        public Guid? AddedByID { get; set; }
        /// <summary>
        /// Nests a comment's replies so a caller can print one thread in a loop over the top-level
        /// items and their replies.
        /// </summary>
        public IEnumerable<DTOComment> Replies { get; set; }
    }
}
