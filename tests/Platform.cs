using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.DependencyInjection;

namespace VelraTro.OpenYS.Tests
{
    /// <summary>
    /// The "ys_backchannel" client's primary handler in tests: it records each form that was sent
    /// and answers with what <see cref="Answer"/> gives, or, where that is null, a new token valid
    /// for a day on the token path and an empty success elsewhere.
    /// </summary>
    public class Platform : HttpMessageHandler
    {
        public const string TokenPath = "/api/lapp/token/get";

        public Func<string, NameValueCollection, string> Answer { get; set; }

        public List<(Uri Uri, NameValueCollection Form)> Requests { get; } = new List<(Uri, NameValueCollection)>();

        public List<NameValueCollection> FormsTo(string path) => Requests.Where(r => r.Uri.AbsolutePath == path).Select(r => r.Form).ToList();

        public static string Ok(string data) => $"{{\"code\":\"200\",\"msg\":\"ok\",\"data\":{data}}}";

        public static string Fail(string code) => $"{{\"code\":\"{code}\",\"msg\":\"failed {code}\"}}";

        public static string Token(string value, DateTimeOffset expireTime) => Ok($"{{\"accessToken\":\"{value}\",\"expireTime\":{expireTime.ToUnixTimeMilliseconds()}}}");

        /// <summary>
        /// A container as a caller registers the library, against domain http://ys.test.
        /// </summary>
        public ServiceProvider CreateServices()
        {
            var services = new ServiceCollection();
            services.AddOpenYS(options =>
            {
                options.Domain = "http://ys.test";
                options.AppKey = "key";
                options.AppSecret = "secret";
            }).ConfigurePrimaryHttpMessageHandler(() => this);
            return services.BuildServiceProvider();
        }

        public IOpenYSApi CreateApi() => CreateServices().GetRequiredService<IOpenYSApi>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri.AbsolutePath;
            var form = HttpUtility.ParseQueryString(await request.Content.ReadAsStringAsync(cancellationToken));
            string json;
            lock (Requests)
            {
                Requests.Add((request.RequestUri, form));
                json = Answer?.Invoke(path, form)
                    ?? (path == TokenPath ? Token($"token-{FormsTo(TokenPath).Count}", DateTimeOffset.UtcNow.AddDays(1)) : Ok("null"));
            }

            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json) };
        }
    }
}
