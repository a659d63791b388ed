// Stand-in for the tool center (pc.toolvendor.example: the tool list and the downloads of the
// stand-in tool, both over https only, and logos) and for the keyword search page
// (ai.m.taobao.com/search.html), whose results are the data's items with the keyword in their
// title, with images on img.alicdn.com/tfscom/.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace StubServer
{
    partial class Servers
    {
        readonly JArray tools = new JArray();

        void LoadTools(JObject data)
        {
            foreach (var tool in data["tools"]?.Children() ?? Enumerable.Empty<JToken>())
            {
                tools.Add(tool);
            }
            // Every image link of the data is served, at 800x800 unless "images" gives its size.
            foreach (Match m in Regex.Matches(JsonConvert.SerializeObject(new[] { data["items"], data["offers"], data["tools"] }), @"//([^\s""<>]+?\.(?:jpg|png|gif))"))
            {
                if (!imageSizes.ContainsKey(m.Groups[1].Value))
                {
                    imageSizes[m.Groups[1].Value] = "800x800";
                }
            }
        }

        Response Other(Request req)
        {
            if (req.Host == "pc.toolvendor.example" && req.Scheme == "https" && req.Path == "/ToolCenter/getToolsVersion")
            {
                return Response.Text(tools.ToString(Formatting.None));
            }
            if (req.Host == "pc.toolvendor.example" && req.Scheme == "https" && tools.Any(t => Regex.Replace((string)t["url"], "^http:", "https:") == req.Url && (bool?)t["link"] != true))
            {
                // A download listed with http is served at its https address. The stand-in tool is
                // built beside this server.
                return new Response { ContentType = "application/octet-stream", Body = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandInTool.exe")) };
            }
            if (req.Host == "ai.m.taobao.com" && req.Path == "/search.html")
            {
                return Search(req.Query["q"] ?? "");
            }
            if (req.Host == "img.alicdn.com" && req.Path.StartsWith("/tfscom/"))
            {
                return Image(req.Path.Substring("/tfscom/".Length));
            }
            return null;
        }

        Response Search(string keyword)
        {
            var page = new StringBuilder("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(keyword) + "</title></head><body>");
            foreach (var item in items.Where(i => ((string)i.Value["title"] ?? "").Contains(keyword)))
            {
                foreach (var image in (item.Value["images"] ?? new JArray()).Concat(item.Value["sku"] ?? new JArray()))
                {
                    page.AppendFormat("<div class=\"item\"><a href=\"https://item.taobao.com/item.htm?id={0}\"><img src=\"https://img.alicdn.com/tfscom/{1}\" /></a><p>{2}</p></div>",
                        item.Key, Regex.Replace((string)image, "^(https?:)?//", ""), WebUtility.HtmlEncode((string)item.Value["title"]));
                }
            }
            return Response.Text(page + "</body></html>", "text/html;charset=UTF-8");
        }
    }
}
