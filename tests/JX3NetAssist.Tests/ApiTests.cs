/*
 * Runs EvririxAPI against the in-process server that EvririxServer.Program.Start opens at the same
 * ApiUrl, and once more with nothing listening. Ask turns the callback pair into one blocking
 * result, so the assertions can inspect whichever side answered.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace JX3NetAssist.Tests
{
    public class ApiTests
    {
        private const string uuid = "0123456789abcdef0123456789abcdef";

        // the response handed to callback, or the message handed to fail
        private static object Ask<T>(Action<Action<T>, Action<string>> query)
        {
            TaskCompletionSource<object> answer = new TaskCompletionSource<object>();
            // Both lambdas complete the same TaskCompletionSource, so success and failure differ
            // only in the type of the result. This works because Query calls exactly one of
            // callback and fail.
            query(response => answer.SetResult(response), message => answer.SetResult(message));
            // The test thread waits at most ten seconds, so a missing answer fails the assert
            // instead of hanging the test.
            Assert.True(answer.Task.Wait(10000));
            return answer.Task.Result;
        }

        // UpdateZones and UploadAndUpdateGraph against the API server stand-in.
        [Fact]
        public void ZonesAndSuggestComeFromTheServer()
        {
            // Start reads zones.json from the test's own base directory, so the zone names and
            // addresses asserted below are that file's contents.
            HttpListener server = EvririxServer.Program.Start(ConfigurationManager.AppSettings["ApiUrl"]);
            try
            {
                EvririxAPI api = new EvririxAPI("1.0.0.0");
                ResponseZones zones = (ResponseZones)Ask<ResponseZones>((ok, fail) => api.QueryZones(ok, fail, uuid));
                Assert.Null(zones.upgrade);
                Assert.Equal(new[] { "电信一区", "电信二区", "双线一区" }, zones.zones.ConvertAll(zone => zone.name));
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, zones.zones[0].ips);

                ResponseZones older = (ResponseZones)Ask<ResponseZones>((ok, fail) => new EvririxAPI("0.9").QueryZones(ok, fail, uuid));
                Assert.StartsWith("<FlowDocument", older.upgrade);
                Assert.Equal(3, older.zones.Count);

                List<List<string>> stats = new List<List<string>> { new List<string> {
                    "127.0.0.1\t60\t20\t180", "192.168.1.1\t60\t0\t2", "\t60\t100\t0", "198.51.100.3\t60\t18\t170" } };
                ResponseSuggest suggest = (ResponseSuggest)Ask<ResponseSuggest>((ok, fail) =>
                    api.QuerySuggest(ok, fail, uuid, "alice_01", "电信一区", 60000, stats, new List<int> { 180 }));
                Assert.Contains("198.51.100.3", suggest.suggest);
                Assert.DoesNotContain("192.168.1.1", suggest.suggest);
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void WithoutTheServerFailIsCalled()
        {
            // Nothing listens at ApiUrl here, so the WebException is turned into the fail message,
            // which is a string.
            object answer = Ask<ResponseZones>((ok, fail) => new EvririxAPI("1.0.0.0").QueryZones(ok, fail, uuid));
            Assert.IsType<string>(answer);
        }
    }
}
