/*
 * Declares GET and POST response builders alongside a fixed user-agent string, but both builders
 * return null without sending anything. The only method that computes a result is the certificate
 * check, which accepts a server certificate just when no SSL policy error was reported.
 */
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;

namespace PDFConvert.Common
{
    public class HttpWebResponseUtility
    {
        private static readonly string DefaultUserAgent = "Mozilla/4.0+(compatible;+MSIE+6.0;+Windows+NT+5.1;+SV1)";
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpWebResponse CreateGetHttpResponse(string url, int? timeout, string userAgent, CookieCollection cookies)
        {
            return null;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HttpWebResponse CreatePostHttpResponse(string url, IDictionary<string, string> parameters, int? timeout, string userAgent, Encoding requestEncoding, CookieCollection cookies)
        {
            return null;
        }

        /// <summary>  
        /// 验证证书  
        /// </summary>  
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
