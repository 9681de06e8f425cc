/*
 * Hosts an interactive F# session inside a WPF control. A child process is started with redirected
 * streams, and its output and error lines are queued from the process reader threads; ReadAll
 * later drains that queue into an AvalonEdit editor. Editor text before a read-only boundary is
 * the transcript, and text after it is the command being typed. HandleInput handles key presses:
 * it walks the command history or hands finished commands to AcceptCommand. AcceptCommand handles
 * clear, reset, colour, font size and highlighting directives locally and passes other finished
 * commands to ConsoleCommands.HandleCustomCommand.
 */
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using System.Text;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using System.Collections.Concurrent;

namespace Refunctor
{
    [Serializable]
    internal sealed class InteractiveConsole : ContentControl
    {
        /// <summary>
        /// The same Process object is reused across restarts, so InitFSIProcess overwrites its
        /// StartInfo before each Start.
        /// </summary>
        internal Process fsiProcess = new Process();
        /// <summary>
        /// The reader threads fill this through dataOrErrorhandler, and ReadAll drains it while
        /// editing the document, so a concurrent queue lets both sides use it without a lock.
        /// </summary>
        ConcurrentQueue<string> outputQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// ClearConsole sets this so HandleInput can tell, after AcceptCommand returns, that the
        /// document was wiped and a prompt was already appended.
        /// </summary>
        bool cleared = false;
        /// <summary>
        /// Holds trimmed commands in submit order; both Success and Error results are recorded.
        /// </summary>
        List<string> history = new List<string>();
        /// <summary>
        /// Ranges from 0 to history.Count, where Count is the empty slot after the newest entry.
        /// With three entries, Up from 3 gives 2, 1, 0 and then stays at 0; Down climbs back to 3,
        /// which empties the command.
        /// </summary>
        int historyPointer = 0;
        /// <summary>
        /// ReadAll strips up to expectedPrompts + 1 leading "&gt; " prompts and then resets this to
        /// zero.
        /// </summary>
        int expectedPrompts = 0;
        /// <summary>
        /// False while no interpreter could be started. It gates the load-script command and tells
        /// RestartFSIProcess there is no running process to detach.
        /// </summary>
        private bool canScriptFileLoaded = true;

        /// <summary>
        /// One delegate serves both stdout and stderr, so both streams land in one queue in arrival
        /// order. It is kept in a field so the identical delegate can be removed on restart.
        /// </summary>
        DataReceivedEventHandler dataOrErrorhandler;

        TextEditor editor;
        ToolBar toolbar;
        /// <summary>
        /// SetSetting replaces and persists this; InitFSIProcess reads the interpreter path and
        /// arguments from it.
        /// </summary>
        internal Options.InteractiveOption setting;

        public InteractiveConsole()
        {
            // Runs on the process reader threads, so it only enqueues and never touches the
            // editor; a null Data marks the end of a stream and is dropped.
            this.dataOrErrorhandler = (s, e) =>
            {
                if (e.Data != null)
                {
                    var data = e.Data;
                    // Only a "> " prompt at the start of a line splits it: an empty line and the
                    // text after it are queued. "> a> b" queues "" and "a> b", and a marker
                    // further along, as in "a> b", stays in the line.
                    if (data.StartsWith("> ", StringComparison.Ordinal)) //signal of error or something else happened
                    {
                        // In ReadAll the empty entry becomes a blank line ahead of the text that
                        // followed the prompt.
                        outputQueue.Enqueue(string.Empty);
                        outputQueue.Enqueue(data.Substring(2));
                    }
                    else
                        outputQueue.Enqueue(e.Data);
                } 
            };

            //Control
            this.InitializeComponents();
            // InitializeComponents creates the editor that every later step uses. SetSetting must
            // come before InitFSIProcess, which reads the path and arguments from setting.
            this.BindCommands();
            // The first prompt sets the read-only boundary at offset 2, so typing is possible only
            // after "> ".
            this.AppendPrompt();
            this.SetSetting(Options.InteractiveOption.Load()); //Set to the current settings
            this.InitFSIProcess();
            this.editor.TextArea.Focus();
        }

        /// <summary>
        /// Editor options take effect at once and are saved. The running process keeps its old path
        /// and arguments until RestartFSIProcess starts a new one.
        /// </summary>
        internal void SetSetting(Options.InteractiveOption options)
        {
            setting = options;
            UI.applyEditorOption(this.editor, setting.EditorSettings);
            setting.Save();
        }

        /// <summary>
        /// The text is appended after any partly typed command and joined to it. The result is what
        /// HandleInput gives for Enter: true when AcceptCommand reports Success.
        /// </summary>
        internal bool InjectCommand(string cmd)
        {
            editor.AppendText(cmd); //Inject the command into the editor
            return this.HandleInput(Key.Enter); //Simulate pressing the Enter Key
        }

        /// <summary>
        /// Returns InProgess while the trimmed text lacks a closing ";;", which leaves multi-line
        /// input in the editor. Text starting with "#" is checked against the local directives in
        /// turn, and the first match wins. Anything unmatched goes to HandleCustomCommand in its
        /// original form; a leading space before "#" skips the local directives.
        /// </summary>
        CommandProcessStatus AcceptCommand(string cmd)
        {
            var t = cmd;
            if (cmd.Trim().EndsWith(";;", StringComparison.Ordinal)) //accept or cancel commands must ending with ";;"
            {
                if (t.StartsWith("#")) //This is a hint that we need to check if this is a valid refunctor command
                {
                    t = Regex.Replace(cmd, @"\s", string.Empty); //Remove all white spaces. For now we only support one command line
                    // Matching is case-insensitive, and so are parameter values: "#CLS;;" clears,
                    // and "#HL \"ON\";;" becomes "#hl\"on\";;" and is read as on.
                    var tl = t.ToLower();

                    //RESET
                    if (IsQuitCommand(tl))
                    {
                        this.RestartFSIProcess();
                        return CommandProcessStatus.Success;
                    }
                    else if (IsClearCommand(tl)) //Clear the console
                    {
                        this.ClearConsole();
                        return CommandProcessStatus.Success;
                    }

                    //STYLING
                    //BG Color
                    var bgc = TryParseCustomCommand("#bgc", tl);
                    if (bgc != null)
                    {
                        // A value that TryParseBrush cannot turn into a brush returns Error here
                        // instead of falling through to the later directives.
                        var brush = FileEditing.ConsoleCommands.TryParseBrush(bgc.Value.Item2);
                        if (brush != null)
                        {
                            this.editor.Background = brush.Value;
                            return CommandProcessStatus.Success;
                        }
                        return CommandProcessStatus.Error;
                    }

                    //FG Color
                    var fgc = TryParseCustomCommand("#fgc", tl);
                    if (fgc != null)
                    {
                        var brush = FileEditing.ConsoleCommands.TryParseBrush(fgc.Value.Item2);
                        if (brush != null)
                        {
                            this.editor.Foreground = brush.Value;
                            return CommandProcessStatus.Success;
                        }
                        return CommandProcessStatus.Error;
                    }

                    //Font Size
                    var fz = TryParseCustomCommand("#fz", tl);
                    if (fz != null)
                    {
                        // The value is parsed with current culture rules; "#fz \"14\";;" sets a
                        // font size of 14.
                        double size = 0d;
                        if (double.TryParse(fz.Value.Item2, out size))
                        {
                            this.editor.FontSize = size;
                            return CommandProcessStatus.Success;
                        }
                        return CommandProcessStatus.Error;
                    }

                    //Syntax Highlighting
                    var hl = TryParseCustomCommand("#hl", tl);
                    if (hl != null)
                    {
                        // Whitespace is already gone and the text is lower-cased, so only exactly
                        // "on" or "off" is accepted; any other value gives Error.
                        var mode = hl.Value.Item2.Trim();
                        if (string.Equals(mode, "on"))
                        {
                            // Looks up the definition registered under "F#" in AvalonEdit's
                            // HighlightingManager.
                            this.editor.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("F#");
                            return CommandProcessStatus.Success;
                        }
                        if (string.Equals(mode, "off"))
                        {
                            this.editor.SyntaxHighlighting = null;
                            return CommandProcessStatus.Success;
                        }
                        return CommandProcessStatus.Error;
                    }

                    // Passes the original cmd, not the stripped t, so the external handler sees
                    // the user's spacing and case.
                    return FileEditing.ConsoleCommands.HandleCustomCommand(this, cmd); //the command we don't care about
                }
                else
                    return FileEditing.ConsoleCommands.HandleCustomCommand(this, cmd);
            }
            else
                return CommandProcessStatus.InProgess; //remain in the editor
        }

        /// <summary>
        /// Uses the default path when the setting is blank. If that file exists, both streams are
        /// wired to the shared handler and asynchronous reads start, so output begins arriving in
        /// outputQueue. Otherwise an explanation is inserted at offset 0 and canScriptFileLoaded is
        /// cleared.
        /// </summary>
        internal void InitFSIProcess()
        {
            var path = setting.InteractivePath;
            if (string.IsNullOrWhiteSpace(setting.InteractivePath))
                path = Options.InteractiveOption.Default.InteractivePath;
            // The message below names the path that was checked, the fallback when none is set.
            if (File.Exists(path))
            {
                //Init and launch fsi
                fsiProcess.StartInfo.FileName = path;
                // Process requires UseShellExecute to be false before any standard stream can be
                // redirected.
                fsiProcess.StartInfo.UseShellExecute = false;
                fsiProcess.StartInfo.CreateNoWindow = true;
                this.fsiProcess.StartInfo.RedirectStandardError = true;
                this.fsiProcess.StartInfo.RedirectStandardInput = true;
                this.fsiProcess.StartInfo.RedirectStandardOutput = true;
                fsiProcess.EnableRaisingEvents = true;
                fsiProcess.StartInfo.Arguments = setting.Arguments;
                fsiProcess.OutputDataReceived += dataOrErrorhandler;
                fsiProcess.ErrorDataReceived += dataOrErrorhandler;
                fsiProcess.Start();
                // The asynchronous reads can begin only after Start; from then on each line of
                // either stream arrives through dataOrErrorhandler.
                fsiProcess.BeginErrorReadLine();
                fsiProcess.BeginOutputReadLine();
                this.canScriptFileLoaded = true;
            }
            else //cannot locate fsi.exe. notifies user and use default values 
            {
                this.canScriptFileLoaded = false;
                // Highlighting is switched off so the message is shown as plain text.
                this.editor.SyntaxHighlighting = null;
                this.editor.Document.Insert(0,
                    "Refunctor cannot locate " + path + " in your machine."
                    + Environment.NewLine + "Please locate fsi.exe in Options dialog."
                    + Environment.NewLine + "Or please make sure to install fsharp. Please visit http://www.fsharp.net for more info. ");
            }
        }

        internal void RestartFSIProcess()
        {
            // A process that was started gets detached, even when it has exited by itself, so the
            // reads can begin again and InitFSIProcess does not add the handlers twice. The
            // handlers are removed first so the old process cannot feed the queue. Only a process
            // that is still running gets killed.
            if (canScriptFileLoaded)
            {
                fsiProcess.CancelErrorRead();
                fsiProcess.CancelOutputRead();
                fsiProcess.ErrorDataReceived -= dataOrErrorhandler; 
                fsiProcess.OutputDataReceived -= dataOrErrorhandler;
                // Killing and then waiting blocks until the process has exited, so InitFSIProcess
                // starts the same object again only once it is no longer running.
                if (!fsiProcess.HasExited)
                {
                    fsiProcess.Kill();
                    fsiProcess.WaitForExit();
                }
            }
            // ClearConsole appends a fresh prompt, so a not-found message from InitFSIProcess is
            // inserted ahead of it.
            ClearConsole();
            //Start new process
            this.InitFSIProcess();
        }

        /// <summary>
        /// Reads or writes, by reflection, the EndOffset property of whatever read-only section
        /// provider the editor holds; text before this offset cannot be edited. A provider without
        /// that property makes InvokeMember throw.
        /// </summary>
        internal int EndOffset
        {
            get
            {
                object readOnlySectionProvider = editor.TextArea.ReadOnlySectionProvider;
                return (int)readOnlySectionProvider.GetType().InvokeMember("EndOffset", BindingFlags.GetProperty, null, readOnlySectionProvider, new object[0]);
            }
            set
            {
                object readOnlySectionProvider = editor.TextArea.ReadOnlySectionProvider;
                readOnlySectionProvider.GetType().InvokeMember("EndOffset", BindingFlags.SetProperty, null, readOnlySectionProvider, new object[] { value });
            }
        }

        /// <summary>
        /// Empties the whole document, transcript included, and appends a new prompt, so EndOffset
        /// becomes 2; the history is kept.
        /// </summary>
        internal void ClearConsole()
        {
            editor.Document.Text = string.Empty;
            // HandleInput reads this after AcceptCommand and skips its own newline and prompt,
            // because this method already added one.
            cleared = true;
            this.AppendPrompt();
        }

        /// <summary>
        /// Spans from the read-only boundary to the end of the document. With the document "&gt;
        /// 1+1;;" and EndOffset 2, it reads "1+1;;", and setting it replaces only that tail.
        /// </summary>
        internal string CommandText //current command
        {
            get
            {
                return editor.Document.GetText(new TextSegment { StartOffset = this.EndOffset, EndOffset = editor.Document.TextLength });
            }
            set
            {
                editor.Document.Replace(new TextSegment { StartOffset = this.EndOffset, EndOffset = editor.Document.TextLength }, value);
            }
        }

        /// <summary>
        /// Returns true when the key was fully handled, so the KeyDown hook marks it Handled; false
        /// leaves the key to the editor's normal behaviour.
        /// </summary>
        internal bool HandleInput(Key key)
        {
            //Handle History and Clearing
            switch (key)
            {
                case Key.Delete:
                case Key.Back:
                    // Delete or Backspace clears the console only when the selection covers the
                    // entire document; otherwise the editor deletes as usual within the read-only
                    // rules.
                    if (editor.SelectionStart == 0 && editor.SelectionLength == editor.Document.TextLength)
                    {
                        this.ClearConsole();
                        return true;
                    }
                    return false;

                case Key.Up:
                    // Shift+Up is left to the editor unchanged.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return false;
                    }

                    try
                    {
                        // With an empty history the pointer stays at 0, which equals Count, so the
                        // command area is emptied.
                        historyPointer = Math.Max(historyPointer - 1, 0);
                        if (historyPointer == history.Count)
                            CommandText = string.Empty;
                        else
                            CommandText = history[historyPointer];
                        editor.ScrollToEnd();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
        
                case Key.Down:
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return false;
                    }

                    try
                    {
                        // Math.Min stops at Count, the empty slot past the newest entry, so one
                        // Down from Count - 1 clears the command.
                        historyPointer = Math.Min(historyPointer + 1, history.Count);
                        if (historyPointer == history.Count)
                            CommandText = string.Empty;
                        else
                            CommandText = history[historyPointer];
                        editor.ScrollToEnd();
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                
                case Key.Enter:
                    // Shift+Enter is passed to the editor instead of submitting the command.
                    if (Keyboard.Modifiers == ModifierKeys.Shift)
                    {
                        return false;
                    }
                    
                    //Capture and submit the current command
                    var cmd = this.CommandText;
                    // Reset before AcceptCommand, so a true value afterwards means this command
                    // cleared the document.
                    this.cleared = false;

                    //Aceept the current command in the editor
                    var doc = editor.Document;
                    var status = this.AcceptCommand(cmd);
                    switch (status)
                    {
                        // If the command did not clear the console, a line break is ensured before
                        // the new prompt. After a clear, ClearConsole has already appended the
                        // prompt, so only the command area is emptied.
                        case CommandProcessStatus.Success:
                            if (!cleared)
                            {
                                //Handle editor new line 
                                if (doc.GetCharAt(doc.TextLength - 1) != '\n')
                                    doc.Insert(doc.TextLength, Environment.NewLine);
                                this.AppendPrompt();
                                // Puts the caret at the end, right after the new prompt.
                                editor.Select(doc.TextLength, 0);
                            }
                            else
                                this.CommandText = string.Empty;
                            
                            cleared = false;

                            //Append to history
                            this.history.Add(cmd.Trim());
                            this.historyPointer = this.history.Count;
                            editor.ScrollToEnd();
                            return true;

                        // Appends the message and a fresh prompt, and records the command as
                        // Success does, but returns false, so the key is not marked handled.
                        case CommandProcessStatus.Error:
                            //error: command is not valid or there're errors in output
                            editor.AppendText("\n\n--> Invalid command or parameter!\n\n");
                            this.AppendPrompt();
                            editor.Select(doc.TextLength, 0);
                            
                            //Append to history
                            this.history.Add(cmd.Trim());
                            this.historyPointer = this.history.Count;
                            editor.ScrollToEnd();
                            return false;

                        // InProgess lands here: Enter is not handled, the editor gets it, and the
                        // command continues on the next line.
                        default:
                            return false;
                    }

                default:
                    return false;
            }
        }

        /// <summary>
        /// Drains every queued line into one block and strips leading "&gt; " prompts from it. The
        /// block is inserted just before the current prompt, so output appears above the line being
        /// typed, and EndOffset then moves by the inserted length to stay right after the prompt.
        /// </summary>
        internal void ReadAll()
        {
            var sb = new StringBuilder();
            //Read ALL
            while (outputQueue.Count > 0)
            {
                // Reader threads may keep enqueuing while this loop runs, and such lines are
                // drained in the same pass.
                string result = null;
                outputQueue.TryDequeue(out result);
                sb.AppendLine(result);
            }
            //Trim the prompts
            int idxOfNextCommand = 0;
            {
                var n = 0;
                // Checks expectedPrompts + 1 positions. With expectedPrompts 0, the text "> > 3"
                // loses only its first "> " and "> 3" remains; with 1, both go and "3" remains.
                while (n <= expectedPrompts)
                {
                    if (idxOfNextCommand + 1 < sb.Length
                        && sb[idxOfNextCommand] == '>'
                        && sb[idxOfNextCommand + 1 ]== ' ')
                        idxOfNextCommand += 2;

                    n++;
                }           
            }
            expectedPrompts = 0; //back to base 0

            // Each line was added with AppendLine, so the block ends with a line break and the
            // prompt after it starts its own line.
            var resultString = sb.ToString(idxOfNextCommand, sb.Length - idxOfNextCommand);
            // Subtracting the prompt's length points at the start of "> ", which AppendPrompt
            // placed just before the boundary.
            editor.Document.Insert(this.EndOffset - "> ".Length, resultString);
            editor.ScrollToEnd();
            this.EndOffset += resultString.Length;
        }

        /// <summary>
        /// Appends "&gt; ", makes everything up to the new end read-only, and clears the undo stack
        /// so Undo cannot reach back into the transcript or the prompt.
        /// </summary>
        void AppendPrompt()
        {
            //Begin of line
            editor.AppendText("> ");
            this.SetReadonly();
            editor.Document.UndoStack.ClearAll();
        }

        /// <summary>
        /// Performs the same reflective write as the EndOffset setter, using the current document
        /// length.
        /// </summary>
        void SetReadonly()
        {
            object readOnlySectionProvider = editor.TextArea.ReadOnlySectionProvider;
            readOnlySectionProvider.GetType().InvokeMember("EndOffset", BindingFlags.SetProperty, null, readOnlySectionProvider, new object[] { editor.Document.TextLength });
        }

        /// <summary>
        /// Hands both item arrays to UI helpers. The editor from UI.getEditor is wrapped in a
        /// border and placed in a star-sized grid row below the auto-sized toolbar row.
        /// </summary>
        void InitializeComponents()
        {      
            //Control Setup
            UI.InvokerItemType<RoutedUICommand>[] toolbarItems = new UI.InvokerItemType<RoutedUICommand>[]
            {
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("InteractiveSave", "Save (Ctrl+S)", ApplicationCommands.Save)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Load Script File", "Load Script File", Commands.RefunctorCommands.LoadScriptFileCommand)),
                        UI.InvokerItemType<RoutedUICommand>.Separator,
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Cut", "Cut (Ctrl+X)", ApplicationCommands.Cut)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Copy", "Copy (Ctrl+C)", ApplicationCommands.Copy)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Paste", "Paste (Ctrl+V)", ApplicationCommands.Paste)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Delete", "Delete (Del)", ApplicationCommands.Delete)),
                        UI.InvokerItemType<RoutedUICommand>.Separator,
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Undo", "Undo (Ctrl+Z)", ApplicationCommands.Undo)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Redo", "Redo (Ctrl+Y)", ApplicationCommands.Redo)),
                        UI.InvokerItemType<RoutedUICommand>.Separator,
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Clear All", "Clear All", Commands.RefunctorCommands.ClearAllCommand)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Clear History", "Clear History", Commands.RefunctorCommands.ClearHistoryCommand)),
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Reset Session", "Reset Session", Commands.RefunctorCommands.ResetSessionCommand)),
                        UI.InvokerItemType<RoutedUICommand>.Separator,
                        UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Options", "Options", Commands.RefunctorCommands.OptionsCommand))
            };

            UI.InvokerItemType<RoutedUICommand>[] contextMenuItems = new UI.InvokerItemType<RoutedUICommand>[]
            {
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Reset Session", string.Empty, Commands.RefunctorCommands.ResetSessionCommand)),
                UI.InvokerItemType<RoutedUICommand>.Separator,
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Cut", "Ctrl+X", ApplicationCommands.Cut)),
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Copy", "Ctrl+C", ApplicationCommands.Copy)),
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Paste", "Ctrl+V", ApplicationCommands.Paste)),
                UI.InvokerItemType<RoutedUICommand>.Separator,
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Undo", "Ctrl+Z", ApplicationCommands.Undo)),
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Redo", "Ctrl+Y", ApplicationCommands.Redo)),
                UI.InvokerItemType<RoutedUICommand>.Separator,
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Clear All", string.Empty, Commands.RefunctorCommands.ClearAllCommand)),
                UI.InvokerItemType<RoutedUICommand>.NewCommandItem(Tuple.Create("Clear History", string.Empty, Commands.RefunctorCommands.ClearHistoryCommand))
            };

            this.toolbar = UI.buildToolbar(toolbarItems);
            this.editor = UI.getEditor(); //editor is instantiated

            //Create border
            var editorWithBorder = new Border
            {
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1.7), //that's 1.7 and not 17
                Margin = new Thickness(4d, 0d, 4d, 0d),
                CornerRadius = new CornerRadius(3.0)
            };

            // The highest Z index keeps the bordered editor drawn above any other child of the
            // grid.
            Panel.SetZIndex(editorWithBorder, int.MaxValue);
            editorWithBorder.Child = editor; //Connect it to the editor
            editor.ContextMenu = UI.buildContextMenu(contextMenuItems);
            // Each key in the text area goes to HandleInput first, and keys it handles are marked
            // Handled so later handlers of the routed event skip them.
            editor.TextArea.KeyDown += (s, o) => { if (HandleInput(o.Key)) o.Handled = true; };

            //Layout UI        
            var g = new Grid();
            g.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            g.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Grid.SetRow(this.toolbar, 0);
            Grid.SetRow(editorWithBorder, 1);

            g.Children.Add(toolbar);
            g.Children.Add(editorWithBorder);
            //Rebuild the Internaled Children
            this.Content = g;
        }

        /// <summary>
        /// Registers bindings on this control, so the toolbar and context-menu commands route here;
        /// each CanExecute handler also marks its event Handled.
        /// </summary>
        void BindCommands()
        {
            //Refunctor Command Bindings
            this.makeCommandBinding(ApplicationCommands.Save,
            (s, o) =>
            {
                FSharpControlUtils.Dispatch(TimeSpan.FromSeconds(0.1),
                        () =>
                        {
                        }, () => { });
            },
            (s, e) =>
            {
                e.CanExecute = false;
                e.Handled = true;
            });

            this.makeCommandBinding(Commands.RefunctorCommands.ClearAllCommand,
            (s, o) =>
            {
                this.ClearConsole();
            },
            (s, e) =>
            {
                e.CanExecute = true;
                e.Handled = true;
            });

            this.makeCommandBinding(Commands.RefunctorCommands.ResetSessionCommand,
            (s, o) =>
            {
                this.RestartFSIProcess(); //Restarts and clears the console
            },
            (s, e) =>
            {
                e.CanExecute = true;
                e.Handled = true;
            });

            this.makeCommandBinding(Commands.RefunctorCommands.LoadScriptFileCommand,
            (s, o) =>
            {
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.Filter = "fsx scripts|*.fsx";
                string filename = "";
                if (dlg.ShowDialog() == true)
                    filename = dlg.FileName;
                // Only a chosen file that exists on disk is loaded.
                if (File.Exists(filename))
                {
                    var tmp = fsiProcess.StandardInput.AutoFlush; //if we've used autoflush previously
                    // With AutoFlush off, the four lines go out together in the single Flush
                    // below; the previous AutoFlush value is then restored.
                    fsiProcess.StandardInput.AutoFlush = false;
                    fsiProcess.StandardInput.WriteLine("#silentCd;;");
                    // Sets the interpreter's working directory to the script's folder before the
                    // #load directive runs.
                    fsiProcess.StandardInput.WriteLine(string.Concat("#cd \"",Path.GetDirectoryName(filename), "\";;"));
                    fsiProcess.StandardInput.WriteLine(string.Concat("#silentCd;;"));
                    fsiProcess.StandardInput.WriteLine(string.Concat("#load \"", filename, "\";;"));
                    fsiProcess.StandardInput.Flush();
                    fsiProcess.StandardInput.AutoFlush = tmp;
                }
            },
            (s, e) =>
            {
                // Disabled when no interpreter was started, since StandardInput is unavailable
                // without a started process.
                e.CanExecute = this.canScriptFileLoaded;
                e.Handled = true;
            });

            this.makeCommandBinding(Commands.RefunctorCommands.ClearHistoryCommand, (s, o) =>
            {
                this.history.Clear();
                this.historyPointer = 0; //indicating start of current history

            },
            (s, e) =>
            {
                e.CanExecute = true;
                e.Handled = true;
            });

            this.makeCommandBinding(Commands.RefunctorCommands.OptionsCommand,
            (s, o) =>
            {
                var opt = new Options.FSPadOptionsWindow(setting, this);
                opt.ShowModalDialog();
            },
            (s, e) =>
            {
                e.CanExecute = true;
                e.Handled = true;
            });
        }

        /// <summary>
        /// Expects exactly three non-empty pieces when split on double quotes: the prefix, the
        /// value, and ";;" right after the closing quote. An empty value such as "#fz\"\";;" yields
        /// two pieces, and a value containing a quote yields more, so both return null, which is
        /// F#'s representation of None.
        /// </summary>
        FSharpOption<Tuple<string, string>> TryParseCustomCommand(string customCmd, string cmd)
        {
            var items = cmd.Split(new char[] { '"' }, StringSplitOptions.RemoveEmptyEntries);
            if (items != null && items.Length == 3 && string.Equals(items[2], ";;"))
            {
                var customStr = items[1];
                if (items[0].StartsWith(customCmd))
                {
                    return FSharpOption<Tuple<string, string>>.Some(Tuple.Create(customCmd, customStr));
                }
            }
            return null;
        }

        /// <summary>
        /// Compares the stripped, lower-cased text with "#quit;;", "#q;;" and "#reset;;", so each
        /// of these restarts the interpreter instead of being sent to it.
        /// </summary>
        bool IsQuitCommand(string cmd)
        {
            return ListModule.Exists(FSharpFunc<string, bool>.FromConverter(i => i == cmd),
                FSharpList<string>.Cons("#quit;;", FSharpList<string>.Cons("#q;;", FSharpList<string>.Cons("#reset;;", FSharpList<string>.Empty))));
        }

        /// <summary>
        /// Accepts "#cls;;" and "#clear;;" in the same stripped, lower-cased form.
        /// </summary>
        bool IsClearCommand(string cmd)
        {
            return ListModule.Exists(FSharpFunc<string, bool>.FromConverter(i => i == cmd),
                FSharpList<string>.Cons("#cls;;", FSharpList<string>.Cons("#clear;;", FSharpList<string>.Empty)));
        }

        /// <summary>
        /// The type parameter only constrains the command to ICommand; the binding is added to this
        /// control's CommandBindings.
        /// </summary>
        void makeCommandBinding<T>(T command, ExecutedRoutedEventHandler execute, CanExecuteRoutedEventHandler canExecute) where T : ICommand
        {
            this.CommandBindings.Add(new CommandBinding(command, execute, canExecute));
        }
    }
}
