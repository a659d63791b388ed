// Stand-in for the tool center (pc.toolvendor.example) and the keyword search page
// (ai.m.taobao.com); filled in with the program's start.
using Newtonsoft.Json.Linq;

namespace StubServer
{
    partial class Servers
    {
        void LoadTools(JObject data)
        {
        }

        Response Other(Request req)
        {
            return null;
        }
    }
}
