// Stand-in for the devices: one camera, recorder or AI box. It keeps its state in memory (info
// pages, settings sections, account, sessions, uploads, firmware jobs) and answers the program's
// HTTP requests from it: Basic for the camera and the recorder, Digest for the AI box.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.Logging;

namespace DeviceStub
{
    public enum DeviceKind
    {
        Camera,
        Recorder,
        AiBox
    }

    internal sealed class Device
    {
        private const int RTSP_PORT = 554;
        private const string REALM = "device";

        private sealed class Reply
        {
            public int nStatus = 200;
            public string strType = "application/json";
            public byte[] byBody;
            public string strFileName;
        }

        public readonly DeviceKind Kind;
        public readonly string Ip;
        public readonly int Port;
        private readonly string m_strUser;
        private readonly string m_strFirstPasswd;
        private readonly string m_strSecret = Guid.NewGuid().ToString("N");
        private readonly object m_lock = new object();
        private WebApplication m_app;

        private string m_strPasswd;
        /// <summary>
        /// The key=value replies by page name ("system_info.cgi"); m_strNetPage also lists the
        /// network section.
        /// </summary>
        private JsonObject m_pages;
        private string m_strNetPage;
        /// <summary>
        /// The settings by web API name ("network", "network/https", "setup", ...).
        /// </summary>
        private JsonObject m_sections;
        private JsonObject m_capability;
        private readonly HashSet<string> m_sessions = new HashSet<string>();
        private readonly Dictionary<string, (string strName, byte[] byData)> m_uploads = new Dictionary<string, (string, byte[])>();
        private readonly Dictionary<string, byte[]> m_exports = new Dictionary<string, byte[]>();
        /// <summary>
        /// The version a finished firmware update brings at the next reboot.
        /// </summary>
        private string m_strPendingVersion;
        // Camera firmware: the stored file being run and the checks so far.
        private string m_strFwPath;
        private int m_nFwChecks;
        // AI box firmware: token, the file as assembled, and the progress (-1: not running).
        private string m_strToken;
        private string m_strExpires;
        private DateTime m_expiresAt;
        private byte[] m_byFw = new byte[0];
        private int m_nFwReceived;
        private string m_strFwName;
        private int m_nProgress = -1;

        public Device(DeviceKind kind, string strIp, int nPort, string strUser, string strPasswd)
        {
            Kind = kind;
            Ip = strIp;
            Port = nPort;
            m_strUser = strUser;
            m_strFirstPasswd = m_strPasswd = strPasswd;
            JsonObject defaults = Defaults();
            m_pages = defaults["pages"].AsObject();
            m_strNetPage = (string)defaults["netpage"];
            m_sections = defaults["sections"].AsObject();
            m_capability = defaults["capability"].AsObject();
        }

        private string VersionKey
        {
            get { return Kind == DeviceKind.Recorder ? "swver" : "swver2"; }
        }

        private JsonObject Defaults()
        {
            string strMac = "02:00:" + string.Join(":", IPAddress.Parse(Ip).GetAddressBytes().Select(b => b.ToString("X2")));
            string strNet = Kind == DeviceKind.Recorder
                ? $$"""{"ipaddr":"{{Ip}}","subnetmask":"255.0.0.0","gateway":"127.0.0.1","ddns1server":"127.0.0.1","ddns2server":"","dhcp":0}"""
                : $$"""{"ipaddr":"{{Ip}}","subnet":"255.0.0.0","gateway":"127.0.0.1","dns1":"127.0.0.1","dns2":"","dhcpon":0}""";
            string strWebApi = $$"""
                "timesync":{"ntpon":false,"ntpserver":"","timezone":"UTC"},
                "motionsensor":{"enable":false,"sensitivity":50,"area":"full"},
                "network/upnp":{"enable":true,"friendlyname":"{{Kind}} {{Ip}}"},
                "network/ddns":{"enable":false,"server":"","hostname":""},
                "network/https":{"httpson":false,"port":443},
                "audio":{"enable":false,"input":"mic","volume":50},
                """;
            string strJson;
            if (Kind == DeviceKind.Camera)
            {
                strJson = $$$"""
                    {"pages":{"system_info.cgi":{"macaddr":"{{{strMac}}}","hwver":"IPC-2000","swver2":"IPCAM.2.1.0","brand":"STANDIN"},
                      "video_install.cgi":{"mount":"ceiling","flip":0,"mirror":0},
                      "video_codec.cgi":{"codec":"H.264","resolution":"1920x1080","fps":30},
                      "sn.cgi":{"serialno":"SN{{{strMac.Replace(":", "")}}}"}},
                     "netpage":"system_info.cgi",
                     "sections":{"network":{{{strNet}}},{{{strWebApi}}}
                      "setup":{"devicename":"Camera {{{Ip}}}","language":"English","osd":true}},
                     "capability":{"model":"IPC-2000","channels":1,"audio":true,"motionsensor":true,"https":true,"resolutions":["1920x1080","1280x720","640x360"]}}
                    """;
            }
            else if (Kind == DeviceKind.Recorder)
            {
                strJson = $$$"""
                    {"pages":{"nvr_systeminfo.cgi":{"macaddr":"{{{strMac}}}","hwver":"NVR-1600","swver":"NVR16.1.4.2","channels":16},
                      "nvr_networkinfo.cgi":{"rtspport":{{{RTSP_PORT}}},"netserviceport":{{{Port}}}}},
                     "netpage":"nvr_networkinfo.cgi",
                     "sections":{"network":{{{strNet}}},{{{strWebApi}}}
                      "setup":{"devicename":"Recorder {{{Ip}}}","language":"English","recording":"continuous"}},
                     "capability":{"model":"NVR-1600","channels":16,"audio":true,"motionsensor":false,"https":true,"resolutions":["3840x2160","1920x1080"]}}
                    """;
            }
            else
            {
                strJson = $$$"""
                    {"pages":{"system_info.cgi":{"macaddr":"{{{strMac}}}","hwver":"AIB-100","swver2":"AIBOX.3.0.1","brand":"STANDIN"}},
                     "netpage":"system_info.cgi",
                     "sections":{"network":{{{strNet}}},"setup":{"devicename":"AI box {{{Ip}}}","analytics":["person","vehicle"]}},
                     "capability":{}}
                    """;
            }
            return JsonNode.Parse(strJson).AsObject();
        }

        public void Start()
        {
            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(o =>
            {
                o.Listen(IPAddress.Parse(Ip), Port);
                o.Limits.MaxRequestBodySize = null;
            });
            m_app = builder.Build();
            m_app.Run(Serve);
            m_app.StartAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            if (m_app == null) return;
            m_app.StopAsync().GetAwaiter().GetResult();
            m_app.DisposeAsync().AsTask().GetAwaiter().GetResult();
            m_app = null;
        }

        /// <summary>
        /// DEVICE_INFO as JSON, as the search reply carries it.
        /// </summary>
        public byte[] SearchReply()
        {
            lock (m_lock)
            {
                JsonObject reply = new JsonObject
                {
                    ["vend"] = new JsonArray(0, 0, (int)Kind),
                    ["net_type"] = (Find("dhcpon") ?? Find("dhcp")) == "0" ? 1 : 16,
                    ["ip"] = Ip,
                    ["mac"] = Find("macaddr"),
                    ["model"] = Find("hwver"),
                    ["swver"] = Find(VersionKey),
                    ["http_port"] = Port,
                    ["http_type"] = 0,
                    ["rtsp_port"] = RTSP_PORT
                };
                return Encoding.UTF8.GetBytes(reply.ToJsonString());
            }
        }

        private async Task Serve(HttpContext context)
        {
            HttpRequest request = context.Request;
            byte[] byBody = null;
            (string strName, byte[] byData) file = (null, null);
            if (request.ContentType != null && request.ContentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                IFormFile formFile = (await request.ReadFormAsync()).Files["file"];
                if (formFile != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        await formFile.CopyToAsync(stream);
                        file = (formFile.FileName, stream.ToArray());
                    }
                }
            }
            else
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    await request.Body.CopyToAsync(stream);
                    byBody = stream.ToArray();
                }
            }

            string strTarget = context.Features.Get<IHttpRequestFeature>().RawTarget;
            Reply reply;
            lock (m_lock)
            {
                if (!Authorized(request.Method, strTarget, request.Headers.Authorization))
                {
                    reply = Text(Kind == DeviceKind.AiBox ? "Digest authentication required" : "Basic authentication required");
                    reply.nStatus = 401;
                    context.Response.Headers.WWWAuthenticate = Kind == DeviceKind.AiBox
                        ? string.Format("Digest realm=\"{0}\", qop=\"auth\", algorithm=MD5, nonce=\"{1}\"", REALM, Nonce(DateTime.UtcNow.Ticks))
                        : string.Format("Basic realm=\"{0}\"", REALM);
                }
                else
                {
                    try
                    {
                        reply = Route(request.Method, request.Path.Value, request, byBody, file);
                    }
                    catch (Exception e) when (e is System.Text.Json.JsonException || e is InvalidOperationException || e is FormatException || e is NullReferenceException || e is ArgumentException || e is OverflowException)
                    {
                        reply = Json(new JsonObject { ["message"] = "Fail", ["status"] = 400, ["error"] = e.Message });
                        reply.nStatus = 400;
                    }
                }
            }

            context.Response.StatusCode = reply.nStatus;
            context.Response.ContentType = reply.strType;
            if (reply.strFileName != null)
            {
                context.Response.Headers.ContentDisposition = string.Format("attachment; filename=\"{0}\"", reply.strFileName);
            }
            await context.Response.Body.WriteAsync(reply.byBody);
            Console.WriteLine("{0} {1} {2} {3} {4}", Ip, Kind, request.Method, strTarget, reply.nStatus);
        }

        private bool Authorized(string strMethod, string strTarget, string strAuth)
        {
            if (string.IsNullOrEmpty(strAuth)) return false;
            if (Kind != DeviceKind.AiBox)
            {
                // The scheme and credentials are compared as one exact string, so "basic" in
                // another case or with extra spaces is refused, unlike the HTTP standard, where
                // the scheme name is case-insensitive.
                return strAuth == "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(m_strUser + ":" + m_strPasswd));
            }

            if (!strAuth.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase)) return false;
            Dictionary<string, string> p = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(strAuth.Substring(7), "(\\w+)\\s*=\\s*(?:\"([^\"]*)\"|([^,\\s]*))"))
            {
                p[m.Groups[1].Value.ToLowerInvariant()] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
            }
            string strNonce = p.GetValueOrDefault("nonce", "");
            if (strNonce.Length != 48 || p.GetValueOrDefault("username") != m_strUser || p.GetValueOrDefault("realm") != REALM || p.GetValueOrDefault("uri") != strTarget) return false;
            // The nonce carries the time it was made and this device's mark over it; it holds 10 minutes.
            long nTicks;
            if (!long.TryParse(strNonce.Substring(0, 16), System.Globalization.NumberStyles.HexNumber, null, out nTicks) || Nonce(nTicks) != strNonce || DateTime.UtcNow.Ticks - nTicks > TimeSpan.TicksPerMinute * 10) return false;

            string strHa1 = Md5(m_strUser + ":" + REALM + ":" + m_strPasswd);
            string strHa2 = Md5(strMethod + ":" + strTarget);
            // HA2 is always method and URI, as for qop=auth. A client using qop=auth-int, which
            // the Digest standard defines with a hash of the body in HA2, is therefore refused
            // here.
            string strExpected = p.ContainsKey("qop")
                ? Md5(string.Join(":", strHa1, strNonce, p.GetValueOrDefault("nc"), p.GetValueOrDefault("cnonce"), p["qop"], strHa2))
                : Md5(strHa1 + ":" + strNonce + ":" + strHa2);
            return strExpected == p.GetValueOrDefault("response");
        }

        private string Nonce(long nTicks)
        {
            string strTime = nTicks.ToString("x16");
            return strTime + Md5(strTime + m_strSecret);
        }

        private static string Md5(string strText)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(strText))).ToLowerInvariant();
        }

        private Reply Route(string strMethod, string strPath, HttpRequest request, byte[] byBody, (string strName, byte[] byData) file)
        {
            // key=value pages: the info requests of every kind.
            if (strMethod == "GET" && strPath.StartsWith("/cgi-bin/") && m_pages[strPath.Substring(9)] is JsonObject page)
            {
                IEnumerable<KeyValuePair<string, JsonNode>> lines = page;
                if (strPath.Substring(9) == m_strNetPage)
                {
                    lines = lines.Concat(m_sections["network"].AsObject());
                }
                return Text(string.Concat(lines.Select(l => l.Key + "=" + l.Value + "\n")));
            }
            if (Kind == DeviceKind.AiBox)
            {
                return RouteAiBox(strMethod + " " + strPath, request, byBody, file);
            }

            switch (strMethod + " " + strPath)
            {
                case "GET /cgi-bin/reboot.cgi":
                    Reboot();
                    return Code(0, "OK");
                case "GET /cgi-bin/factory_default.cgi":
                    FactoryDefault(true, true);
                    Reboot();
                    return Code(0, "OK");
                case "GET /cgi-bin/password.cgi":
                    string strNew = request.Query["newpasswd"];
                    if (string.IsNullOrEmpty(strNew)) return Code(1, "The new password is empty.");
                    m_strPasswd = strNew;
                    return Code(0, "OK");
                case "GET /cgi-bin/capability.cgi":
                    return Success(m_capability);
                case "POST /cgi-bin/api/login":
                    JsonNode login = JsonNode.Parse(byBody)["login"];
                    if ((string)login["userid"] != m_strUser || (string)login["passwd"] != m_strPasswd) return Fail(401);
                    string strSession = Guid.NewGuid().ToString("N");
                    m_sessions.Add(strSession);
                    return Success(new JsonObject { ["login"] = new JsonObject { ["ISESSIONID"] = strSession } });
                case "POST /upload":
                    if (file.byData == null) return Fail(400);
                    string strStored = "/mnt/upload/" + Path.GetFileName(file.strName);
                    m_uploads[strStored] = file;
                    return Json(new JsonObject { ["file0"] = strStored });
            }

            if (!strPath.StartsWith("/cgi-bin/api/")) return NotFound();
            if (!m_sessions.Contains(request.Cookies["ISESSIONID"] ?? ""))
            {
                Reply denied = Json(new JsonObject { ["message"] = "Invalid session", ["status"] = 403 });
                denied.nStatus = 403;
                return denied;
            }

            switch (strMethod + " " + strPath)
            {
                case "GET /cgi-bin/api/systemdb":
                    string strFile = request.Query["file"];
                    if (strFile == null || strFile.Length < 3 || !strFile.StartsWith('"') || !strFile.EndsWith('"')) return Fail(400);
                    return new Reply { strType = "application/octet-stream", byBody = Encoding.UTF8.GetBytes(m_sections.ToJsonString()), strFileName = strFile.Trim('"') };
                case "PUT /cgi-bin/api/systemdb":
                    string strDbPath = (string)JsonNode.Parse(byBody)["path"]["filepath"];
                    if (strDbPath == null || !m_uploads.ContainsKey(strDbPath)) return Fail(404);
                    JsonObject db = JsonNode.Parse(m_uploads[strDbPath].byData).AsObject();
                    foreach (string strName in m_sections.Select(s => s.Key).ToList())
                    {
                        if (db[strName] is JsonObject section) m_sections[strName] = section.DeepClone();
                    }
                    return Success(new JsonObject());
                case "PUT /cgi-bin/api/firmware/run":
                    string strFwPath = (string)JsonNode.Parse(byBody)["firmware"]["filepath"];
                    if (strFwPath == null || !m_uploads.ContainsKey(strFwPath)) return Fail(404);
                    m_strFwPath = strFwPath;
                    m_nFwChecks = 0;
                    return Success(new JsonObject());
                case "PUT /cgi-bin/api/firmware/check":
                    // The type rises one step per check to 7 (done); state 1 when nothing runs or
                    // the file is for another model.
                    int nState = 0, nType = 0;
                    if (m_strFwPath == null || !SameModel(m_uploads[m_strFwPath].strName))
                    {
                        nState = 1;
                    }
                    else
                    {
                        nType = Math.Min(++m_nFwChecks, 7);
                        if (nType == 7) m_strPendingVersion = Path.GetFileNameWithoutExtension(m_uploads[m_strFwPath].strName);
                    }
                    return Success(new JsonObject { ["check"] = new JsonObject { ["state"] = nState, ["type"] = nType } });
                case "PUT /cgi-bin/api/reboot":
                    Reboot();
                    return Success(new JsonObject());
            }

            if (m_sections[strPath.Substring(13)] is JsonObject current)
            {
                if (strMethod == "GET") return Success(current);
                if (strMethod == "PUT")
                {
                    foreach (KeyValuePair<string, JsonNode> item in JsonNode.Parse(byBody).AsObject())
                    {
                        current[item.Key] = item.Value?.DeepClone();
                    }
                    return Success(current);
                }
            }
            return NotFound();
        }

        private Reply RouteAiBox(string strRequest, HttpRequest request, byte[] byBody, (string strName, byte[] byData) file)
        {
            switch (strRequest)
            {
                case "POST /api/firmware/ready":
                    m_byFw = new byte[(int)JsonNode.Parse(byBody)["filesize"]];
                    m_nFwReceived = 0;
                    m_strFwName = null;
                    m_nProgress = -1;
                    m_strToken = Guid.NewGuid().ToString("N");
                    m_expiresAt = DateTime.UtcNow.AddMinutes(10);
                    // Unix seconds: the program reads the reply with Newtonsoft, which would turn a date
                    // text into a DateTime and send it back in another form.
                    m_strExpires = new DateTimeOffset(m_expiresAt).ToUnixTimeSeconds().ToString();
                    return Json(new JsonObject { ["expires"] = m_strExpires, ["token"] = m_strToken });
                case "POST /api/firmware/upload":
                    if (!TokenValid(request)) return Error(403, "invalid token");
                    // Chunks come in order: "bytes a-b/total", b inclusive.
                    Match range = Regex.Match(request.Headers.ContentRange.ToString(), "^bytes (\\d+)-(\\d+)/(\\d+)$");
                    if (file.byData == null || !range.Success || long.Parse(range.Groups[3].Value) != m_byFw.Length || long.Parse(range.Groups[1].Value) != m_nFwReceived
                        || long.Parse(range.Groups[2].Value) - m_nFwReceived + 1 != file.byData.Length || long.Parse(range.Groups[2].Value) >= m_byFw.Length)
                    {
                        return Error(416, "bad Content-Range");
                    }
                    Buffer.BlockCopy(file.byData, 0, m_byFw, m_nFwReceived, file.byData.Length);
                    m_nFwReceived += file.byData.Length;
                    m_strFwName = file.strName;
                    return Json(new JsonObject { ["received"] = m_nFwReceived });
                case "POST /api/firmware/run":
                    if (!TokenValid(request)) return Error(403, "invalid token");
                    if (m_nFwReceived != m_byFw.Length) return Error(400, "upload incomplete");
                    // Above 200: failed (a file for another model).
                    m_nProgress = SameModel(m_strFwName) ? 0 : 255;
                    return Json(new JsonObject());
                case "GET /api/firmware/progress":
                    if (m_nProgress >= 0 && m_nProgress < 200)
                    {
                        m_nProgress += 50;
                        if (m_nProgress == 200) m_strPendingVersion = Path.GetFileNameWithoutExtension(m_strFwName);
                    }
                    return Json(new JsonObject { ["progress"] = Math.Max(m_nProgress, 0) });
                case "GET /api/system/reboot":
                    Reboot();
                    return Json(new JsonObject());
                case "POST /api/system/factorydefault":
                    JsonNode options = JsonNode.Parse(byBody);
                    FactoryDefault((bool?)options["network"] ?? false, (bool?)options["settings"] ?? false);
                    Reboot();
                    return Json(new JsonObject());
                case "GET /api/system/port":
                    return Json(new JsonObject { ["https"] = Port, ["rtsp"] = RTSP_PORT });
                case "GET /api/systemdb/export":
                    string strName = string.Format("systemdb_{0:yyyyMMdd_HHmmss}.db", DateTime.UtcNow);
                    m_exports[strName] = Encoding.UTF8.GetBytes(m_sections.ToJsonString());
                    return Json(new JsonObject { ["url"] = "/api/systemdb/download/" + strName });
            }

            const string DOWNLOAD = "GET /api/systemdb/download/";
            byte[] byExport;
            if (strRequest.StartsWith(DOWNLOAD) && m_exports.TryGetValue(strRequest.Substring(DOWNLOAD.Length), out byExport))
            {
                return new Reply { strType = "application/octet-stream", byBody = byExport, strFileName = strRequest.Substring(DOWNLOAD.Length) };
            }
            return NotFound();
        }

        private bool TokenValid(HttpRequest request)
        {
            return m_strToken != null && request.Headers["X-Auth-Token"] == m_strToken && request.Headers["X-Auth-Expires"] == m_strExpires && DateTime.UtcNow < m_expiresAt;
        }

        /// <summary>
        /// A firmware file fits when its name before the first '.' is the model part of the version.
        /// </summary>
        private bool SameModel(string strFileName)
        {
            return strFileName != null && strFileName.Split('.')[0] == Find(VersionKey).Split('.')[0];
        }

        private string Find(string strKey)
        {
            return m_pages.Select(p => p.Value[strKey]).Append(m_sections["network"][strKey]).FirstOrDefault(v => v != null)?.ToString();
        }

        /// <summary>
        /// Sessions end, a firmware job ends, and a finished update's version takes effect.
        /// </summary>
        private void Reboot()
        {
            m_sessions.Clear();
            if (m_strPendingVersion != null)
            {
                foreach (KeyValuePair<string, JsonNode> page in m_pages)
                {
                    if (page.Value[VersionKey] != null) page.Value[VersionKey] = m_strPendingVersion;
                }
            }
            m_strPendingVersion = null;
            m_strFwPath = null;
            m_strToken = null;
            m_nProgress = -1;
        }

        /// <summary>
        /// bNetwork resets the network section; bSettings the other sections and the password.
        /// </summary>
        private void FactoryDefault(bool bNetwork, bool bSettings)
        {
            JsonObject sections = Defaults()["sections"].AsObject();
            foreach (KeyValuePair<string, JsonNode> section in sections.ToList())
            {
                if (section.Key == "network" ? bNetwork : bSettings) m_sections[section.Key] = section.Value.DeepClone();
            }
            if (bSettings) m_strPasswd = m_strFirstPasswd;
        }

        private static Reply Text(string strText)
        {
            return new Reply { strType = "text/plain", byBody = Encoding.UTF8.GetBytes(strText) };
        }

        private static Reply Json(JsonNode json)
        {
            return new Reply { byBody = Encoding.UTF8.GetBytes(json.ToJsonString()) };
        }

        private static Reply Code(int nCode, string strMessage)
        {
            return Text(string.Format("return_code={0:x}\nreturn_message={1}\n", nCode, strMessage));
        }

        private static Reply Success(JsonNode data)
        {
            return Json(new JsonObject { ["message"] = "Success", ["status"] = 200, ["data"] = data.DeepClone() });
        }

        private static Reply Fail(int nStatus)
        {
            return Json(new JsonObject { ["message"] = "Fail", ["status"] = nStatus });
        }

        private static Reply Error(int nStatus, string strError)
        {
            Reply reply = Json(new JsonObject { ["error"] = strError });
            reply.nStatus = nStatus;
            return reply;
        }

        private static Reply NotFound()
        {
            return Error(404, "not found");
        }
    }
}
