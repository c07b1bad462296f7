namespace VelraTro.OpenYS.Requests
{
    public class PagingListRequest
    {
        /// <summary>
        /// 分页起始页 取值从0开始
        /// </summary>
        public int PageStart { get; set; } = 0;

        /// <summary>
        /// 分页大小
        /// </summary>
        public int PageSize { get; set; } = 10;
    }
}
