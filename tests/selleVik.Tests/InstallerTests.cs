using Microsoft.Win32;
using Newtonsoft.Json;
using selleVik.Installer;
using selleVik.Installer.Extensions;
using selleVik.Installer.Helper;
using selleVik.Installer.Messager;
using selleVik.Installer.Model;
using selleVik.Installer.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using InstallerLog = selleVik.Installer.Log;

namespace selleVik.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void IpcFramingIsBigEndianAndRoundTrips()
        {
            var stream = new MemoryStream();
            stream.WriteUInt32(258);
            Assert.Equal(new byte[] { 0, 0, 1, 2 }, stream.ToArray());

            stream.WriteUInt16(0x0102);
            stream.WriteString1("id-1");
            stream.WriteString2("设置");
            stream.WriteBytes4(new byte[] { 9, 8, 7 });
            stream.WriteString1(null);
            stream.WriteBytes4(new byte[0]);

            stream.Position = 0;
            Assert.Equal(258u, stream.ReadUInt32());
            Assert.Equal((ushort)0x0102, stream.ReadUInt16());
            Assert.Equal("id-1", stream.ReadString1());
            Assert.Equal("设置", stream.ReadString2());
            Assert.Equal(new byte[] { 9, 8, 7 }, stream.ReadBytes4());
            Assert.Null(stream.ReadString1());
            Assert.Null(stream.ReadBytes4());
            Assert.Throws<Exception>(() => stream.Read(1u));
            Assert.Equal(0x01020304u, BigBitConverter.ToUInt32(new byte[] { 9, 1, 2, 3, 4 }, 1));
        }

        [Fact]
        public async Task IpcUdpDeliversAnEventSentToLoopback()
        {
            var received = new TaskCompletionSource<byte[]>();
            Action<byte[]> handler = bytes => received.TrySetResult(bytes);
            IpcUdp.On("SettingChanged.Test", handler);

            Assert.True(IpcUdp.FireEvent("SettingChanged.Test", Encoding.UTF8.GetBytes("hello")));

            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(5000)));
            Assert.Equal("hello", Encoding.UTF8.GetString(await received.Task));
            GC.KeepAlive(handler);
        }

        [Fact]
        public void LogWritesAndRollsOverPastItsLength()
        {
            var folder = TempFolder.New();
            InstallerLog.Open(folder, 3, 64);
            try
            {
                InstallerLog.Info(new string('a', 80));
                InstallerLog.Warn("second");
            }
            finally
            {
                InstallerLog.Close();
            }
            Assert.Contains(new string('a', 80), File.ReadAllText(Path.Combine(folder, "log.1.log")));
            var current = File.ReadAllText(Path.Combine(folder, "log.0.log"));
            Assert.Contains("[WARN]", current);
            Assert.Contains("second", current);
        }

        [Fact]
        public void IniDefaultsAreReadAndOtherKeysGoToDeviceLocation()
        {
            TempFolder.RunInNew(() =>
            {
                Assert.Null(new ConfigModel().GetDefaultSetting());
                File.WriteAllLines(ConfigModel.ConfigFilePath, new[] { "SchoolName=实验小学", "CatalogTypeName = 小学", "Room=a=b", "ignored line" });
                var config = new ConfigModel().GetDefaultSetting();
                Assert.Equal("实验小学", config.SchoolName);
                Assert.Equal("小学", config.CatalogTypeName);
                Assert.Equal("a=b", config.DeviceLocation);
            });
        }

        [Fact]
        public void AreaListComesFromTheEmbeddedResource()
        {
            var provinces = AreaModel.GetAreaList();
            var beijing = provinces.First(p => p.Name == "北京市");
            var city = beijing.AreaList.First();
            Assert.Equal("北京市", city.PName);
            Assert.Contains(city.AreaList, a => a.Name == "海淀区");
        }

        [Fact]
        public void RegistryBackedSettingsPersistThroughRegHelper()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                machine.DeleteSubKeyTree(RegHelper.SelleVikKey, false);
            }
            Assert.Null(RegHelper.GetRegistry("MachineID"));

            var id = Common.MachineID;
            Assert.False(string.IsNullOrWhiteSpace(id));
            Assert.Equal(id, Common.MachineID);
            Assert.Equal(id, RegHelper.GetRegistry("MachineID"));

            Assert.False(Common.IsDeletedTrashVersion);
            Common.IsDeletedTrashVersion = true;
            Assert.True(Common.IsDeletedTrashVersion);

            Assert.Equal("0", Common.DeviceRole);
            Common.RegInstalledPath = @"C:\Program Files (x86)\selleVik";
            Assert.Equal(@"C:\Program Files (x86)\selleVik", Common.RegInstalledPath);

            Assert.True(RegHelper.WriteInstallShieldRegistry("UninstallString", @"C:\selleVik\selleVik.Uninstaller.exe"));
            Assert.Equal(@"C:\selleVik\selleVik.Uninstaller.exe", Common.InstallerShieldUninstaller);
            Assert.True(RegHelper.WriteInstallerRegistry("ProductName", "师大易教"));
            Assert.Equal("师大易教", Common.RegInstallerProductName);
        }

        [Fact]
        public async Task PostHttpRequestSendsASignedPostAndParsesTheObject()
        {
            LoopbackServer.KeepClockLocal(typeof(HttpFunctions));
            using (var server = new LoopbackServer("{\"result\":\"0\",\"info\":\"ok\"}"))
            {
                var json = await HttpFunctions.PostHttpRequest(server.Url + "cmp/TerminalPackage/Public/ReportInstallResult", "{\"exitCode\":0}");
                Assert.Equal("0", json.Value<string>("result"));

                var request = await server.Request;
                Assert.Equal("POST", request.Method);
                Assert.Equal("/cmp/TerminalPackage/Public/ReportInstallResult", request.Path);
                Assert.Equal("{\"exitCode\":0}", request.Body);
                Assert.StartsWith("SelleVik ", request.Headers["Authorization"]);
                Assert.Equal(HttpFunctions.AppId, request.Headers["X-SelleVik-Id"]);
            }
        }

        [Fact]
        public void OwnInfoEqualityIgnoresIdTimestampAndPlatformOnly()
        {
            OwnInfo Make() => new OwnInfo { id = "1", timestamp = "t1", platform = "p", mid = "m", officialschoolname = "一中", room = "302", DeviceId = "d" };
            var other = Make();
            other.id = "2";
            other.timestamp = "t2";
            other.platform = "q";
            Assert.Equal(Make(), other);
            Assert.Single(new HashSet<OwnInfo> { Make(), other });

            other.room = "303";
            Assert.NotEqual(Make(), other);
            Assert.False(Make().Equals("not an OwnInfo"));
        }

        [Fact]
        public async Task SliceDownloadReusesItsClientForTheNextSlice()
        {
            using (var client = new HttpClient())
            {
                foreach (var body in new[] { "first", "second" })
                {
                    using (var server = new LoopbackServer(body))
                    using (var file = new MemoryStream())
                    {
                        await client.SliceDownloadAsync(server.Url + "package/selleVik.zip", 0, 0, file, null);
                        Assert.Equal(body, Encoding.UTF8.GetString(file.ToArray()));
                    }
                }
            }
        }

        private static string Base64(string json) => Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

        [Fact]
        public void SilentInstallRequestParsesAndRaisesTheExceptionsAppMaps()
        {
            var request = SilentInstallRequest.ParseBase64(Base64(
                "{\"apiBaseUrl\":\"https://api.example\",\"snapshotId\":\"s-1\",\"machineName\":\"教室1\",\"installStatusPageUrl\":\"https://page.example/status\"}"));
            Assert.Equal("https://api.example", request.ApiBaseUrl);
            Assert.Equal("s-1", request.SnapshotId);
            Assert.Equal("教室1", request.MachineName);
            Assert.Equal("https://page.example/status", request.InstallStatusPageUrl);
            request.Validate();

            Assert.Throws<FormatException>(() => SilentInstallRequest.ParseBase64("not base64!"));
            Assert.ThrowsAny<JsonException>(() => SilentInstallRequest.ParseBase64(Base64("{\"snapshotId\":")));
            Assert.Throws<ArgumentException>(() => SilentInstallRequest.ParseBase64(" "));
            Assert.Throws<ArgumentException>(() => SilentInstallRequest.ParseBase64(Base64("null")));

            Assert.Throws<ArgumentException>(() => SilentInstallRequest.ParseBase64(Base64("{\"machineName\":\"a\"}")).Validate());
            Assert.Throws<ArgumentException>(() => SilentInstallRequest.ParseBase64(Base64("{\"snapshotId\":\"s\",\"apiBaseUrl\":\"ftp://x\"}")).Validate());
            SilentInstallRequest.ParseBase64(Base64("{\"snapshotId\":\"s\",\"apiBaseUrl\":\" \"}")).Validate();
        }
    }
}
