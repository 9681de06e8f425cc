using System;
using System.Diagnostics;
using System.Windows.Media;
using Microsoft.FSharp.Core;
using Refunctor;

namespace FileEditing
{
    /// <summary>The console's commands that are not built in: colours, and F# for fsi.</summary>
    static class ConsoleCommands
    {
        /// <summary>Some brush for a colour name or #hex that WPF reads, else None.</summary>
        internal static FSharpOption<Brush> TryParseBrush(string text)
        {
            try
            {
                return FSharpOption<Brush>.Some((Brush)new BrushConverter().ConvertFromString(text));
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the command to the running fsi; ReadAll then brings its reply into the console
        /// as it arrives. Error when no fsi runs.
        /// </summary>
        internal static CommandProcessStatus HandleCustomCommand(InteractiveConsole console, string cmd)
        {
            if (!IsRunning(console.fsiProcess))
                return CommandProcessStatus.Error;
            console.fsiProcess.StandardInput.WriteLine(cmd);
            console.fsiProcess.StandardInput.Flush();
            ReadReply(console, false, 0);
            return CommandProcessStatus.Success;
        }

        // Reads fsi's output every 100 ms while fsi runs: until a second passes without more once
        // the reply has begun, or for a minute while none comes.
        static void ReadReply(InteractiveConsole console, bool replied, int quietReads)
        {
            var read = false;
            FSharpControlUtils.Dispatch(TimeSpan.FromMilliseconds(100),
                () =>
                {
                    var end = console.EndOffset;
                    console.ReadAll();
                    read = console.EndOffset != end;
                },
                () =>
                {
                    replied |= read;
                    quietReads = read ? 0 : quietReads + 1;
                    if (IsRunning(console.fsiProcess) && quietReads < (replied ? 10 : 600))
                        ReadReply(console, replied, quietReads);
                });
        }

        static bool IsRunning(Process fsi)
        {
            try
            {
                return !fsi.HasExited;
            }
            catch (InvalidOperationException)
            {
                // Never started: the interpreter was not found.
                return false;
            }
        }
    }
}
