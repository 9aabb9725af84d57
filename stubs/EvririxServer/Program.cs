// Stand-in for the web API server that JX3NetAssist's EvririxAPI asks, which can't be had here.
// A small working replacement on HttpListener: POST zones answers the zones and their addresses of
// zones.json beside it, with an upgrade notice for a client older than the file's version; POST
// suggest answers a suggestion worked out from the statistics it is sent.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EvririxServer
{
    public class Program
    {
        // Usage: EvririxServer.exe [address], by default the ApiUrl of App.config.
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ApiUrl"];
            Start(prefix);
            Console.WriteLine("Listening on {0}", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string prefix)
        {
            JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "zones.json")));
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), data);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, JObject data)
        {
            JObject request;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                request = JObject.Parse(reader.ReadToEnd());
            }

            object answer = null;
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "POST" && path.EndsWith("/zones"))
            {
                string upgrade = null;
                if (new Version((string)request["version"]) < new Version((string)data["version"]))
                {
                    upgrade = "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"><Paragraph>"
                        + "网络助手有新版本 " + data["version"] + "，请<Hyperlink NavigateUri=\"" + data["download"] + "\">下载升级</Hyperlink>。"
                        + "</Paragraph></FlowDocument>";
                }
                answer = new { upgrade, zones = data["zones"] };
            }
            else if (context.Request.HttpMethod == "POST" && path.EndsWith("/suggest"))
            {
                answer = new { suggest = Suggest(request["stats"] as JArray) };
            }

            context.Response.StatusCode = answer == null ? 404 : 200;
            byte[] body = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        // Lines are "address<TAB>sent<TAB>loss%<TAB>delay ms" for the first target, then its hops.
        private static string Suggest(JArray stats)
        {
            if (stats == null || stats.Count == 0 || !stats[0].Any())
            {
                return "没有收到监测数据，请稍后重试。";
            }
            string[][] lines = stats[0].Select(line => ((string)line).Split('\t')).ToArray();
            string[] target = lines[0];
            if (IsGood(target))
            {
                return String.Format("网络良好：到游戏服务器 {0} 丢包 {2}%，延迟 {3} 毫秒。", target);
            }
            foreach (string[] hop in lines.Skip(1))
            {
                if (hop[0] != "" && hop[0] != "*" && !IsGood(hop))
                {
                    return String.Format("网络从节点 {0} 开始变差：丢包 {2}%，延迟 {3} 毫秒。请检查这一段的网络。", hop);
                }
            }
            return String.Format("到游戏服务器 {0} 的网络较差：丢包 {2}%，延迟 {3} 毫秒，途中各节点正常。", target);
        }

        private static bool IsGood(string[] line)
        {
            return int.Parse(line[2]) < 5 && int.Parse(line[3]) < 100;
        }
    }
}
