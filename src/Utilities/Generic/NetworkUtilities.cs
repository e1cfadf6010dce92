using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;

namespace Lorsalia.Utilities.Generic
{
    public static class NetworkUtilities
    {
        /// <summary>
        /// Sends the request and returns the response body. An HTTP error status, a failed
        /// connection or a timeout throws (HttpRequestException or TaskCanceledException).
        /// </summary>
        public static string RequestSync(string url, string method, CookieContainer cookies, string content, string contentType)
        {
            using (var handler = new HttpClientHandler { CookieContainer = cookies ?? new CookieContainer() })
            using (var client = new HttpClient(handler))
            using (var request = new HttpRequestMessage(new HttpMethod(method), url))
            {
                if (content != null)
                {
                    request.Content = new StringContent(content, Encoding.UTF8, contentType);
                }
                using (HttpResponseMessage response = client.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                    using (var reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// GETs the url and returns the response body; errors throw as in RequestSync.
        /// </summary>
        public static string DownloadSync(string url)
        {
            return RequestSync(url, "GET", null, null, null);
        }

        public static string DnsGetHostName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        /// This machine's host name followed by its DNS domain, when it has one.
        /// </summary>
        public static string LocalhostDomainQualifiedName()
        {
            var properties = IPGlobalProperties.GetIPGlobalProperties();
            return string.IsNullOrEmpty(properties.DomainName) || properties.DomainName == "(none)"
                ? properties.HostName
                : properties.HostName + "." + properties.DomainName;
        }
    }
}
