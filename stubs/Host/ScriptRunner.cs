// Stand-in for CODESYS (the host program): runs the --script lines through the host session and prints the results.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CoDeSysHost
{
    /// <summary>
    /// One action a line; words are split at blanks, "double quotes" keep blanks. Lines starting with # are comments.
    /// <code>
    /// select PATH                          the node for add/open/remove/rename (PATH: Device/Application/X, or a name)
    /// add FACTORY NAME [Control=Value ...] adds an object below the selected node through the factory named FACTORY
    /// open [PATH]                          opens the editor of the object (it becomes the current editor)
    /// set CONTROL VALUE                    sets a control of the current editor by Name (text, or true/false for a check box;
    ///                                      \n in VALUE is a line break; a button is clicked, see below)
    /// close                                closes the current editor (Save)
    /// command NAME [SUBCOMMAND]            runs a command (a list command's subcommand by text or index; Cut, Copy, Paste
    ///                                      work on the selected node); a disabled command is not run but reported
    /// build | login | logout | dump
    /// remove [PATH] | rename [PATH] NEWNAME
    /// wait [MS]                            lets the window and background work run (default 500 ms)
    /// </code>
    /// A button's value (in set or add) names, separated by commas, the kinematic blocks that the selectors opened by its
    /// click take in order: add Robot R2 SelectKinematicButton=Kin_Gantry3,Kin_Wrist3
    /// </summary>
    public sealed class ScriptRunner
    {
        private readonly HostSession _session;
        private readonly TextWriter _out;
        private readonly Action _refresh;

        public ScriptRunner(HostSession session, TextWriter output, Action refresh = null)
        {
            _session = session;
            _out = output;
            _refresh = refresh ?? (() => { });
        }

        /// <summary>Runs all lines, then dumps; returns the number of lines that failed.</summary>
        public int Run(IEnumerable<string> lines)
        {
            int failed = 0;
            foreach (var line in lines.Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                _out.WriteLine("> " + line);
                try
                {
                    Execute(Split(line));
                }
                catch (Exception e)
                {
                    failed++;
                    while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
                    _out.WriteLine("! " + e.GetType().Name + ": " + e.Message);
                }
                _refresh();
                _out.Flush();
            }
            _out.WriteLine("> (end)");
            Dump();
            return failed;
        }

        public void Execute(IList<string> w)
        {
            string Arg(int i) => i < w.Count ? w[i] : null;
            Guid PathOr(int i) => Arg(i) == null ? _session.SelectedGuid : Resolve(Arg(i));
            switch (w[0].ToLowerInvariant())
            {
                case "select":
                    _session.Select(Resolve(Arg(1)));
                    break;
                case "add":
                    var values = w.Skip(3).Select(v => v.Split(new[] { '=' }, 2))
                        .Select(kv => new KeyValuePair<string, string>(kv[0], kv.Length > 1 ? kv[1] : "")).ToList();
                    _session.Add(_session.SelectedGuid, Need(Arg(1), "factory name"), Need(Arg(2), "object name"), values);
                    break;
                case "open":
                    _session.Open(PathOr(1));
                    break;
                case "set":
                    var editor = _session.CurrentEditor ?? throw new InvalidOperationException("No editor is open.");
                    HostSession.SetControl(editor.View.Control, Need(Arg(1), "control name"), (Arg(2) ?? "").Replace("\\n", Environment.NewLine));
                    break;
                case "close":
                    _session.Close(_session.CurrentEditor ?? throw new InvalidOperationException("No editor is open."));
                    break;
                case "command":
                    var command = _session.FindCommand(Need(Arg(1), "command name"));
                    if (!_session.IsEnabled(command))
                    {
                        _out.WriteLine($"'{command.Name}' is disabled.");
                        break;
                    }
                    _session.Execute(command, HostSession.SubcommandIndex(command, Arg(2)));
                    break;
                case "build":
                    _out.Write(_session.Build());
                    break;
                case "login":
                    _session.Login();
                    break;
                case "logout":
                    _session.Logout();
                    break;
                case "remove":
                    _session.Remove(PathOr(1));
                    break;
                case "rename":
                    if (w.Count > 2) _session.Rename(Resolve(w[1]), w[2]);
                    else _session.Rename(_session.SelectedGuid, Need(Arg(1), "new name"));
                    break;
                case "dump":
                    Dump();
                    break;
                case "wait":
                    Wait(int.Parse(Arg(1) ?? "500"));
                    break;
                default:
                    throw new ArgumentException("Unknown action '" + w[0] + "'.");
            }
        }

        /// <summary>Prints the project tree, the messages and the language model text of the last build.</summary>
        public void Dump()
        {
            _out.WriteLine("--- project tree ---");
            _out.Write(_session.DumpTree());
            _out.WriteLine("--- messages ---");
            _out.Write(_session.DumpMessages());
            _out.WriteLine("--- language models (last build) ---");
            _out.Write(_session.LastBuildText);
            _out.WriteLine("---");
            _out.Flush();
        }

        private Guid Resolve(string path)
        {
            var g = _session.Find(Need(path, "object path"));
            return g != Guid.Empty ? g : throw new ArgumentException("No object '" + path + "'.");
        }

        private static string Need(string value, string what) => value ?? throw new ArgumentException("Missing " + what + ".");

        private static void Wait(int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        public static List<string> Split(string line)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (any) words.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else { current.Append(c); any = true; }
            }
            if (any) words.Add(current.ToString());
            return words;
        }
    }
}
