/*
 * Client of a JSON web API. QueryZones and QuerySuggest each put their arguments, together with
 * the version given to the constructor, into an anonymous object and pass it to Query. Query POSTs
 * that object to apiUrl plus the path and parses the answer inside Task.Run. As a result, callback
 * or fail runs on a pool thread, not on the thread that asked, and a caller that touches the UI
 * must marshal back to it. ResponseZones and ResponseSuggest are the shapes the answers are parsed
 * into; the two EventArgs classes carry the same data as event arguments.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace JX3NetAssist
{
    public class ResponseZones
    {
        public class ZoneInfo
        {
            public string name;
            public List<string> ips;
        }

        public string upgrade;
        public List<ZoneInfo> zones;
    }

    public class ResponseSuggest
    {
        public string suggest;
    }

    public class ZoneNeedUpdateEventArgs : EventArgs
    {
        public string upgrade;
        public List<string> zones;

        public ZoneNeedUpdateEventArgs(string upgrade, List<string> zones)
        {
            this.upgrade = upgrade;
            this.zones = zones;
        }
    }

    public class SuggestNeedUpdateEventArgs : EventArgs
    {
        public string suggest;

        public SuggestNeedUpdateEventArgs(string suggest)
        {
            this.suggest = suggest;
        }
    }

    /// <summary>
    /// The web API at the appSetting ApiUrl. Each query runs on a background thread and POSTs JSON;
    /// the answer goes to callback, any failure to fail with a message for the user.
    /// </summary>
    public class EvririxAPI
    {
        /// <summary>
        /// This is read once, when the class is first used. The path is appended with no separator,
        /// so a setting ending in "/api/" produces "/api/zones".
        /// </summary>
        private static readonly string apiUrl = ConfigurationManager.AppSettings["ApiUrl"];

        private string version;

        public EvririxAPI(string version)
        {
            this.version = version;
        }

        public void QueryZones(Action<ResponseZones> callback, Action<string> fail, string uuid)
        {
            // The member names of the anonymous object become the JSON keys, here "version" and
            // "uuid".
            Query("zones", new { version, uuid }, callback, fail);
        }

        public void QuerySuggest(Action<ResponseSuggest> callback, Action<string> fail, string uuid, string account,
            string zone, long span, List<List<string>> stats, List<int> lags)
        {
            // span, stats and lags are sent as a number, an array of string arrays and an array of
            // numbers under those names.
            Query("suggest", new { version, uuid, account, zone, span, stats, lags }, callback, fail);
        }

        private void Query<T>(string path, object request, Action<T> callback, Action<string> fail) where T : class
        {
            Task.Run(() =>
            {
                T response;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        // UploadString with a body sends a POST. A non-success status throws
                        // WebException, and broken JSON throws as well; both end up in fail. An
                        // empty body deserializes to null and also leads to fail.
                        response = JsonConvert.DeserializeObject<T>(client.UploadString(apiUrl + path, JsonConvert.SerializeObject(request)));
                    }
                }
                catch (Exception)
                {
                    response = null;
                }
                if (response == null)
                {
                    fail("网络异常：连接服务器失败，请稍后重试。");
                    return;
                }
                // callback runs outside the try block, so an exception thrown by callback is not
                // caught here and does not lead to fail.
                callback(response);
            });
        }
    }
}
