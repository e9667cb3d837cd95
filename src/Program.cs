using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Mango.Packer.Release
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

            try
            {
                Console2.printn("Welcome To RE Packer.");
                Console2.printn("Please wait until the operations complete.");

                var CurrentDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                var mainFolder = Path.DirectorySeparatorChar == '\\' ? "C:\\AppRelease" : "/AppRelease";
                var mainTargetDirectory = mainFolder + "\\" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetRandomFileName();

                if (!Directory.Exists(mainFolder))
                {
                    Directory.CreateDirectory(mainFolder);
                    Console2.printn("Create Directory " + mainFolder);
                }

                if (!Directory.Exists(mainTargetDirectory))
                {
                    Directory.CreateDirectory(mainTargetDirectory);
                    Console2.printn("Create Directory " + mainTargetDirectory);
                }
                else
                {
                    Console2.printn("Found Directory " + mainFolder);
                }

                var SolutionDirectory = Directory.GetParent(CurrentDirectory).FullName;
                var WebConfig = CurrentDirectory + @"\web.config";
                if (!File.Exists(WebConfig)) { throw new Exception("Web.config not found."); }




                string e = "exclude.txt";
                ProcessXcopy(CurrentDirectory, mainTargetDirectory, e);
                if (File.Exists(mainTargetDirectory + @"\web.config"))
                {
                    File.Delete(mainTargetDirectory + @"\web.config");
                    Console2.printn("Delete Web.Config");
                }

                //create build version file
                File.WriteAllText(mainTargetDirectory + @"\buildversion.txt", DateTime.Today.ToString("yyyyMMdd"));


                Console2.printn("Create zip file .... Please wait ...........");


                string prefix = DateTime.Today.ToString("yyyyMMdd");
                var t = new DirectoryInfo(mainFolder).GetFiles().Where(x => Path.GetFileNameWithoutExtension(x.FullName).StartsWith(prefix))
                            .Select(x => Path.GetFileNameWithoutExtension(x.FullName)).OrderByDescending(x => x).FirstOrDefault();
                string ext = prefix;
                if (!string.IsNullOrEmpty(t))
                {
                    var vl = t.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries);
                    ext = ext + "_" + (int.Parse(vl[1].Substring(0, 2)) + 1).ToString("00");
                }
                else
                {
                    ext = ext + "_00";
                }
                ext = ext + ".zip";
                ZipFile.CreateFromDirectory(mainTargetDirectory, mainFolder + @"\" + ext);
                Directory.Delete(mainTargetDirectory, true);
                System.Diagnostics.Process.Start("explorer.exe", mainFolder);
                Console2.printn("Done");

            }
            catch (Exception ex)
            {
                Console2.printn("Error: " + ex.Message);
                Console2.printn("Exit");
                Console2.ReadInput();
            }
        }

        private static void ProcessXcopy(string SolutionDirectory, string TargetDirectory, string exclude = null)
        {
            System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();
            procStartInfo.CreateNoWindow = false;
            procStartInfo.UseShellExecute = false;
            procStartInfo.FileName = "xcopy";
            procStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            procStartInfo.Arguments = "\"" + SolutionDirectory + "\\*.*\" " + "\"" + TargetDirectory + "\" /e /y /I";

            if (!string.IsNullOrEmpty(exclude))
            {
                procStartInfo.Arguments = procStartInfo.Arguments + " /exclude:" + exclude;
            }

            try
            {
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(procStartInfo))
                    process.WaitForExit();
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }
    }
    public static class Console2
    {
        public static void print(string text)
        {
            Console.Write(text);
        }

        public static void printn(string text)
        {
            Console.WriteLine(text);
        }

        public static string ReadInput()
        {
            return Console.ReadLine();
        }
    }

}
