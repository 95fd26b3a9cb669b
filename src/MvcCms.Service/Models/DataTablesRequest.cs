/*
 * Holds the search text and per-column searchable flags sent with a DataTables request.
 */
using System.Collections.Generic;

namespace MvcCms.Service.Models
{
    public class DataTablesRequest
    {
        public string sSearch { get; set; }
        public string sSingleSearchField { get; set; }
        public int iColumns { get; set; }
        public List<bool> bSearchable { get; set; }
    }
}
