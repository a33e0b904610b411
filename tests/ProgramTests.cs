using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace yarudora_script_merge.Tests
{
    // One class, so the tests run one after another: Main works in the process's working folder.
    public class ProgramTests
    {
        const string Master = "// comment\nこんにちは\nHello\n{end}\n\nさようなら\nGoodbye\n{end}\n未訳\n{end}\n";

        // Taken from the provider without registering it, so that Main has to register it itself.
        static readonly Encoding Sjis = CodePagesEncodingProvider.Instance.GetEncoding(932);

        // Writes master.txt and the scripts under a new temporary folder, makes it the working
        // folder and runs the program's Main as `master.txt ./scripts ./out`.
        static string Run(string master, params string[] pathsAndTexts)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, "scripts"));
            File.WriteAllText(Path.Combine(dir, "master.txt"), master, Sjis);
            for (int i = 0; i < pathsAndTexts.Length; i += 2)
            {
                string path = Path.Combine(dir, "scripts", pathsAndTexts[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, pathsAndTexts[i + 1], Sjis);
            }
            Directory.SetCurrentDirectory(dir);
            Assembly.Load("yarudora_script_merge").EntryPoint.Invoke(null, new object[] { new[] { "master.txt", "./scripts", "./out" } });
            return dir;
        }

        [Fact]
        public void MergesTranslatedBlocksAndCommentsOutTheRest()
        {
            string dir = Run(Master,
                "a.txt", "#WRITE(0x10)\nこんにちは\n<$00>\n#WRITE(0x20)\n未知\n<$00>\n#WRITE APTR\nそのまま\n",
                "sub/b.txt", "#WRITE(0x30)\nさようなら\n未訳\n<$00>\n");

            Assert.Equal("#WRITE(0x10)\n//こんにちは\nHello\n<$00>\n\n"
                + "//#WRITE(0x20)\n//未知\n//<$00>\n//\n"
                + "#WRITE APTR\nそのまま\n\n",
                File.ReadAllText(Path.Combine(dir, "out", "a.txt"), Sjis));
            // 未訳 has no English side in the master, so it passes through.
            Assert.Equal("#WRITE(0x30)\n//さようなら\nGoodbye\n未訳\n<$00>\n\n\n",
                File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt"), Sjis));
        }

        [Fact]
        public void ListsLinesTheMasterLacksInMissingTxt()
        {
            string dir = Run(Master, "a.txt", "#WRITE(0x10)\nこんにちは\n未知\n<$00>\n");

            string missing = File.ReadAllText(Path.Combine(dir, "missing.txt"), Sjis);
            Assert.Contains("a.txt;未知", missing);
            Assert.DoesNotContain("こんにちは", missing);
        }

        [Fact]
        public void AThirdLineInAPairStopsWithItsIndex()
        {
            var e = Assert.Throws<TargetInvocationException>(() => Run("日本語\nEnglish\n余分\n{end}\n"));
            Assert.StartsWith("2 : ", e.InnerException.Message);
        }
    }
}
