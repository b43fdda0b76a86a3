using System;
using System.Windows.Forms;
using System.IO;

namespace Creed_Arena
{
#if WINDOWS || XBOX
    static class Program
    {
        // True while the restarted game runs: a crash in it ends the program instead of restarting
        // again, so a crash on every start cannot restart forever.
        static bool restarting;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            Run();
        }

        public static void Run()
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                CreedArena game = new CreedArena();
                game.Run();
            }
            else
            {
                try
                {
                    CreedArena game = new CreedArena();
                    game.Run();
                }
                catch (Exception e)
                {
                    // File export:
                    string output;
                    output = e.Message;
                    output += "\n\n" + e.StackTrace;
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Creed Arena\ErrorReport.txt";
                    StreamWriter writer = new StreamWriter(path);
                    writer.WriteLine(output);
                    writer.Close();

                    string fullPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Creed Arena\retry.dat";
                    bool retryExisted = File.Exists(fullPath);
                    writer = new StreamWriter(fullPath);

                    if (retryExisted)
                    {
                        writer.WriteLine("1");
                    }
                    else
                    {
                        writer.WriteLine("2");
                    }
                    writer.Close();

                    if (restarting)
                        return;
                    MessageBox.Show(
                         "There was a problem changing screen mode. " +
                         "Creed Arena is now restarting.", "Attention");
                    restarting = true;
                    try { Run(); }
                    finally { restarting = false; }
                }
            }
        }
    }
#endif
}
