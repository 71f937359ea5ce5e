// Stand-in for the product's server, which is not part of this code base. The installer (latest
// version and package, settings, device binding, install report), the uninstaller (settings,
// uninstall policy) and the cleanup and report program (uninstall report) talk to it. It listens on
// http://127.0.0.1:<port>/ only, keeps its state in memory, does not check the signature headers,
// and prints one line for each request it answers.
//   selleVik.Server.exe [--port 8080] [--package <folder>] [--version <x.y.z>] [--policy <file>]
// --package: a folder, zipped once at start, that GetLatestVersion offers as the package.
// --policy: a JSON object naming for each school its uninstall policy, for example
//   { "School A": { "controlType": "1", "uninstallCode": "1234", "infoText": "Ask the office." } }
// Answers have the shape the callers read: "result" ("0" for success), "info" and "data"; a data
// that is null is left out, which every caller reads as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace selleVik.Server
{
    internal static class Program
    {
        private const string PackagePath = "/package/selleVik.zip";

        private static readonly Dictionary<string, JObject> Settings = new Dictionary<string, JObject>();
        private static readonly Dictionary<string, JObject> BoundDevices = new Dictionary<string, JObject>();
        private static readonly List<JObject> Reports = new List<JObject>();
        private static JObject _policies = new JObject();
        private static byte[] _package;
        private static string _packageMd5;
        private static string _version = "1.0.0";
        private static string _prefix;

        private static int Main(string[] args)
        {
            int port = 8080;
            string packageFolder = null, policyFile = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--package": packageFolder = value; i++; break;
                    case "--version": _version = value; i++; break;
                    case "--policy": policyFile = value; i++; break;
                }
            }

            if (!string.IsNullOrEmpty(packageFolder))
            {
                _package = Zip(packageFolder);
                using (var md5 = MD5.Create())
                    _packageMd5 = BitConverter.ToString(md5.ComputeHash(_package)).Replace("-", "");
                Console.WriteLine($"package {packageFolder}: {_package.Length} bytes, MD5 {_packageMd5}, version {_version}");
            }
            if (!string.IsNullOrEmpty(policyFile))
                _policies = JObject.Parse(File.ReadAllText(policyFile, Encoding.UTF8));

            _prefix = $"http://127.0.0.1:{port}/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(_prefix);
                listener.Start();
                Console.WriteLine("listening on " + _prefix);
                while (true)
                    Handle(listener.GetContext());
            }
        }

        private static byte[] Zip(string folder)
        {
            var zip = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                ZipFile.CreateFromDirectory(folder, zip);
                return File.ReadAllBytes(zip);
            }
            finally
            {
                File.Delete(zip);
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string done = null;
            try
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                JObject answer = null;
                switch (request.HttpMethod + " " + request.Url.AbsolutePath)
                {
                    case "GET " + PackagePath: done = SendPackage(request, response); break;
                    case "GET /status": done = SendStatus(query, response); break;
                    case "GET /update/Manage/GetLatestVersion": answer = GetLatestVersion(); break;
                    case "GET /cmp/Setting/GetVersionById": answer = GetSettingVersion(query["id"]); break;
                    case "GET /cmp/Setting/Get": answer = GetSetting(query["id"]); break;
                    case "POST /cmp/Setting/Save": answer = SaveSetting(JObject.Parse(body)); break;
                    case "POST /cmp/TerminalPackage/Public/BindDevice": answer = BindDevice(JObject.Parse(body)); break;
                    case "POST /cmp/TerminalPackage/Public/ReportInstallResult": answer = ReportInstall(JObject.Parse(body)); break;
                    case "GET /cmp/UninstallPermission/GetBySchoolName": answer = GetUninstallPolicy(query["schoolName"]); break;
                    case "POST /cmp/TerminalPackage/Public/ReportUninstallResult": answer = ReportUninstall(JObject.Parse(body)); break;
                    default:
                        response.StatusCode = 404;
                        answer = Answer("404", "unknown request");
                        break;
                }
                if (answer != null)
                    done = Send(response, answer);
            }
            catch (Exception ex) when (ex is JsonException || ex is InvalidCastException || ex is FormatException)
            {
                response.StatusCode = 400;
                done = Send(response, Answer("1", "bad request: " + ex.Message));
            }
            catch (Exception ex) when (ex is HttpListenerException || ex is IOException)
            {
                done = "connection lost: " + ex.Message;
            }
            finally
            {
                try { response.Close(); } catch (HttpListenerException) { }
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {done}");
        }

        private static JObject Answer(string result, string info, JToken data = null)
        {
            var answer = new JObject { ["result"] = result, ["info"] = info };
            if (data != null) answer["data"] = data;
            return answer;
        }

        private static string Send(HttpListenerResponse response, JObject answer)
        {
            Write(response, "application/json; charset=utf-8", answer.ToString(Formatting.None));
            return $"{response.StatusCode} result {answer.Value<string>("result")}: {answer.Value<string>("info")}";
        }

        private static void Write(HttpListenerResponse response, string contentType, string text)
        {
            var bytes = new UTF8Encoding(false).GetBytes(text);
            response.ContentType = contentType;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static JObject GetLatestVersion()
        {
            if (_package == null)
                return Answer("1", "no package: the stand-in was started without --package");
            var data = new JObject { ["Version"] = _version, ["PackageUrl"] = _prefix.TrimEnd('/') + PackagePath, ["MD5"] = _packageMd5 };
            return Answer("0", $"version {_version}, {_package.Length} bytes", data);
        }

        /// <summary>
        /// The whole package, or from byte N on for "Range: bytes=N-" (206 with its Content-Range).
        /// </summary>
        private static string SendPackage(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (_package == null)
            {
                response.StatusCode = 404;
                return "404 no package";
            }
            long from = 0;
            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-$");
            if (range.Success)
            {
                from = long.Parse(range.Groups[1].Value);
                if (from >= _package.Length)
                {
                    response.StatusCode = 416;
                    response.Headers["Content-Range"] = $"bytes */{_package.Length}";
                    return $"416 range from {from} is past the end";
                }
                response.StatusCode = 206;
                response.Headers["Content-Range"] = $"bytes {from}-{_package.Length - 1}/{_package.Length}";
            }
            response.ContentType = "application/zip";
            response.ContentLength64 = _package.Length - from;
            response.OutputStream.Write(_package, (int)from, (int)(_package.Length - from));
            return $"{response.StatusCode} sent bytes {from}-{_package.Length - 1} of {_package.Length}";
        }

        private static JObject GetSettingVersion(string id)
        {
            var version = id != null && Settings.TryGetValue(id, out var setting) ? setting.Value<long?>("Version") ?? 0 : 0;
            return Answer("0", $"settings {id}: version {version}", version);
        }

        private static JObject GetSetting(string id)
        {
            return id != null && Settings.TryGetValue(id, out var setting)
                ? Answer("0", $"settings {id}: version {setting.Value<long?>("Version") ?? 0}", setting)
                : Answer("0", $"settings {id}: none");
        }

        private static JObject SaveSetting(JObject setting)
        {
            var id = setting.Value<string>("Id");
            var version = setting.Value<long?>("Version") ?? 0;
            if (string.IsNullOrWhiteSpace(id))
                return Answer("1", "settings without an Id are not saved");
            Settings[id] = setting;
            return Answer("0", $"settings {id} saved at version {version}");
        }

        private static JObject BindDevice(JObject bind)
        {
            var snapshotId = bind.Value<string>("snapshotId");
            var deviceId = bind.Value<string>("deviceId");
            var deviceName = bind.Value<string>("deviceName");
            if (string.IsNullOrWhiteSpace(snapshotId) || string.IsNullOrWhiteSpace(deviceId))
                return Answer("1", "snapshotId and deviceId are required");
            BoundDevices[deviceId] = bind;
            return Answer("0", $"device {deviceId} ({deviceName}) bound to snapshot {snapshotId}");
        }

        private static JObject ReportInstall(JObject report)
        {
            var deviceId = report.Value<string>("deviceId");
            var exitCode = report.Value<int?>("exitCode");
            if (string.IsNullOrWhiteSpace(deviceId))
                return Answer("1", "deviceId is required");
            report["report"] = "install";
            Reports.Add(report);
            return Answer("0", $"install on {deviceId} ({report.Value<string>("machineName")}) ended with exit code {exitCode}");
        }

        /// <summary>
        /// The school's policy; the uninstall code is handed on as the upper-case hex MD5 that
        /// AuthorizationCodeWindow compares with what the user types.
        /// </summary>
        private static JObject GetUninstallPolicy(string schoolName)
        {
            if (string.IsNullOrEmpty(schoolName) || !(_policies[schoolName] is JObject policy))
                return Answer("0", $"no uninstall policy for school {schoolName}");
            var code = policy.Value<string>("uninstallCode");
            string encryptPassword = null;
            if (code != null)
                using (var md5 = MD5.Create())
                    encryptPassword = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(code)).Select(b => b.ToString("X2")));
            var data = new JObject
            {
                ["controlType"] = policy.Value<string>("controlType"),
                ["encryptPassword"] = encryptPassword,
                ["infoText"] = policy.Value<string>("infoText")
            };
            return Answer("0", $"uninstall policy of school {schoolName}: controlType {data.Value<string>("controlType")}", data);
        }

        private static JObject ReportUninstall(JObject report)
        {
            var deviceId = report.Value<string>("deviceId");
            if (string.IsNullOrWhiteSpace(deviceId) || !BoundDevices.Remove(deviceId))
                return Answer("1", $"device {deviceId} is not bound");
            report["report"] = "uninstall";
            Reports.Add(report);
            return Answer("0", $"device {deviceId} unbound");
        }

        /// <summary>
        /// The page the installer opens: the query it was given, the bound devices and the reports.
        /// </summary>
        private static string SendStatus(System.Collections.Specialized.NameValueCollection query, HttpListenerResponse response)
        {
            var page = new StringBuilder("Install status\n");
            foreach (string key in query)
                page.AppendLine($"  {key} = {query[key]}");
            page.AppendLine($"Devices bound: {BoundDevices.Count}");
            foreach (var device in BoundDevices)
                page.AppendLine($"  {device.Key}: {device.Value.ToString(Formatting.None)}");
            page.AppendLine($"Reports received: {Reports.Count}");
            foreach (var report in Reports)
                page.AppendLine("  " + report.ToString(Formatting.None));
            Write(response, "text/plain; charset=utf-8", page.ToString());
            return $"200 status page ({BoundDevices.Count} bound, {Reports.Count} reports)";
        }
    }
}
