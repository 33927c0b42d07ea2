/*
 * These tests run the built CLSC_Evaluation.dll as a child process and compare everything it
 * prints. Each test gets a fresh temp directory from NewDir, which holds an annotation file. Write
 * adds task files to that directory, and Run executes the program there and returns the cleaned
 * console text. Expected text is built from Usage, the fixed messages and Scores blocks, so any
 * change in spacing or wording fails a test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace CLSC_Evaluation.Tests
{
    // 在临时目录中运行编译好的程序：script 为它提供终端，使末尾的 Console.ReadKey 能够返回
    public class ProgramTests
    {
        /// <summary>
        /// Both usage lines end in \n because Run turns terminal line endings into plain \n.
        /// </summary>
        const string Usage = "Usage:  CLSC_Evaluation -f TaskFile1 [TaskFile2] [TaskFile3] [...]\n"
                           + "Usage:  CLSC_Evaluation -d TaskFileDirectory\n";

        //新建临时目录，写入标注：book 0000001-0004000，music 0004001-0008000，dvd 从 0008001 起，奇数为P，偶数为N
        static string NewDir(int dvdCount = 4000, bool sharedId = false, bool annotation = true)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own
            // directory.
            string dir = Path.Combine(Path.GetTempPath(), "clsc_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (!annotation)
                return dir;
            StringBuilder sb = new StringBuilder();
            // With the default dvdCount the loop writes 12000 lines, and dvd ids run from 0008001
            // to 0012000.
            for (int i = 1; i <= 8000 + dvdCount; i++)
            {
                string domain = i <= 4000 ? "book" : i <= 8000 ? "music" : "dvd";
                //sharedId 时 music 的第一条改用 book 的 0000001，极性相反
                string id = sharedId && i == 4001 ? "0000001" : i.ToString("D7");
                // Odd i gives P and even i gives N, so for example 4002 is N.
                sb.Append(domain + "\t" + id + "\t" + (i % 2 == 1 ? "P" : "N") + "\n");
            }
            File.WriteAllText(Path.Combine(dir, "annotation"), sb.ToString());
            return dir;
        }

        static void Write(string dir, string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            // This creates subfolders such as results/sub before the file is written.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, string.Join("\n", lines) + "\n");
        }

        static string Run(string dir, string args)
        {
            string dll = Path.Combine(AppContext.BaseDirectory, "CLSC_Evaluation.dll");
            // script runs with -q for quiet, -e to pass on the child's exit code, which the check
            // below relies on, and -c for the command; its typescript goes to /dev/null.
            ProcessStartInfo psi = new ProcessStartInfo("script", new[] { "-qec", "dotnet " + dll + " " + args, "/dev/null" })
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            using Process p = Process.Start(psi);
            // Standard input is closed at once, so the child never waits for typed input.
            p.StandardInput.Close();
            // Output is read asynchronously before waiting, so a full pipe cannot stall the child.
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            // After 60 seconds the whole process tree is killed and the test fails.
            bool ended = p.WaitForExit(60000);
            if (!ended)
                p.Kill(true);
            Assert.True(ended, "程序没有结束");
            Assert.Equal(0, p.ExitCode);
            //去掉终端控制序列和回车
            return Regex.Replace(output.Result, @"\x1b(\[[?0-9;]*[A-Za-z]|[=>])|\r", "");
        }

        static string Scores(string name, string dvd, string music, string book, string total)
        {
            // The first three columns are padded to width 9; for example "1/1" becomes "
            // 1/1".
            return name + "\n"
                + "Domain  \t      DVD\t    Music\t     Book\tTotal\n"
                + string.Format("Accuracy\t{0,9}\t{1,9}\t{2,9}\t{3}\t\n\n", dvd, music, book, total);
        }

        [Fact]
        public void FilesAreScoredOneByOne()
        {
            string dir = NewDir();
            // Trace: 1 is book P and correct; 4002 is music N, so the P is wrong; 8001 is dvd P
            // and correct. That gives 2/3 = 0.6666666666666666, and 99999 is reported padded as
            // 0099999.
            Write(dir, "a.txt", "t\tCN\t1\tP", "t\tCN\t4002\tP", "t\tCN\t8001\tP", "t\tCN\t99999\tP");
            Write(dir, "b.txt", "t\tCN\t8002\tN");
            string expected = Scores("a.txt", "1/1", "0/1", "1/1", "0.6666666666666666")
                .Replace("Domain", "Invalid Review Id:0099999\nDomain")
                + "missing.txt\n无法找到文件\n"
                + Scores("b.txt", "1/1", "0/0", "0/0", "1");
            Assert.Equal(expected, Run(dir, "-f a.txt missing.txt b.txt"));
        }

        [Fact]
        public void FolderScoresEachFileButNotSubfolders()
        {
            string dir = NewDir();
            // 2 is N and correct, 4 is N so the P is wrong, giving 1/2 = 0.5.
            Write(dir, "results/x.txt", "t\tCN\t2\tN", "t\tCN\t4\tP");
            Write(dir, "results/y.txt", "t\tCN\t4001\tP");
            Write(dir, "results/sub/z.txt", "t\tCN\t8001\tP");
            string x = Scores("results/x.txt", "0/0", "0/0", "1/2", "0.5");
            string y = Scores("results/y.txt", "0/0", "1/1", "0/0", "1");
            string output = Run(dir, "-d results");
            Assert.Contains(x, output);
            Assert.Contains(y, output);
            // The length check proves nothing else was printed, so sub/z.txt was not scored;
            // Contains is used because file order isn't fixed.
            Assert.Equal(x.Length + y.Length, output.Length);
        }

        [Fact]
        public void StartNeedsAnnotationWith4000ReviewsADomain()
        {
            string dir = NewDir(annotation: false);
            Write(dir, "a.txt", "t\tCN\t1\tP");
            Assert.Equal("无法找到标注文件\n", Run(dir, "-f a.txt"));

            // One dvd line short of 4000 is enough to reject the annotation.
            dir = NewDir(dvdCount: 3999);
            Write(dir, "a.txt", "t\tCN\t1\tP");
            Assert.Equal("标注文件出错！\n", Run(dir, "-f a.txt"));
        }

        [Fact]
        public void OtherArgumentsPrintUsage()
        {
            string dir = NewDir();
            Assert.Equal(Usage, Run(dir, "-f"));
            Assert.Equal(Usage, Run(dir, "-x a.txt"));
        }

        [Fact]
        public void ScoringRules()
        {
            string dir = NewDir(sharedId: true);
            Write(dir, "r.txt",
                "t\tCN\t3\t p ",              //补零为 0000003，极性忽略大小写与空格
                "",
                "   ",
                "t\tCN\t0000001\tN",          //book 与 music 都有此 id，只算 book
                "t\tCN\t4003\tP\textra",      //多于四个字段：报告，仍然评测
                "t\t5\tP",                    //少于四个字段：报告，跳过
                "t\tCN\t8001\tP",
                "t\tCN\t8001\tP");            //重复提交计两次
            // Book gets 0000003 right and 0000001 wrong (1/2), music gets 4003 right, and dvd gets
            // 8001 right twice, so 4/5 = 0.8. Blank lines print nothing.
            string expected = Scores("r.txt", "2/2", "1/1", "1/2", "0.8")
                .Replace("Domain", "Invalid Line:t\tCN\t4003\tP\textra\nInvalid Line:t\t5\tP\nDomain");
            Assert.Equal(expected, Run(dir, "-f r.txt"));
        }
    }
}
