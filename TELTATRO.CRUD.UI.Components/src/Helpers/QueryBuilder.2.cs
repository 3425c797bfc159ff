/*
 * Assembles a query string from clauses stored by chained setter methods. Each setter checks its
 * argument, overwrites one private field and returns the same builder. Build joins the stored
 * clauses in a fixed order (select, from, where, orderby, pagination), putting a dash before each,
 * no matter what order the setters were called in. Pagination is allowed only if an orderby clause
 * was also set, and that is checked at build time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TELTATRO.CRUD.UI.Components.Model;

namespace TELTATRO.CRUD.UI.Components.Helpers
{
    public class QueryBuilder
    {
        private string _selectPart;
        private string _wherePart;
        private string _fromPart;
        private string _paginationPart;
        private string _orderByPart;

        public QueryBuilder Select(string select)
        {
            if (string.IsNullOrEmpty(select))
                throw new ArgumentException($"'{nameof(select)}' cannot be null or empty.", nameof(select));

            // Calling Select again replaces the earlier clause instead of adding to it, and every
            // other setter works the same way.
            _selectPart = $"select {select}";
            return this;
        }

        public QueryBuilder FromTable(string table)
        {
            if (string.IsNullOrEmpty(table))
                throw new ArgumentException($"'{nameof(table)}' cannot be null or empty.", nameof(table));

            _fromPart = $"from {table}";
            return this;
        }

        public QueryBuilder Where(string where)
        {
            if (string.IsNullOrEmpty(where))
                throw new ArgumentException($"'{nameof(where)}' cannot be null or empty.",
                    nameof(where));

            _wherePart = $"where {where}";
            return this;
        }

        public QueryBuilder OrderBy(string[] columns, OrderDirection orderDirection)
        {
            if (columns is null || !columns.Any())
            {
                throw new ArgumentException($"'{nameof(columns)}' cannot be null or empty.", nameof(columns));
            }

            // One direction applies to all columns: ["Name","Id"] gives "orderby Name,Id "
            // followed by the lowercased enum name.
            _orderByPart = $"orderby {string.Join(",", columns)} {orderDirection.ToString().ToLower()}";
            return this;
        }
        public QueryBuilder OrderBy(IEnumerable<(string Column, OrderDirection Direction)> columns)
        {
            // The sequence is materialized once so that the emptiness check and the join do not
            // enumerate it twice; a null source yields null and fails the check.
            var columnsList = columns?.ToList();

            if (columnsList is null || !columnsList.Any())
            {
                throw new ArgumentException($"'{nameof(columns)}' cannot be null or empty.", nameof(columns));
            }

            // Each column carries its own direction, so two entries give "orderby ColA dir,ColB
            // dir".
            _orderByPart = $"orderby {string.Join(",", columnsList.Select(c => $"{c.Column} {c.Direction.ToString().ToLower()}"))}";
            return this;
        }

        public QueryBuilder Paginate(int skip, int take)
        {
            if (take < 1)
            {
                throw new ArgumentOutOfRangeException($"{nameof(take)} cannot be negative or zero");
            }

            if (skip < 0)
            {
                throw new ArgumentOutOfRangeException($"{nameof(skip)} cannot be negative");
            }

            // skip 20 and take 10 give "offset 20 -fetch 10", and Build puts one more dash in
            // front of that.
            _paginationPart = $"offset {skip} -fetch {take}";
            return this;
        }

        public string Build()
        {
            var sb = new StringBuilder();
            // Select and from are appended without a check; if either setter was never called,
            // only its dash appears.
            sb.Append($"-{_selectPart} -{_fromPart}");

            if (!string.IsNullOrEmpty(_wherePart))
            {
                sb.Append($" -{_wherePart}");
            }

            if (!string.IsNullOrEmpty(_orderByPart))
            {
                sb.Append($" -{_orderByPart}");
            }

            if (!string.IsNullOrEmpty(_paginationPart))
            {
                // This is the only place the rule is checked, so Paginate may be called before
                // OrderBy.
                if (string.IsNullOrEmpty(_orderByPart))
                {
                    throw new InvalidOperationException("Pagination requires orderby.  Check InitialSortColumns in the grid configuration.");
                }
                sb.Append($" -{_paginationPart}");
            }


            // For example, Select("a").FromTable("t").Where("x=1") builds "-select a -from t
            // -where x=1".
            return sb.ToString();
        }

        public static string GetSafeSqlColumnName(string name)
        {
            return name;
        }
    }
}
