/*
 * Adds helpers on IOpenYSApi. One gathers every camera across all pages. The others build a scope
 * either from explicit options or from the current options with a different domain and
 * credentials, resolving the scope factory from the API's ServiceProvider.
 */
using VelraTro.OpenYS.Options;
using VelraTro.OpenYS.Requests;
using VelraTro.OpenYS.Responses;
using VelraTro.OpenYS.Scope;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelraTro.OpenYS
{
    public static class IOpenYsApiExtensions
    {
        public static async Task<List<CameraListResponse>> AllCameraListAsync(this IOpenYSApi ysApi)
        {
            if (ysApi == null) throw new ArgumentNullException(nameof(ysApi));

            // The first page is fetched alone to learn the totals. With Total 25 and size 10,
            // TotalPage is 3, so pages 1 and 2 are then requested concurrently.
            int currentPage = 0;
            int pageSize = 10;
            var response = await ysApi.CameraListAsync(new PagingListRequest
            {
                PageStart = currentPage,
                PageSize = pageSize
            });
            // A TotalPage of 0 or 1 returns the first page's list unchanged.
            if (response.TotalPage <= 1)
            {
                return response.Data;
            }

            var cameras = new List<CameraListResponse>(response.Total);
            cameras.AddRange(response.Data);
            var tasks = new List<Task<PagingListResponse<CameraListResponse>>>(response.TotalPage - 1);
            for (currentPage = 1; currentPage < response.TotalPage; currentPage++)
            {
                tasks.Add(ysApi.CameraListAsync(new PagingListRequest
                {
                    PageStart = currentPage,
                    PageSize = pageSize
                }));
            }
            // WhenAll returns results in task-list order, so cameras are appended in page order.
            // Any failing page makes the whole call throw.
            var pagingList = await Task.WhenAll(tasks);
            foreach (var item in pagingList)
            {
                cameras.AddRange(item.Data);
            }

            return cameras;
        }

        public static IOpenYsScope CreateScope(this IOpenYSApi ysApi, YSOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));

            return ysApi.ServiceProvider.GetService<IOpenYsScopeFactory>().CreateScope(options);
        }

        public static IOpenYsScope CreateScope(this IOpenYSApi ysApi, string domain, string appKey, string appSecret)
        {
            var optionsMonitor = ysApi.ServiceProvider.GetService<IOptionsMonitor<YSOptions>>();
            // Starts from the monitor's current options and replaces only Domain, AppKey and
            // AppSecret.
            YSOptions options = new YSOptions(optionsMonitor.CurrentValue)
            {
                Domain = domain,
                AppKey = appKey,
                AppSecret = appSecret
            };

            return ysApi.ServiceProvider.GetService<IOpenYsScopeFactory>().CreateScope(options);
        }
    }
}
