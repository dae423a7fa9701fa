// Stand-in for CODESYS (the host program): entry point; shows the window, or runs a script on it with --script FILE.
using System;
using System.IO;
using System.Windows.Forms;

namespace CoDeSysHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            var i = Array.IndexOf(args, "--script");
            var script = i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            if (i >= 0 && script == null)
            {
                Console.Error.WriteLine("usage: CODESYS.exe [--script FILE]");
                return 2;
            }
            var lines = script != null ? File.ReadAllLines(script) : null;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.ThreadException += (s, e) => Console.Error.WriteLine("Unhandled: " + e.Exception);
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            using (var session = HostSession.Start())
            using (var form = new MainForm(session))
            {
                if (lines == null)
                {
                    Application.Run(form);
                    return 0;
                }
                int failed = 0;
                var answerer = new DialogAnswerer { Ignore = form };
                answerer.Answered += (caption, text) => Console.Out.WriteLine("[dialog] " + caption + ": " + text);
                form.Shown += (s, e) => form.BeginInvoke(new Action(() =>
                {
                    failed = new ScriptRunner(session, Console.Out, form.RefreshAll).Run(lines);
                    answerer.Dispose();
                    form.Close();
                }));
                Application.Run(form);
                return failed == 0 ? 0 : 1;
            }
        }
    }
}
