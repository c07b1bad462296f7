/*
 * Immutable page of results with the server's total count, page index and page size.
 */
using System;
using System.Collections.Generic;

namespace VelraTro.OpenYS.Responses
{
    public class PagingListResponse<T>
    {
        public PagingListResponse(int total, int page, int size, List<T> data)
        {
            Total = total;
            Page = page;
            Size = size;
            Data = data;
        }

        public int Total { get; }

        public int Page { get; }

        public int Size { get; }

        /// <summary>
        /// Rounds up, e.g. Total 25 and Size 10 give 2.5, so 3.
        /// </summary>
        public int TotalPage => (int)Math.Ceiling(Total / (Size * 1D));

        public List<T> Data { get; }
    }
}
