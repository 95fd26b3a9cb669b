/*
 * Narrows a queryable to the rows that match the single search text of a DataTables request,
 * either across every searchable column at once or in one named column. The column's runtime type,
 * read through the DynamicLINQ helpers, decides how the text is parsed and compared. In the "All"
 * mode, per-column predicates are OR-ed into one LinqKit expression and applied with a single
 * Where. In the single-field mode, one typed DynamicWhere is applied straight to the query.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using MvcCms.Service.Models;
using MvcCms.Data.DynamicLINQ;
using LinqKit;

namespace MvcCms.Service.Code.DataTables
{
    /// <summary>
    /// Holds one extension method and no state, so calls can run concurrently as long as each gets
    /// its own request object.
    /// </summary>
    public static class DataTablesSearch
    {   
        /// <summary>
        /// Returns the non-generic IQueryable even when no filter is added; columnNames must line
        /// up index for index with the request's bSearchable flags.
        /// </summary>
        public static IQueryable SearchForDataTables<T>(this IQueryable<T> query, DataTablesRequest dataTablesRequest, string[] columnNames)
        {
            // A null or empty search text skips all filtering and returns the query unchanged.
            if (!String.IsNullOrEmpty(dataTablesRequest.sSearch))
            {
                // Starting from a constant false means OR-ing adds matches one column at a time;
                // if no column yields a predicate, the final Where keeps no rows.
                Expression<Func<T, bool>> whereClauseForMultipleSearch = PredicateBuilder.False<T>();

                if (dataTablesRequest.sSingleSearchField == "All")
                {
                    Expression<Func<T, bool>> whereClauseForColumnX = null;

                    // Reads bSearchable[i] and columnNames[i] for every i below iColumns, so both
                    // arrays need at least iColumns entries or an IndexOutOfRangeException is
                    // thrown.
                    for (int i = 0; i < dataTablesRequest.iColumns; i++)
                    {
                        if (dataTablesRequest.bSearchable[i])
                        {
                            string columnName = columnNames[i];

                            // The column's CLR type picks the branch; types other than int,
                            // decimal, DateTime, string and bool build no new predicate.
                            Type t = query.DynamicType(z => z[columnName]);
                            if (t == typeof(int))
                            {
                                try
                                {
                                    // int.Parse and decimal.Parse use the current culture; text
                                    // that does not parse is caught and left without a new
                                    // predicate for this column.
                                    int intToSearchFor = int.Parse(dataTablesRequest.sSearch);
                                    whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => z[columnName] == intToSearchFor);
                                }
                                catch
                                {
                                }
                            }
                            else if (t == typeof(decimal))
                            {
                                try
                                {
                                    decimal decimalToSearchFor = decimal.Parse(dataTablesRequest.sSearch);
                                    whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => z[columnName] == decimalToSearchFor);
                                }
                                catch
                                {
                                }
                            }
                            else if (t == typeof(DateTime))
                            {
                                try
                                {
                                    DateTime dateToSearchFor = DateTime.Parse(dataTablesRequest.sSearch);
                                    // Matches the whole calendar day: a search for 14:00 on some
                                    // day becomes the half-open range from that day's midnight up
                                    // to, but not including, the next midnight.
                                    DateTime dayAfter = dateToSearchFor.AddDays(1);

                                    whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => z[columnName] >= dateToSearchFor.Date && z[columnName] < dayAfter.Date);
                                }
                                catch
                                {
                                }
                            }
                            else if (t == typeof(string))
                            {
                                // Strings use a substring match, so the text "ab" matches "cab"
                                // and "abc".
                                whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => z[columnName].Contains(dataTablesRequest.sSearch));
                            }
                            else if (t == typeof(bool))
                            {
                                try
                                {
                                    // bool.Parse accepts only "true" or "false", ignoring case and
                                    // surrounding white space; any other text throws and is
                                    // swallowed.
                                    bool boolToSearchFor = bool.Parse(dataTablesRequest.sSearch);

                                    if (boolToSearchFor) //search is "true"
                                    {
                                        whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => z[columnName]);
                                    }
                                    else //Search is "false"
                                    {
                                        whereClauseForColumnX = query.DynamicWhereForPredicateBuilder(z => !z[columnName]);
                                    }
                                }
                                catch
                                {
                                }
                            }

                            // whereClauseForColumnX is declared outside the loop, so it still
                            // holds whatever it was last given when this check runs.
                            if (whereClauseForColumnX != null)
                            {
                                whereClauseForMultipleSearch = PredicateBuilder.Or(whereClauseForMultipleSearch, whereClauseForColumnX);
                            }
                        }
                    }

                    // One Where over the combined OR keeps a row if any searchable column matches.
                    query = query.Where(whereClauseForMultipleSearch);
                }
                else if (!String.IsNullOrEmpty(dataTablesRequest.sSingleSearchField))
                {
                    // The named column is used as given and is not checked against columnNames or
                    // bSearchable.
                    string columnName = dataTablesRequest.sSingleSearchField;
                    Type t = query.DynamicType(z => z[columnName]);

                    // Unlike the "All" mode, a failed parse here leaves the query unfiltered, so
                    // every row is returned.
                    if (t == typeof(int))
                    {
                        try
                        {
                            int intToSearchFor = int.Parse(dataTablesRequest.sSearch);
                            query = query.DynamicWhere(z => z[columnName] == intToSearchFor);
                        }
                        catch
                        {
                        }
                    }
                    else if (t == typeof(decimal))
                    {
                        try
                        {
                            decimal decimalToSearchFor = decimal.Parse(dataTablesRequest.sSearch);
                            query = query.DynamicWhere(z => z[columnName] == decimalToSearchFor);
                        }
                        catch
                        {
                        }
                    }
                    else if (t == typeof(DateTime))
                    {
                        try
                        {
                            DateTime dateToSearchFor = DateTime.Parse(dataTablesRequest.sSearch);
                            DateTime dayAfter = dateToSearchFor.AddDays(1);

                            // Uses the same whole-day half-open range as the "All" mode.
                            query = query.DynamicWhere(z => z[columnName] >= dateToSearchFor.Date && z[columnName] < dayAfter.Date);
                        }
                        catch
                        {
                        }
                    }
                    else if (t == typeof(string))
                    {
                        query = query.DynamicWhere(z => z[columnName].Contains(dataTablesRequest.sSearch));
                    }
                    else if (t == typeof(bool))
                    {
                        try
                        {
                            bool boolToSearchFor = bool.Parse(dataTablesRequest.sSearch);

                            if (boolToSearchFor) //search is "true"
                            {
                                query = query.DynamicWhere(z => z[columnName]);
                            }
                            else //Search is "false"
                            {
                                query = query.DynamicWhere(z => !z[columnName]);
                            }
                        }
                        catch
                        {
                        }
                    }
                      
                }
            }
            // If sSingleSearchField is null or empty and is not "All", the search text has no
            // effect.
            return query;
        }
    }
}
