using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace yarudora_script_merge
{
    class Program
    {
        class BeforeAfter
        {
            public string jap;
            public string eng;
        }

        static void Main(string[] args)
        {
            // Registering the code-pages provider makes Encoding.GetEncoding("SJIS") available on
            // .NET Core, where it would otherwise throw, and every read and write below uses that
            // encoding.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            if (File.Exists("missing.txt"))
                File.Delete("missing.txt");

            // missing.txt is recreated on each run and collects every dialogue line that had no
            // dictionary entry, across all processed files.
            StreamWriter writeMiss = new StreamWriter("missing.txt", false, Encoding.GetEncoding("SJIS"));

            List<BeforeAfter> dictionary = new List<BeforeAfter>();

            // The arguments are, in order, the master translation file, the root folder of source
            // scripts and the root folder for output; fewer than three arguments throws.
            string masterfile = args[0];
            string rootFolder = args[1];
            string translated = args[2];

            string[] lines = File.ReadAllLines(masterfile, Encoding.GetEncoding("SJIS"));

            string jap = "";
            string eng = "";
            // Lines are paired into entries: the first non-empty line not starting with "//" is
            // the Japanese side, the second is the English side, and "{end}" stores the pair. For
            // example, "A", "", "B", "{end}" yields jap "A", eng "B". A third text line before
            // "{end}" throws with its index, and lines after the last "{end}" are never stored.
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];

                if( line == "{end}")
                {
                    dictionary.Add(new BeforeAfter()
                    {
                        jap = jap,
                        eng = eng
                    });

                    jap = "";
                    eng = "";
                }
                else if(line.IndexOf("//") != 0)
                {
                    if(!string.IsNullOrEmpty(line) && string.IsNullOrEmpty(jap))
                    {
                        jap = line;
                    }
                    else if (!string.IsNullOrEmpty(line) && string.IsNullOrEmpty(eng))
                        eng = line;
                    else if (!string.IsNullOrEmpty(line))
                        throw new Exception(i.ToString() + " : DANGER WILL ROBINSON! DANGER!");
                }
            }

            // Each file under rootFolder is mirrored into the translated folder, with its path
            // built by replacing the rootFolder text.
            foreach(string file in Directory.GetFiles(rootFolder, "*", SearchOption.AllDirectories))
            {
                string[] toProc = File.ReadAllLines(file, Encoding.GetEncoding("SJIS"));

                FileInfo fi = new FileInfo(file);

                if(File.Exists(file.Replace(rootFolder, translated)))
                    File.Delete(file.Replace(rootFolder, translated));
                if (!Directory.Exists(Path.GetDirectoryName(file.Replace(rootFolder, translated))))
                    Directory.CreateDirectory(Path.GetDirectoryName(file.Replace(rootFolder, translated)));

                StreamWriter output = new StreamWriter(file.Replace(rootFolder, translated), false, Encoding.GetEncoding("SJIS"));

                // The index is advanced inside the loop, because a #WRITE block consumes several
                // lines at once.
                for (int i = 0; i < toProc.Length; )
                {
                    // A #WRITE line without APTR or BPTR opens a block that runs through the line
                    // containing "<$00>", or to the end of the file.
                    if (toProc[i].StartsWith("#WRITE") && !toProc[i].Contains("APTR") && !toProc[i].Contains("BPTR"))
                    {
                        // start of a written sentence
                        bool toTranslate = false;
                        List<string> pass = new List<string>();

                        int j = i;
                        for (; j < toProc.Length; j++)
                        {
                            // Only non-empty lines not starting with '#', '/' or '<' are treated
                            // as dialogue to look up.
                            if (toProc[j].Length > 0 && toProc[j][0] != '#' && toProc[j][0] != '/' && toProc[j][0] != '<')
                            {
                                // SingleOrDefault throws if two dictionary entries share the same
                                // Japanese text.
                                BeforeAfter find = dictionary.Where(x => x.jap == toProc[j]).SingleOrDefault();
                                if (find == null)
                                {
                                    pass.Add(toProc[j]);
                                    writeMiss.WriteLine(fi.Name + ";" + toProc[j] + "\n\n");
                                }
                                else
                                {
                                    // An English side that is empty or itself starts with "//"
                                    // counts as untranslated, so the original line passes through
                                    // unchanged and does not set toTranslate.
                                    if(!string.IsNullOrEmpty(find.eng) && !find.eng.StartsWith("//"))
                                    {
                                        // The original line is kept as a comment directly above
                                        // its English replacement.
                                        pass.Add("//" + toProc[j]);
                                        pass.Add(find.eng);
                                        toTranslate = true;
                                    }
                                    else
                                    {
                                        pass.Add(toProc[j]);
                                    }
                                }
                            }
                            else
                            {
                                pass.Add(toProc[j]);
                            }

                            if (toProc[j].Contains("<$00>"))
                                break;
                        }

                        // When no line in the block was replaced, every line is commented out and
                        // a closing "//" line is added.
                        if(!toTranslate)
                        {
                            for (int k = 0; k < pass.Count; k++)
                                pass[k] = "//" + pass[k];

                            pass.Add("//");
                        }

                        foreach (string todo in pass)
                            output.Write(todo + "\n");

                        if (toTranslate)
                            output.Write("\n");

                        // Resumes after the "<$00>" line; if the block ran to the end, i exceeds
                        // the length and the loop ends.
                        i = j + 1;
                    }
                    else
                    {
                        // Lines are rewritten with "\n" endings regardless of the source's line
                        // endings.
                        output.Write(toProc[i] + "\n");
                        i++;
                    }
                }

                // Closing flushes the buffered output; files are written one at a time.
                output.Write("\n");
                output.Close();
            }

            writeMiss.Close();
        }
    }
}
