// Stand-in for selleVik.Uninstall.exe, the separate cleanup and report program that the
// uninstaller embeds and starts when it is done (MainWindow.StartUninstallCleanup). The real
// program is not part of this code base; this small replacement does the same work from what the
// uninstaller passes it:
//   --cleanup "<Base64 of the installed path>"  --report "<Base64 JSON>" | --no-report  --parent <pid>
// It waits for the uninstaller to exit, deletes what is left of the installed folder, and posts the
// report to the uninstEnv server, deleting the pending report once the server accepts it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace selleVik.Uninstall
{
    internal static class Program
    {
        private const string ReportPath = "/cmp/TerminalPackage/Public/ReportUninstallResult";

        private static int Main(string[] args)
        {
            string cleanup = null, report = null;
            int parent = 0;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--cleanup": cleanup = value; i++; break;
                    case "--report": report = value; i++; break;
                    case "--parent": int.TryParse(value, out parent); i++; break;
                }
            }

            WaitForParent(parent);
            if (!string.IsNullOrEmpty(cleanup))
                DeleteFolder(Encoding.UTF8.GetString(Convert.FromBase64String(cleanup)));
            return string.IsNullOrEmpty(report) || Report(Encoding.UTF8.GetString(Convert.FromBase64String(report))) ? 0 : 1;
        }

        private static void WaitForParent(int pid)
        {
            if (pid <= 0) return;
            try
            {
                using (var process = Process.GetProcessById(pid))
                    process.WaitForExit();
            }
            catch (ArgumentException)
            {
                // The parent has already exited.
            }
        }

        private static void DeleteFolder(string path)
        {
            for (int attempt = 0; attempt < 5 && Directory.Exists(path); attempt++)
            {
                try
                {
                    foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                        File.SetAttributes(file, FileAttributes.Normal);
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("cleanup: " + ex.Message);
                    Thread.Sleep(1000);
                }
            }
        }

        private static bool Report(string json)
        {
            var serializer = new JavaScriptSerializer();
            var model = serializer.Deserialize<Dictionary<string, object>>(json);
            model.TryGetValue("uninstEnv", out var server);
            if (string.IsNullOrWhiteSpace(server as string)) return false;
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) })
                {
                    var url = ((string)server).TrimEnd('/') + ReportPath;
                    var response = client.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
                    var answer = serializer.Deserialize<Dictionary<string, object>>(response.Content.ReadAsStringAsync().Result);
                    if (answer == null || !answer.TryGetValue("result", out var result) || Convert.ToString(result) != "0")
                        return false;
                }
                var pending = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "selleVik", "UninstallReporter", "pending.json");
                if (File.Exists(pending)) File.Delete(pending);
                return true;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("report: " + ex.Message);
                return false;
            }
        }
    }
}
