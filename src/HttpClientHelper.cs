/*
 * Wraps HttpClient in blocking GET, POST and PUT calls that return the response body as a string.
 * Each call creates and disposes its own HttpClient, starts the async request, and blocks on Wait
 * before reading Result. The overloads without a status code return null for any non-success
 * response. The overloads with an out statusCode return the body whatever the status and report
 * the status name. The generic overloads call the plain string overloads and deserialize with
 * Newtonsoft.Json, returning null when the body is null or empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Net.Http;

namespace PDFConvert.Common
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly; every member is
    /// static and the class keeps no state between calls.
    /// </summary>
    class HttpClientHelper
    {
        /// <summary>
        /// HttpClientGet
        /// </summary>
        /// <param name="url">{"id":"1"}</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWebAPI(string url)
        {
            // A new HttpClient is built for each call and disposed when the using block ends, so
            // no headers, cookies or timeout settings carry over from one call to the next.
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> response = httpClient.GetAsync(url);
                // Wait blocks the calling thread until the request completes. A DNS, connection or
                // timeout failure surfaces as an AggregateException thrown from Wait, not as a
                // null return.
                response.Wait();
                // Success means a 2xx status. For example, a 404 takes the else branch and returns
                // null, and the error response body is never read.
                if (response.Result.IsSuccessStatusCode)//这里的IsSuccessStatusCode即为请求是否成功
                {
                    Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                    strResult.Wait();
                    return strResult.Result;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Unlike the overload above, this one reads and returns the body for every status. A 500
        /// still yields its body, and statusCode holds the HttpStatusCode name such as
        /// "InternalServerError", or the number when the code has no enum name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetWebAPI(string url, out string statusCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                Task<HttpResponseMessage> response = httpClient.GetAsync(url);
                response.Wait();

                statusCode = response.Result.StatusCode.ToString();
                Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                strResult.Wait();
                return strResult.Result;

            }
        }
        /// <summary>
        /// GetWebAPI<T>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T GetWebAPI<T>(string url) where T : class,new()
        {
            string str = GetWebAPI(url);
            // A null body from a failed request and an empty 2xx body both end here as null, so
            // callers cannot tell the two apart.
            if (string.IsNullOrEmpty(str))
                return null;
            return JsonConvert.DeserializeObject<T>(str);//不为空调用JsonConvert类，为空返回null值
        }

        /// <summary>
        /// PostWebAPI
        /// </summary>
        /// <param name="url">APIurl</param>
        /// <param name="postData">请求参数</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PostWebAPI(string url, string postData)
        {
            // postData is sent unchanged as application/json in UTF-8, since nothing is serialized
            // here; a null postData makes the StringContent constructor throw
            // ArgumentNullException.
            using (HttpClient httpClient = new HttpClient())
            {
                //HttpContent实例将请求对象序列化。
                StringContent postHttpContent = new StringContent(postData, UTF8Encoding.UTF8, "application/json");
                Task<HttpResponseMessage> response = httpClient.PostAsync(url, postHttpContent);
                response.Wait();
                // A non-success status returns null without reading the response body.
                if (response.Result.IsSuccessStatusCode)
                {
                    Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                    strResult.Wait();
                    return strResult.Result;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Same request as the POST above, but the body is returned for every status and the status
        /// name goes out through statusCode.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PostWebAPI(string url, string postData, out string statusCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                //HttpContent实例将请求对象序列化。
                StringContent postHttpContent = new StringContent(postData, UTF8Encoding.UTF8, "application/json");
                Task<HttpResponseMessage> response = httpClient.PostAsync(url, postHttpContent);
                response.Wait();

                statusCode = response.Result.StatusCode.ToString();
                Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                strResult.Wait();
                return strResult.Result;

            }
        }


        /// <summary>
        /// Sends the dictionary as an HTML form body instead of JSON. Like the other statusCode
        /// overloads, it returns the body whatever the status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PostFormWebAPI(string url, Dictionary<string, string> postData, out string statusCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {

                // paramStr starts empty so the first pair is written without a leading '&'. A null
                // dictionary throws in the foreach.
                string paramStr = string.Empty;
                // Pairs are joined in dictionary enumeration order, for example {a:1, b:2} becomes
                // "a=1&b=2". Keys and values are URL-encoded, so an '&' or '=' inside a value
                // stays in it.
                foreach (var p in postData)
                {
                    paramStr = paramStr == string.Empty ?
                         string.Concat(WebUtility.UrlEncode(p.Key), "=", WebUtility.UrlEncode(p.Value)) :
                         string.Concat(paramStr, "&", WebUtility.UrlEncode(p.Key), "=", WebUtility.UrlEncode(p.Value));
                }
                // An empty dictionary leaves paramStr empty, so the request carries an empty form
                // body.
                StringContent postHttpContent = new StringContent(paramStr, Encoding.UTF8, "application/x-www-form-urlencoded");

                Task<HttpResponseMessage> response = httpClient.PostAsync(url, postHttpContent);
                response.Wait();


                statusCode = response.Result.StatusCode.ToString();
                Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                strResult.Wait();
                return strResult.Result;

            }
        }

        /// <summary>
        /// PostWebAPI
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T PostWebAPI<T>(string url, string postData) where T : class,new()
        {
            // Only a successful, non-empty body is deserialized. Malformed JSON throws from
            // JsonConvert instead of returning null.
            string str = PostWebAPI(url, postData);
            if (string.IsNullOrEmpty(str))
                return null;
            return JsonConvert.DeserializeObject<T>(str);//将str反序列化为指定T类型，如果字符串为空则返回null值
        }
        /// <summary>
        /// PutWebAPI
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PutWebAPI(string url, string putData)
        {
            // Same flow as the status-less PostWebAPI, but sent with the PUT method: a JSON body,
            // and null on any non-success status.
            using (HttpClient httpClient = new HttpClient())
            {
                //HttpContent实例将请求对象序列化。
                StringContent postHttpContent = new StringContent(putData, UTF8Encoding.UTF8, "application/json");
                Task<HttpResponseMessage> response = httpClient.PutAsync(url, postHttpContent);
                response.Wait();
                if (response.Result.IsSuccessStatusCode)
                {
                    Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                    strResult.Wait();
                    return strResult.Result;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// PUT counterpart of the POST statusCode overload: the body is returned for every status,
        /// and statusCode carries the enum name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string PutWebAPI(string url, string putData,out string statusCode)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                //HttpContent实例将请求对象序列化。
                StringContent postHttpContent = new StringContent(putData, UTF8Encoding.UTF8, "application/json");
                Task<HttpResponseMessage> response = httpClient.PutAsync(url, postHttpContent);
                response.Wait();

                statusCode = response.Result.StatusCode.ToString();
                Task<string> strResult = response.Result.Content.ReadAsStringAsync();
                strResult.Wait();
                return strResult.Result;
                
            }
        }
        /// <summary>
        /// Built on the status-less PutWebAPI, so a failed PUT or an empty body gives null rather
        /// than a deserialized T.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static T PutWebAPI<T>(string url, string putData) where T : class,new()
        {
            string str = PutWebAPI(url, putData);
            if (string.IsNullOrEmpty(str))
                return null;
            return JsonConvert.DeserializeObject<T>(str);
        }


    }
}
