/*
 * Scores polarity submissions against a gold annotation file, one domain at a time. Main first
 * loads the file "annotation" into three per-domain dictionaries keyed by review id, and
 * evaluation starts only if that load succeeds. Each submission file is then parsed into
 * id/polarity pairs. Each pair is looked up in the book, music and dvd dictionaries in that order.
 * Per-domain correct/total counts and an overall accuracy are then printed. writeAnswerResult
 * builds the annotation file in the tab-separated domain/id/polarity layout that getAnnotation
 * reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace CLSC_Evaluation
{
    /// <summary>
    /// The three dictionaries are static state shared by every evaluation and are filled once per
    /// run by getAnnotation; each maps a review id to its gold polarity label.
    /// </summary>
    class Program
    {
        //annotation
        static Dictionary<string, string> bookAnno = new Dictionary<string, string>();
        static Dictionary<string, string> musicAnno = new Dictionary<string, string>();
        static Dictionary<string, string> dvdAnno = new Dictionary<string, string>();


        /// <summary>
        /// If the annotation load fails, Main returns before the usage check and before
        /// Console.ReadKey, so in that case it does not wait for a key.
        /// </summary>
        static void Main(string[] args)
        {
            //数据源未找到
            if (!getAnnotation())
                return;
            //参数错误
            if (args.Length < 2 || (args[0] != "-f" && args[0] != "-d"))
            {
                Console.WriteLine("Usage:  CLSC_Evaluation -f TaskFile1 [TaskFile2] [TaskFile3] [...]");
                Console.WriteLine("Usage:  CLSC_Evaluation -d TaskFileDirectory");
            }
            else
            { 
                //处理单个文件
                if (args[0] == "-f")
                {
                    // With -f every argument after the flag is a separate file, and each file gets
                    // its own counts. With -d only args[1] is used and any further arguments are
                    // ignored.
                    for (int i = 1; i < args.Length; i++)
                    {
                        evaluate(args[i]);
                    }
                }
                //处理文件夹中所有文件
                else if (args[0] == "-d")
                {
                    evaluateDir(args[1]);
                }
            }
            // Reached after the usage message as well as after evaluation, so the console waits
            // for a key in both cases.
            Console.ReadKey();
        }

        //评测文件夹中所有文件
        private static void evaluateDir(string p)
        {
            // GetFiles without a search option lists only top-level files, so subdirectories are
            // not scanned, and every file found is treated as a submission.
            string[] files = Directory.GetFiles(p);
            foreach(string file in files)
                evaluate(file);
        }




        //评价一次提交
        private static void evaluate(string file,StreamWriter sw)
        {
            if (!File.Exists(file))
            {
                Console.WriteLine("无法找到文件");
                return;
            }
            List<submission> sb = getSubmission(file);
            int dvdCorrect = 0, dvdTotal = 0, musicCorrect = 0, musicTotal = 0, bookCorrect = 0, bookTotal = 0;
            //评测
            foreach (submission s in sb)
            {
                if (bookAnno.ContainsKey(s.id))
                {
                    bookTotal++;
                    if (bookAnno.ContainsKey(s.id))
                        if (bookAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            bookCorrect++;
                }
                else if (musicAnno.ContainsKey(s.id))
                {
                    musicTotal++;
                    if (musicAnno.ContainsKey(s.id))
                        if (musicAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            musicCorrect++;
                }
                else if (dvdAnno.ContainsKey(s.id))
                {
                    dvdTotal++;
                    if (dvdAnno.ContainsKey(s.id))
                        if (dvdAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            dvdCorrect++;
                }
                else
                {
                    //无效的id
                    Console.WriteLine("Invalid Review Id:" + s.id);
                }

            }
            // The heading is the path after its first backslash; with no backslash, IndexOf gives
            // -1 and the whole path is kept. Columns are tab-separated without padding.
            sw.WriteLine(file.Substring(file.IndexOf("\\")+1));
            sw.WriteLine("Domain\tDVD\tMusic\tBook\tTotal");
            //输出评测结果
            sw.WriteLine("Accuracy\t{0}\t{1}\t{2}\t{3}\t", 
                dvdCorrect+"/"+dvdTotal, 
                musicCorrect+"/"+musicTotal, 
                bookCorrect+"/"+bookTotal,
                (double)(dvdCorrect+musicCorrect+bookCorrect)/Math.Max(1, dvdTotal+bookTotal+musicTotal));
        }

        //评价一次提交
        private static void evaluate(string file)
        {
            // The name after the last backslash is printed before the existence check, so a
            // missing file is still named above the error message.
            Console.WriteLine(file.Substring(file.LastIndexOf("\\") + 1));
            if (!File.Exists(file))
            {
                Console.WriteLine("无法找到文件");
                return;
            }
            List<submission> sb = getSubmission(file);
            int dvdCorrect = 0, dvdTotal = 0, musicCorrect = 0, musicTotal = 0, bookCorrect = 0, bookTotal = 0;
            //评测
            foreach (submission s in sb)
            {
                // The book dictionary is checked first, then music, then dvd, so an id present in
                // more than one counts only under the first match.
                if (bookAnno.ContainsKey(s.id))
                {
                    // Both labels are trimmed and lowercased before comparing, so " Positive"
                    // matches "positive".
                    bookTotal++;
                    if (bookAnno.ContainsKey(s.id))
                        if (bookAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            bookCorrect++;
                }
                else if (musicAnno.ContainsKey(s.id))
                {
                    musicTotal++;
                    if (musicAnno.ContainsKey(s.id))
                        if (musicAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            musicCorrect++;
                }
                else if (dvdAnno.ContainsKey(s.id))
                {
                    dvdTotal++;
                    if (dvdAnno.ContainsKey(s.id))
                        if (dvdAnno[s.id].Trim().ToLower() == s.polarity.Trim().ToLower())
                            dvdCorrect++;
                }
                else
                {
                    //无效的id
                    Console.WriteLine("Invalid Review Id:" + s.id);
                }

            }

            // The domain columns print correct/total right-aligned to 9 characters. The last
            // column is overall correct over overall total, with Math.Max keeping the divisor at
            // least 1. For example, 3/4 book and 1/2 music give 4/6 ≈ 0.667, and a file with no
            // recognised ids prints 0. Ids reported as invalid are counted in no total.
            Console.WriteLine("Domain  \t      DVD\t    Music\t     Book\tTotal");
            //输出评测结果
            Console.WriteLine("Accuracy\t{0,9}\t{1,9}\t{2,9}\t{3}\t",
                dvdCorrect + "/" + dvdTotal,
                musicCorrect + "/" + musicTotal,
                bookCorrect + "/" + bookTotal,
                (double)(dvdCorrect + musicCorrect + bookCorrect) / Math.Max(1, dvdTotal + bookTotal + musicTotal));
            Console.WriteLine();
        }
        //读取结果文件
        private static List<submission> getSubmission(string file)
        {
            List<submission> res = new List<submission>();
            StreamReader sr = new StreamReader(file);
            string line = "";
            while ((line = sr.ReadLine()) != null)
            {
                // Blank or whitespace-only lines are skipped without being reported.
                if (line.Trim().Length == 0)
                    continue;
                string[] seg = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // A line without exactly four tab-separated fields is reported. One with fewer is
                // then skipped; one with more is still parsed from its third and fourth fields.
                // Empty fields are dropped before counting, so two tabs in a row shift the columns.
                if (seg.Length != 4)
                {
                    Console.WriteLine("Invalid Line:" + line);
                    if (seg.Length < 4)
                        continue;
                }
                submission s = new submission();
                // Only the third and fourth fields are read; the first two are ignored.
                s.id = seg[2];
                // The id is left-padded with zeros to at least 7 characters, for example "42"
                // becomes "0000042", and lookups use this padded form. Longer ids stay unchanged.
                while(s.id.Length < 7)
                    s.id = "0" + s.id;
                s.polarity = seg[3];
                res.Add(s);
            }
            sr.Close();
            return res;
        }



        //读取标注
        private static bool getAnnotation()
        {
            // The path is relative to the working directory, so the program must be started where
            // the annotation file sits.
            if (!File.Exists("annotation"))
            {
                Console.WriteLine("无法找到标注文件");
                return false;
            }
            StreamReader src = new StreamReader("annotation");
            string line = "";
            while ((line = src.ReadLine()) != null)
            {
                // Each line is expected to hold domain, id and polarity separated by tabs, with
                // empty fields dropped.
                string[] seg = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Any domain other than "book" or "music" goes into the dvd dictionary.
                // Dictionary.Add throws if an id repeats within one domain.
                if (seg[0] == "book")
                    bookAnno.Add(seg[1], seg[2]);
                else if (seg[0] == "music")
                    musicAnno.Add(seg[1], seg[2]);
                else
                    dvdAnno.Add(seg[1], seg[2]);
            }
            src.Close();
            // Loading succeeds only when each domain holds exactly 4000 ids; any other count
            // prints an error, and Main then stops.
            if (dvdAnno.Count == 4000 && musicAnno.Count == 4000 && bookAnno.Count == 4000)
                return true;
            else
            {
                Console.WriteLine("标注文件出错！");
                return false;
            }
        }


        //从每个类别的answer中取出答案，并生成annotation文件
        private static void writeAnswerResult()
        {
            // The annotation file is overwritten, not appended to, and written as UTF-8.
            StreamWriter annotationAnswer = new StreamWriter("annotation", false, Encoding.UTF8);
            string[] dirs = Directory.GetDirectories(@"D:\百度网盘\评测\跨语言评测\所有数据\test");
            foreach (string dir in dirs)
            {
                // The domain is the folder name after the last backslash, and it becomes the first
                // column of every line written for that folder.
                string domain = dir.Substring(dir.LastIndexOf(@"\") + 1);
                StreamReader sr = new StreamReader(dir+@"\testResult.data");
                // CR and LF are removed so the non-greedy .*? patterns, which do not cross
                // newlines without RegexOptions.Singleline, can match items that span several
                // lines.
                string ans = sr.ReadToEnd().Replace("\r","").Replace("\n","");
                sr.Close();
                string regStr = "<item>(?<item>.*?)</item>";
                MatchCollection mc = Regex.Matches(ans, regStr);
                for (int i = 0; i < mc.Count; i++)
                {
                    string item = mc[i].Groups["item"].Value;
                    // Within each item, review_id, polarity and category must appear in that order
                    // for the match to fill its groups.
                    string regStr2 = "<review_id>(?<id>.*?)</review_id>.*?<polarity>(?<polarity>.*?)</polarity>.*?<category>(?<domain>.*?)</category>";
                    Match m = Regex.Match(item, regStr2);
                    string id = m.Groups["id"].Value;
                    string polarity = m.Groups["polarity"].Value;
                    string category = m.Groups["domain"].Value;
                    // A mismatch only prints a message; the line is still written with the folder
                    // name as its domain.
                    if (category != domain)
                        Console.WriteLine("Error!");
                    annotationAnswer.WriteLine(domain + "\t" + id + "\t" + polarity);
                }
            }
            annotationAnswer.Close();
        }

        /// <summary>
        /// Holds one parsed submission line: the zero-padded review id and the submitted polarity
        /// label.
        /// </summary>
        class submission
        {
            public string id = "";
            public string domain = "";
            public string polarity = "";
        }
    }
}
