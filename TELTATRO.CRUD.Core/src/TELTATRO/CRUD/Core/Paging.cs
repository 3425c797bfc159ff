/*
 * Holds one page of results together with the total record count across all pages; Empty gives no
 * rows and a zero total.
 */
using System.Collections.Generic;

namespace TELTATRO.CRUD.Core
{
    public class Paging<T>
    {

        public IEnumerable<T> Data { get; }
        public long TotalRecords { get; }

        public Paging(IEnumerable<T> data, long totalRecords)
        {
            Data = data;
            TotalRecords = totalRecords;
        }

        public static Paging<T> Empty()
        {
            return new Paging<T>(new T[]{}, 0);
        }
    }
}
