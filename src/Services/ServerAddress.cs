using System;

namespace LordeVio.Services
{
    /// <summary>
    /// The fixed server addresses in the code stay the defaults. When the environment variable
    /// LORDEVIO_SERVER_URL is set (for example http://127.0.0.1:5080), its scheme and host replace
    /// theirs and the path and query are kept, so a run or test talks to a server on this machine.
    /// </summary>
    public static class ServerAddress
    {
        public const string EnvironmentVariable = "LORDEVIO_SERVER_URL";

        public static string Resolve(string url)
        {
            var setting = Environment.GetEnvironmentVariable(EnvironmentVariable);
            if (string.IsNullOrWhiteSpace(setting) || !Uri.TryCreate(setting.Trim(), UriKind.Absolute, out var server))
                return url;

            // Everything from the first '/' after "scheme://host" on is the path (and query).
            int hostStart = url.IndexOf("://", StringComparison.Ordinal);
            int pathStart = hostStart < 0 ? -1 : url.IndexOf('/', hostStart + 3);
            string pathAndQuery = pathStart < 0 ? string.Empty : url.Substring(pathStart);
            return server.GetLeftPart(UriPartial.Authority) + pathAndQuery;
        }
    }
}
