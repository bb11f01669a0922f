using System;

namespace DFPBridge
{
    /// <summary>
    /// Points a service URL at SERVICE_BASE_URL (e.g. http://127.0.0.1:5080) where it is set: the
    /// URL keeps its path and query and takes that base instead of its scheme and host.
    /// </summary>
    public static class ServiceUrl
    {
        public static string Of(string url)
        {
            string baseUrl = Environment.GetEnvironmentVariable("SERVICE_BASE_URL");
            if (string.IsNullOrEmpty(baseUrl))
            {
                return url;
            }
            return baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }
    }
}
