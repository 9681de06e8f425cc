using System;
using System.IO;
using System.Windows.Input;
using System.Windows.Threading;

namespace Refunctor.Commands
{
    /// <summary>The commands of the console's and the program editor's toolbars and menus.</summary>
    public static class RefunctorCommands
    {
        public static readonly RoutedUICommand LoadScriptFileCommand = Create("Load Script File", "LoadScriptFile");
        public static readonly RoutedUICommand ClearAllCommand = Create("Clear All", "ClearAll");
        public static readonly RoutedUICommand ClearHistoryCommand = Create("Clear History", "ClearHistory");
        public static readonly RoutedUICommand ResetSessionCommand = Create("Reset Session", "ResetSession");
        public static readonly RoutedUICommand OptionsCommand = Create("Options", "Options");
        public static readonly RoutedUICommand CompileCommand = Create("Compile", "Compile");
        public static readonly RoutedUICommand RunCommand = Create("Run", "Run");
        public static readonly RoutedUICommand AssemblyReferencesCommand = Create("References", "AssemblyReferences");

        static RoutedUICommand Create(string text, string name) => new RoutedUICommand(text, name, typeof(RefunctorCommands));
    }
}

namespace Refunctor
{
    /// <summary>What became of a command entered in the console.</summary>
    public enum CommandProcessStatus { Success, Error, InProgess }

    public static class FSharpControlUtils
    {
        /// <summary>
        /// Runs work on the calling (UI) thread once delay has passed, then continuation.
        /// </summary>
        public static void Dispatch(TimeSpan delay, Action work, Action continuation)
        {
            var timer = new DispatcherTimer { Interval = delay };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                work();
                continuation();
            };
            timer.Start();
        }
    }

    public static class FileUtility
    {
        /// <summary>True only for a well-formed path that names an existing folder.</summary>
        public static bool isValidPath(string path) => Directory.Exists(path);
    }
}
