/*
 * Each test gets a fresh class instance and so its own temp directory, holding the program, its
 * config, 7za and an apk folder. Helpers launch the program or a drag window through mono and
 * drive X11 with xdotool. Results are read back as ordinal-sorted apk names and as .log files in
 * the program's directory, and Dispose deletes everything.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace YeApkBatchRename.Tests
{
    // 每个测试把编译输出复制到自己的临时目录，在 Mono 下运行程序，按掉所有消息框，再检查文件。
    public class RenameTests : IDisposable
    {
        /// <summary>
        /// Names the default pattern produces for the alpha and beta fixtures; the config test
        /// swaps that pattern out.
        /// </summary>
        private const string AlphaName = "阿尔法_1.2_com.example.alpha_Alpha Dev_9d87b6e7.apk";
        private const string BetaName = "Beta_2.0_com.example.beta_Beta Dev_2fa1c840.apk";

        /// <summary>
        /// Four levels above the test binary directory, the root against which the src and tests
        /// paths below resolve.
        /// </summary>
        private static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private readonly string _temp = Directory.CreateTempSubdirectory().FullName;
        private readonly string _exeDir;
        private readonly string _apkDir;

        public RenameTests()
        {
            _exeDir = Path.Combine(_temp, "bin");
            _apkDir = Directory.CreateDirectory(Path.Combine(_temp, "apks")).FullName;
            Directory.CreateDirectory(Path.Combine(_exeDir, "Tools"));
            foreach (string file in new[] { "YeApkBatchRename.exe", "YeApkBatchRename.exe.config", "Tools/7za.exe" })
            {
                File.Copy(Path.Combine(Root, "src/bin/Debug/net48", file), Path.Combine(_exeDir, file));
            }
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }

        [Fact]
        public void CommandLineRenamesEachApk()
        {
            Process program = Start(Apk("alpha.apk"), Apk("beta.apk"), Apk("alpha.apk", "alpha-copy.apk"));

            Assert.True(PressBoxesUntilExit(program, 60));
            // Ordinal sorting puts the Latin beta name before the CJK alpha name, and the second
            // alpha copy collides with the first and gets a _1 suffix.
            Assert.Equal(new[] { BetaName, AlphaName, AlphaName.Replace(".apk", "_1.apk") }, ApkNames());
            Assert.Empty(Logs());
        }

        [Fact]
        public void DroppedApksAreRenamed()
        {
            Process program = Start();
            // The drag must start only once the main window is up to receive it.
            WaitForWindow("SyteRix");
            Process dragSource = DragSource(Apk("alpha.apk"), Apk("beta.apk"));
            DragToScreenCenter();

            bool exited = PressBoxesUntilExit(program, 60);
            dragSource.Kill();
            Assert.True(exited);
            Assert.Equal(new[] { BetaName, AlphaName }, ApkNames());

            // 批处理进行中拖放的文件被忽略，进度照常走到最后一个文件。
            dragSource = DragSource(Apk("gamma.apk"));
            // The 40 alpha copies keep the batch busy while gamma is dropped; with the two files
            // from the first run and the ignored gamma, 43 files remain.
            program = Start(Enumerable.Range(1, 40).Select(i => Apk("alpha.apk", i + ".apk")).ToArray());
            WaitForWindow("SyteRix");
            DragToScreenCenter();
            WaitForWindow("^40/40$");
            // WaitForWindow returns silently on timeout, so this second search is what actually
            // asserts that the 40/40 progress title appeared.
            bool progressEnded = Xdotool("search", "--onlyvisible", "--name", "^40/40$").Length > 0;
            exited = PressBoxesUntilExit(program, 60);
            dragSource.Kill();
            Assert.True(progressEnded);
            Assert.True(exited);
            Assert.Equal(43, ApkNames().Length);
            Assert.Contains("gamma.apk", ApkNames());
        }

        [Fact]
        public void FailedFilesKeepTheirNamesAndAreLogged()
        {
            string unsigned = Apk("gamma.apk");
            string text = Path.Combine(_apkDir, "x.apk");
            File.WriteAllText(text, "not a zip");
            Process program = Start(unsigned, text);

            Assert.True(PressBoxesUntilExit(program, 60));
            Assert.Equal(new[] { "gamma.apk", "x.apk" }, ApkNames());
            string log = File.ReadAllText(Assert.Single(Logs()));
            // Each failed path is logged followed by its error line, both '\n' terminated; the
            // non-zip file makes 7za exit with code 2.
            Assert.Contains(unsigned + "\n7za解压得到的RSA文件为空！\n", log);
            Assert.Contains(text + "\n7za执行ExitCode：2\n", log);
        }

        [Fact]
        public void SettingsComeFromTheExeConfig()
        {
            string config = Path.Combine(_exeDir, "YeApkBatchRename.exe.config");
            string original = File.ReadAllText(config);
            File.WriteAllText(config, original.Replace("{应用名字}_{版本名字}_{应用包名}_{APP证书用户}_{APP证书序列号}", "{应用包名}-{版本名字}"));
            Assert.True(PressBoxesUntilExit(Start(Apk("beta.apk")), 60));
            Assert.Equal(new[] { "com.example.beta-2.0.apk" }, ApkNames());

            File.WriteAllText(config, original.Replace("/usr/bin/aapt", "/nonexistent/aapt"));
            Process program = Start(Apk("alpha.apk"));
            // With the aapt path unusable, the program does not exit within 10 seconds and writes
            // no log, so it is killed before asserting.
            bool exited = PressBoxesUntilExit(program, 10);
            program.Kill();
            Assert.False(exited);
            // The beta file renamed in the first half stays in the shared apk folder, and alpha
            // keeps its name.
            Assert.Equal(new[] { "alpha.apk", "com.example.beta-2.0.apk" }, ApkNames());
            Assert.Empty(Logs());
        }

        private string Apk(string fixture, string name = null)
        {
            string path = Path.Combine(_apkDir, name ?? fixture);
            // Overwrite is allowed so one fixture can be copied under several names into the
            // folder.
            File.Copy(Path.Combine(Root, "tests/apks", fixture), path, true);
            return path;
        }

        private string[] ApkNames()
        {
            return Directory.GetFiles(_apkDir).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).ToArray();
        }

        private string[] Logs()
        {
            return Directory.GetFiles(_exeDir, "*.log");
        }

        private Process Start(params string[] apks)
        {
            Xdotool("mousemove", "0", "0");
            // Each apk path is passed as a separate argument, so paths containing spaces survive.
            return Process.Start("mono", new[] { Path.Combine(_exeDir, "YeApkBatchRename.exe") }.Concat(apks));
        }

        // 按掉出现的每个消息框（无标题的窗口），直到程序退出或超时。
        private static bool PressBoxesUntilExit(Process program, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (!program.WaitForExit(500))
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                    return false;
                // Message boxes are found as visible top-level windows whose name matches an empty
                // title, searched once per 500 ms poll.
                foreach (string window in Xdotool("search", "--maxdepth", "1", "--onlyvisible", "--name", "^$").Split('\n', StringSplitOptions.RemoveEmptyEntries))
                {
                    // Each box is focused and sent Return.
                    Xdotool("windowfocus", window, "key", "Return");
                }
            }
            return true;
        }

        private static Process DragSource(params string[] apks)
        {
            Process dragSource = Process.Start("mono", new[] { Path.Combine(Root, "tests/DragSource/bin/Debug/net48/DragSource.exe") }.Concat(apks));
            WaitForWindow("^drag$");
            return dragSource;
        }

        private static void DragToScreenCenter()
        {
            // getdisplaygeometry prints width and height separated by a space; each is halved, so
            // 1920 1080 gives 960 540.
            string[] center = Xdotool("getdisplaygeometry").Split(' ').Select(size => (int.Parse(size) / 2).ToString()).ToArray();
            // Presses inside the drag window near the corner, then moves in short steps with
            // pauses, ending twice on the center before releasing.
            Xdotool("mousemove", "20", "20", "mousedown", "1", "mousemove", "60", "60", "sleep", "0.3", "mousemove", center[0], "100", "sleep", "0.3",
                "mousemove", center[0], center[1], "sleep", "0.3", "mousemove", center[0], center[1], "sleep", "0.3", "mouseup", "1");
        }

        private static void WaitForWindow(string name)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 200 ms for up to 30 seconds and returns without error either way.
            while (Xdotool("search", "--onlyvisible", "--name", name).Length == 0 && watch.Elapsed.TotalSeconds < 30)
            {
                System.Threading.Thread.Sleep(200);
            }
        }

        private static string Xdotool(params string[] arguments)
        {
            var startInfo = new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(startInfo))
            {
                // Output is read fully before waiting, so a large result cannot stall the child on
                // a full pipe.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // Trimming turns a search with no matches into an empty string, which callers test
                // by Length.
                return output.Trim();
            }
        }
    }
}
