/*
 * Checks how SearchForDataTables filters a two-row queryable. Each case builds a DataTablesRequest
 * over five named columns and compares the names of the rows kept. Text should match by each
 * column's type, across every searchable column for "All" or in one named field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvcCms.Service.Code.DataTables;
using MvcCms.Service.Models;
using Xunit;

namespace MvcCms.Service.Tests
{
    public class SearchTests
    {
        public class Row
        {
            public int Number { get; set; }
            public decimal Price { get; set; }
            public DateTime Day { get; set; }
            public string Name { get; set; }
            public bool Active { get; set; }
        }

        private static string[] Search(string text, string field, bool nameSearchable = true)
        {
            // The rows differ in every column, so each search text singles out one row. The first
            // Day is at 18:00, yet "2026-03-01" must still match it.
            var rows = new[]
            {
                new Row { Number = 7, Price = 1.5m, Day = new DateTime(2026, 3, 1, 18, 0, 0), Name = "apple pie", Active = true },
                new Row { Number = 8, Price = 2.5m, Day = new DateTime(2026, 3, 2), Name = "banana", Active = false }
            };
            // bSearchable lines up with the column names by position; only the fourth entry, Name,
            // can be switched off.
            var request = new DataTablesRequest { sSearch = text, sSingleSearchField = field, iColumns = 5, bSearchable = new List<bool> { true, true, true, nameSearchable, true } };
            var found = rows.AsQueryable().SearchForDataTables(request, new[] { "Number", "Price", "Day", "Name", "Active" });
            return found.Cast<Row>().Select(row => row.Name).ToArray();
        }

        [Theory]
        [InlineData("7", "apple pie")]
        [InlineData("2.5", "banana")]
        [InlineData("2026-03-01", "apple pie")]
        [InlineData("nan", "banana")]
        [InlineData("false", "banana")]
        [InlineData("true", "apple pie")]
        public void EverySearchableColumnIsSearchedByItsType(string text, string expected)
        {
            Assert.Equal(new[] { expected }, Search(text, "All"));
        }

        [Theory]
        [InlineData("8", "Number", "banana")]
        [InlineData("1.5", "Price", "apple pie")]
        [InlineData("2026-03-02", "Day", "banana")]
        [InlineData("pie", "Name", "apple pie")]
        [InlineData("false", "Active", "banana")]
        public void OneNamedFieldIsSearchedByItsType(string text, string field, string expected)
        {
            Assert.Equal(new[] { expected }, Search(text, field));
        }

        [Fact]
        public void TextThatDoesNotParseOrAColumnNotSearchableIsSkipped()
        {
            // "pie" does not parse as a Number, so that filter is skipped and both rows remain.
            Assert.Equal(2, Search("pie", "Number").Length);
            // With Name off, no other column holds "pie", so nothing is kept.
            Assert.Empty(Search("pie", "All", nameSearchable: false));
        }
    }
}
