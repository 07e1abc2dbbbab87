using System.IO;
using Xunit;

namespace Layesta.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void StartsWithVersionAndMovesToSongListOnTouch()
        {
            using (var g = new Game())
            {
                var output = g.Run("wait 2", "print", "touch 500 500", "wait-scene LytMain", "print");
                var launch = output.Substring(0, output.IndexOf("== LytMain =="));
                Assert.Contains("== LytLaunch ==", launch);
                Assert.Contains("Version: 1.0.0", launch);
                Assert.Contains("TouchToStartText: 触摸以开始", launch);
                Assert.Contains("SongView(Clone)/Name: First Light", output.Substring(output.IndexOf("== LytMain ==")));
                Assert.DoesNotContain("Exception", g.ErrorLog);

                // On iOS the folders lie in the app's own paths: there is no Android storage to look up.
                g.Env["LAYESTA_PLATFORM"] = "IPhonePlayer";
                Assert.Contains("SongView(Clone)/Name: First Light", g.Run("wait 2", "touch 500 500", "wait-scene LytMain", "print"));
                Assert.DoesNotContain("Exception", File.ReadAllText(Path.Combine(g.Home, "cache", "error_log.txt")));
            }
        }

        [Fact]
        public void TouchBeforeSongListIsBuiltDoesNotLeaveLaunch()
        {
            using (var g = new Game())
            {
                // The touch prompt appears only once the database is built; a touch on the first frame is ignored.
                var output = g.Run("touch 500 500", "wait 0.1", "scene");
                Assert.Contains("scene: LytLaunch", output);
            }
        }
    }
}
