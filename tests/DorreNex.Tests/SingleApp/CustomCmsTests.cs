using System;
using System.IO;
using System.Threading.Tasks;
using DorreNex.Tests.DorreNex;
using DorreNex.Tests.Wifi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorreNex.Tests.SingleApp
{
    /// <summary>
    /// The custom CMS poller of the running DorreNexApp against stubs/CustomCmsServer.
    /// </summary>
    public class CustomCmsTests
    {
        [Fact]
        public async Task CommandsFromTheCmsRunThroughTheAppRoutesAndTheirResultsArePosted()
        {
            // Outside the private view this reruns the test inside it and returns.
            if (PrivateView.RunTestInside(typeof(CustomCmsTests)))
            {
                return;
            }

            var cmsFolder = Directory.CreateTempSubdirectory("cms-").FullName;
            Directory.CreateDirectory(Path.Combine(cmsFolder, "device-1"));
            Directory.CreateDirectory(Path.Combine(cmsFolder, "media"));
            // This is the file that the POST route's id=cms-clip names. Its three bytes are
            // compared with the library copy at the end.
            File.WriteAllBytes(Path.Combine(cmsFolder, "media", "cms-clip"), new byte[] { 5, 6, 7 });
            using var cms = new CustomCmsServer.CmsServer(cmsFolder, 8095);
            cms.Start();
            // The commands are in place before the app starts, so its first poll finds them. The
            // appToken is read from the app's own device-token file.
            File.WriteAllText(Path.Combine(cmsFolder, "device-1", "commands.json"), new JObject
            {
                ["appToken"] = App.Token(Path.Combine(DorreNexDevice.Source(), "DorreNexApp", "device-token")),
                ["commands"] = new JArray
                {
                    new JObject { ["id"] = 1, ["method"] = "GET", ["route"] = "PinCode" },
                    new JObject { ["id"] = 2, ["method"] = "POST", ["route"] = "media?id=cms-clip&name=CmsClip" }
                }
            }.ToString());
            using var device = await App.Start("device-1", c =>
            {
                // GET PinCode must answer with this code.
                c.WebpageCode = "4821";
                c.CustomCmsConfig = new PelriVel.CustomCms.CustomCmsClientLocalConfig
                {
                    EndPoint = $"http://127.0.0.1:{cms.Port}", CustomCmsEnabled = true, RequestInterval = TimeSpan.FromSeconds(1)
                };
            });
            // The core must answer the media POST's AddMediaToCoreDatabase, or that command cannot
            // succeed.
            device.Core.Replies[(int)PelriVel.CoreCmdCode.AddMediaToCoreDatabase] = "OK";

            // Results for the poll are written here. The test waits for the file to appear before
            // it reads it.
            var responsesPath = Path.Combine(cmsFolder, "device-1", "responses", "1.json");
            await DorreNexDevice.Until(() => File.Exists(responsesPath));
            var responses = (JArray)JObject.Parse(File.ReadAllText(responsesPath))["responses"];

            // Responses keep command order, so index 0 is the PinCode command (id 1).
            Assert.Equal((200, "4821"), ((int)responses[0]["status"], (string)responses[0]["body"]["pinCode"]));
            Assert.Equal((2, 200), ((int)responses[1]["id"], (int)responses[1]["status"]));
            Assert.Equal(new byte[] { 5, 6, 7 }, File.ReadAllBytes(device.Program.MediaLibrary.GetMediaItem("cms-clip").Path));
        }
    }
}
