/*
 * Builds base URIs for services that are reached by host name inside a container network, taking
 * only the scheme and port from the ZALVAVIA_SERVICE_URL environment variable. The variable is
 * parsed once, on first use of Ssl, Port or Get, into one lazily created shared instance. With no
 * variable set it falls back to plain HTTP on port 8080. Get then combines that scheme and port
 * with the given service name as the host.
 */
using System;
using System.Linq;

namespace Zalvavia.Api.Configuration
{
    public class ContainerServiceUrl
    {
        #region Static members

        public const string EnvironmentVariableName = "ZALVAVIA_SERVICE_URL";

        /// <summary>
        /// With Lazy's default thread-safe mode, CreateInstance runs only once; if it throws on a
        /// malformed setting, that same exception is thrown again on every later access instead of
        /// the value being re-read.
        /// </summary>
        private static Lazy<ContainerServiceUrl> _instance = new Lazy<ContainerServiceUrl>(CreateInstance);

        /// <summary>
        /// 使用 SSL 安全協定。若無法取得環境變數，預設為 false
        /// </summary>
        public static bool Ssl => _instance.Value._ssl;

        /// <summary>
        /// 設定連接埠。若無法取得環境變數，預設為 8080
        /// </summary>
        public static int Port => _instance.Value._port;

        /// <summary>
        /// 依服務名稱取得 URL。
        /// 此方法適用僅微服務容器內部存取一個服務。
        /// 例如：REQUEST-INFO service 只會存取 SECURITY service，那麼 http://security/ 即可取得對應服務
        /// </summary>
        public static Uri Get(string serviceName) => _instance.Value._Get(serviceName);

        /// <summary>
        /// 建立單例實體。
        /// 由於服務容器在啟動時，才會帶入環境變數，故採用 Lazy 延遲取得單例實體
        /// </summary>
        private static ContainerServiceUrl CreateInstance()
        {
            var setting = Environment.GetEnvironmentVariable(EnvironmentVariableName);

            if (string.IsNullOrEmpty(setting))
                return new ContainerServiceUrl();

            var split = setting.Split(Uri.SchemeDelimiter);
            if (split.Length != 2)
                throw new ArgumentException($"Invalid format for '{EnvironmentVariableName}'.");

            // Any scheme other than https, compared case-insensitively, is treated as non-SSL.
            var ssl = split[0].Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase);
            // The host and any path after the first '/' are discarded, and only a port segment is
            // kept, so "security:8443/api" yields port 8443.
            var hostAndPort = split[1].Split('/').First().Split(':');
            if (hostAndPort.Length > 2)
                throw new ArgumentException($"Invalid format for '{EnvironmentVariableName}'.");
            else if (hostAndPort.Length == 2)
            {
                int portNo;
                if (!int.TryParse(hostAndPort[1], out portNo))
                    throw new ArgumentException($"Invalid format for '{EnvironmentVariableName}'.");
                else
                    return new ContainerServiceUrl(ssl: ssl, port: portNo);
            }
            else
                return new ContainerServiceUrl(ssl: ssl, port: 0);
        }

        #endregion

        private bool _ssl;
        private int _port;

        /// <summary>
        /// 建構函數-預設為不啟用 SSL，採用 port 8080
        /// </summary>
        private ContainerServiceUrl()
        {
            _ssl = false;
            _port = 8080;
        }

        /// <summary>
        /// 建構函數-採用 SSL 安全協定
        /// </summary>
        /// <param name="ssl">true 表示啟用 SSL 安全協定；false 則未啟用</param>
        /// <param name="port">設定連接埠，若未指定則在 SSL 時採用 port 443；非 SSL 則是 port 80</param>
        private ContainerServiceUrl(bool ssl, int port = 0)
        {
            _ssl = ssl;
            _port = (port > 0)
                ? port :
                (ssl) ? 443 : 80;
        }

        /// <summary>
        /// 依服務名稱取得 URL，要配合 <see cref="_instance"/> 的設定
        /// </summary>
        private Uri _Get(string serviceName)
        {
            var builder = new UriBuilder
            {
                Scheme = _ssl ? Uri.UriSchemeHttps : Uri.UriSchemeHttp,
                Host = serviceName,
            };
            if (_port > 0)
                builder.Port = _port;

            return builder.Uri;
        }
    }

}
