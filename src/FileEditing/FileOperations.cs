/*
 * Provides the file and command logic behind a program editor: creating, opening and saving F#
 * source files, asking about unsaved changes, editing assembly references and options, compiling
 * and running. New and Open go through ConfirmSaveThen, which runs the given handler object only
 * once pending edits are saved or discarded. Open, New and Save As each end in SetSourceFile,
 * which recomputes the output executable names. The nested classes are F# function objects or
 * routed-command callbacks that share state on the ProgramEditor they hold: isFileDirty, the
 * source and output paths, the settings and the reference list. F# unit is returned as null, and
 * an F# None option is also null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Microsoft.Win32;
using System.Windows;
using Refunctor;
using System.Windows.Input;
using System.IO;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Reflector;
using Reflector.CodeModel;
using System.Diagnostics;
using System.Windows.Threading;
using Refunctor.PowerPack;
using static Refunctor.UI;
using static Refunctor.Options;

namespace FileEditing
{
    static partial class FileOperations
    {
        /// <summary>
        /// Derives the output paths from the source name, e.g. "C:\src\Hello.fs" with output path
        /// "C:\out" gives "Hello.exe" and "C:\out\Hello.exe". Callers set the editor text and dirty
        /// flag before calling this.
        /// </summary>
        internal static void SetSourceFile(ProgramEditor self, string path)
        {
            self.sourceFileFullName = path;
            self.outputFileName = Path.GetFileNameWithoutExtension(path) + ".exe";
            // Uses fsharpProgramOutputPath as it is at this call; only the file name comes from
            // the source path.
            self.outputFileFullName = Path.Combine(self.setting.fsharpProgramOutputPath, self.outputFileName);
            self.fileLabel.Content = self.sourceFileFullName;
        }

        /// <summary>
        /// Runs cont only when there are no unsaved changes, or after the user answers Yes (save
        /// first, and the save succeeds) or No (discard). Cancel, closing the box or a failed save
        /// skips cont, so the pending new or open action is abandoned.
        /// </summary>
        internal static void ConfirmSaveThen(ProgramEditor self, FSharpFunc<Unit, Unit> cont)
        {
            if (self.isFileDirty)
            {
                // Shows the name without folder or extension, so C:\src\Hello.fs asks about Hello.
                var message = String.Format("Do you want to save changes to {0}?", Path.GetFileNameWithoutExtension(self.sourceFileFullName));
                switch (MessageBox.Show(message, "Refunctor", MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:
                        // Only a successful save clears the dirty flag and runs cont; a failed
                        // save keeps the edits and abandons the pending action.
                        if (FileOperations.saveTextFile(self, self.sourceFileFullName))
                        {
                            self.isFileDirty = false;
                            cont.Invoke(null);
                        }
                        break;
                    case MessageBoxResult.No:
                        // No runs cont without saving and leaves isFileDirty as it is; the open
                        // and new handlers here clear it only when their own dialog succeeds.
                        cont.Invoke(null);
                        break;
                }
            }
            else
            {
                cont.Invoke(null);
            }
        }

        /// <summary>
        /// Adds the given handler to the editor's TextChanged event and returns null as F# unit;
        /// together with TextChangedRemover it forms an add and remove pair for that one event.
        /// </summary>
        internal class TextChangedAdder : FSharpFunc<EventHandler, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TextEditor eventTarget;

            internal TextChangedAdder(TextEditor eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.eventTarget.TextChanged += eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Removal takes effect only for a delegate equal to one added earlier, so the same
        /// EventHandler instance given to TextChangedAdder must be passed here.
        /// </summary>
        internal class TextChangedRemover : FSharpFunc<EventHandler, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public TextEditor eventTarget;

            internal TextChangedRemover(TextEditor eventTarget)
            {
                this.eventTarget = eventTarget;
            }

            public override Unit Invoke(EventHandler eventDelegate)
            {
                this.eventTarget.TextChanged -= eventDelegate;
                return null;
            }
        }

        /// <summary>
        /// Holds a curried F# callback taking the sender and then the event args, and exposes it as
        /// a method with the EventHandler signature.
        /// </summary>
        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class CallbackEventAdapter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback;

            public CallbackEventAdapter(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
            {
                this.callback = callback;
            }

            internal void Invoke(object sender, EventArgs e)
            {
                // InvokeFast applies both arguments in one call instead of applying sender and
                // then calling the function that returns.
                FSharpFunc<object, EventArgs>.InvokeFast<Unit>(this.callback, sender, e);
            }
        }

        /// <summary>
        /// Each Invoke wraps the callback in a new adapter, so two calls with the same callback
        /// give unequal delegates; keep the returned EventHandler if it must be removed later.
        /// </summary>
        [Serializable]
        internal class EventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<EventArgs, Unit>>, EventHandler>
        {
            internal EventHandlerFactory() { }

            public override EventHandler Invoke(FSharpFunc<object, FSharpFunc<EventArgs, Unit>> callback)
            {
                return new EventHandler(new CallbackEventAdapter(callback).Invoke);
            }
        }

        /// <summary>
        /// Ignores the event arguments and marks the editor as having unsaved changes; self is set
        /// through the public field, since no constructor takes it.
        /// </summary>
        [Serializable]
        internal class DirtyFlagSetter : FSharpFunc<EventArgs, Unit>
        {
            [DebuggerBrowsableAttribute(DebuggerBrowsableState.Never)]
            public ProgramEditor self;

            public override Unit Invoke(EventArgs e)
            {
                self.isFileDirty = true;
                return null;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class OptionsCommandHandler
        {
            public ProgramEditor self;

            public OptionsCommandHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // Opens the options window on the current settings; OK applies the edited
                // Settings, Reset applies ProgramEditorOption.Default, and any other result leaves
                // the settings unchanged.
                var dialog = new Refunctor.ProgramPadOptionDialog.ProgramOptionWindow(self.setting);
                dialog.ShowDialog();
                switch (dialog.DialogResult)
                {
                    case DialogResult.OK:
                        self.SetSetting(dialog.Settings);
                        break;
                    case DialogResult.Reset:
                        self.SetSetting(ProgramEditorOption.Default);
                        break;
                }
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class OptionsCanExecute
        {
            public OptionsCanExecute() { }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class CompileCommandHandler
        {
            public ProgramEditor self;

            public CompileCommandHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // The compile result is discarded here; only the Run command acts on it.
                self.compile(true);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class EditorTextPresentCheck
        {
            public ProgramEditor self;

            public EditorTextPresentCheck(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                // An empty editor disables the command; any text, even only whitespace, enables
                // it.
                e.CanExecute = self.editor.Text.Length > 0;
            }
        }

        [Serializable]
        internal class AssemblyLocationFilter : FSharpFunc<IAssembly, FSharpOption<IAssembly>>
        {
            public ProgramEditor self;

            internal AssemblyLocationFilter(ProgramEditor self)
            {
                this.self = self;
            }

            /// <summary>
            /// Matches an assembly whose Location equals the output path with ordinal,
            /// case-sensitive comparison, so C:\out\Hello.exe does not match c:\out\hello.exe; a
            /// non-match returns null as None and TryPick moves on.
            /// </summary>
            public override FSharpOption<IAssembly> Invoke(IAssembly x)
            {
                if (String.Equals(x.Location, self.outputFileFullName))
                {
                    return FSharpOption<IAssembly>.Some(x);
                }
                else
                {
                    return null;
                }
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class RunCommandHandler
        {
            public ProgramEditor self;

            public RunCommandHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // Compiles with no success message, unlike the Compile command; the
                // loading below runs only when the build succeeds and loadToReflectAfterCompiled is on.
                var compileResult = self.compile(false);

                if (compileResult && self.setting.loadToReflectAfterCompiled)
                {
                    var assemblyManager = (IAssemblyManager)self.serviceProvider.GetService(typeof(IAssemblyManager));

                    // TryPick walks the manager's assemblies in order and stops at the first one
                    // located at the output path, giving null when none is loaded from there.
                    var result = SeqModule.TryPick<IAssembly, IAssembly>(new FileOperations.AssemblyLocationFilter(self), SeqModule.Cast<IAssembly>(assemblyManager.Assemblies));

                    IWindowManager windowManager = (IWindowManager)self.serviceProvider.GetService(typeof(IWindowManager));

                    if (result != null)
                    {
                        var loadedAssembly = result.Value;

                        // The earlier entry for the same file is removed before LoadFile below, so
                        // the fresh build is loaded without an existing entry at that location.
                        assemblyManager.Assemblies.Remove(loadedAssembly);

                        // The Refunctor window is made visible only when such an earlier copy was
                        // found.
                        windowManager.Windows["Refunctor"].Visible = true;
                    }


                    assemblyManager.LoadFile(self.outputFileFullName);

                    var asmName = Path.GetFileNameWithoutExtension(self.outputFileName);

                    try
                    {
                        var asmPath = String.Format("code://{0}/{1}", asmName, asmName);

                        var message = String.Concat("Select\n", asmPath);

                        // Any exception from sending the message is swallowed, so the disassembler
                        // window below is still shown.
                        RemoteController.sendCopyDataMessage(message);
                    }
                    catch (Exception)
                    {

                    }

                    windowManager.Windows["DisassemblerWindow"].Visible = true;
                }
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class EditorTextNonEmptyCheck
        {
            public ProgramEditor self;

            public EditorTextNonEmptyCheck(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                // Same test as EditorTextPresentCheck: enabled only when the editor holds at least
                // one character.
                e.CanExecute = self.editor.Text.Length > 0;
            }
        }


        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class SaveCommandHandler
        {
            public ProgramEditor self;

            public SaveCommandHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // Saves to the current source path with no dialog; like ConfirmSaveThen, it clears
                // the dirty flag only when the save succeeded.
                if (FileOperations.saveTextFile(self, self.sourceFileFullName))
                    self.isFileDirty = false;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class OpenCanExecute
        {
            public OpenCanExecute() { }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [Serializable]
        internal class OpenFileHandler : FSharpFunc<Unit, Unit>
        {
            public ProgramEditor self;

            internal OpenFileHandler(ProgramEditor self)
            {
                this.self = self;
            }

            public override Unit Invoke(Unit unit)
            {
                // Limits the choice to a single .fs file; RestoreDirectory puts the working
                // directory back after the dialog closes.
                var dialog = new OpenFileDialog { DefaultExt = ".fs", Filter = "FSharp File |*.fs", RestoreDirectory = true, Multiselect = false };

                var showResult = dialog.ShowDialog();

                // ShowDialog returns a nullable bool; only true means a file was chosen, while
                // false or null leaves the editor and paths as they were.
                if (showResult.HasValue && showResult.Value)
                {
                    self.editor.Text = File.ReadAllText(dialog.FileName);

                    // Cleared after the text is assigned, because the assignment can raise
                    // TextChanged, and a handler that marks the file dirty would otherwise leave a
                    // just-opened file flagged.
                    self.isFileDirty = false;

                    FileOperations.SetSourceFile(self, dialog.FileName);

                    return null;
                }
                else
                {
                    return null;
                }
            }
        }

        [Serializable]
        internal class NewFileHandler : FSharpFunc<Unit, Unit>
        {
            public ProgramEditor self;

            internal NewFileHandler(ProgramEditor self)
            {
                this.self = self;
            }

            public override Unit Invoke(Unit unit)
            {
                // The dialog starts from setting.programPath, and its FullFileName becomes the new
                // source path.
                var newFileDialog = new OpenNewFileDialog(self.setting.programPath);

                newFileDialog.ShowDialog();

                switch (newFileDialog.DialogResult)
                {
                    case DialogResult.OK:
                        // Only OK clears the editor, and the dirty flag is reset after Clear for
                        // the same TextChanged reason as on open; no file is written here.
                        self.editor.Clear();
                        self.isFileDirty = false;
                        FileOperations.SetSourceFile(self, newFileDialog.FullFileName);
                        break;
                    default:
                        break;
                }

                return null;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class OpenFileCommandHandler
        {
            public ProgramEditor self;
            /// <summary>
            /// The action handed to ConfirmSaveThen, run only when unsaved edits have been saved or
            /// discarded.
            /// </summary>
            public FSharpFunc<Unit, Unit> openFile;

            public OpenFileCommandHandler(ProgramEditor self, FSharpFunc<Unit, Unit> openFile)
            {
                this.self = self;
                this.openFile = openFile;
            }
            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // With a clean editor openFile runs at once; with unsaved edits it runs after Yes
                // with a successful save, or after No.
                FileOperations.ConfirmSaveThen(self, this.openFile);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class SaveAsCanExecute
        {
            public SaveAsCanExecute() { }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class SaveAsHandler
        {
            public ProgramEditor self;

            public SaveAsHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // Stays false when the dialog is cancelled, so cancelling changes neither the
                // dirty flag nor the source path.
                var isSaveSuccess = false;

                // Offers FSharp as the initial name; DefaultExt adds .fs when the user types no
                // extension.
                var dialog = new SaveFileDialog { DefaultExt = ".fs", Filter = "FSharp File |*.fs", FileName = "FSharp", RestoreDirectory = true };

                var showResult = dialog.ShowDialog();

                if (showResult.HasValue && showResult.Value)
                {
                    isSaveSuccess = FileOperations.saveTextFile(self, dialog.FileName);
                }

                if (isSaveSuccess)
                {
                    self.isFileDirty = false;
                    // The source path, and with it the output names, switch to the new file only
                    // after the write succeeded.
                    FileOperations.SetSourceFile(self, dialog.FileName);
                }
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class AddNewCanExecute
        {
            public AddNewCanExecute() { }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class NewFileCommandHandler
        {
            public ProgramEditor self;
            public FSharpFunc<Unit, Unit> addNew;

            public NewFileCommandHandler(ProgramEditor self, FSharpFunc<Unit, Unit> addNew)
            {
                this.self = self;
                this.addNew = addNew;
            }
            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // Same route as Open: addNew runs directly on a clean editor, otherwise only after
                // a successful save or a No.
                FileOperations.ConfirmSaveThen(self, this.addNew);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class AsmRefCanExecute
        {
            public AsmRefCanExecute() { }

            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class AsmRefCommandHandler
        {
            public ProgramEditor self;

            public AsmRefCommandHandler(ProgramEditor self)
            {
                this.self = self;
            }

            internal void Invoke(object sender, ExecutedRoutedEventArgs e)
            {
                // The dialog starts from the current reference list.
                var dialog = new AsmRefDialog(self.asmRefCollection);

                dialog.ShowDialog();

                // Whatever the dialog holds when it closes replaces the list; Clear then AddRange
                // keep the same collection object, so anything holding self.asmRefCollection sees
                // the new entries.
                self.asmRefCollection.Clear();
                self.asmRefCollection.AddRange(dialog.AsmRefCollection);
            }
        }

        [CompilationMapping(SourceConstructFlags.Closure)]
        [Serializable]
        internal sealed class RunCanExecute
        {
            public RunCanExecute() { }

            /// <summary>
            /// Run stays enabled even with an empty editor; RunCommandHandler loads nothing unless
            /// compile reports success.
            /// </summary>
            internal void Invoke(object sender, CanExecuteRoutedEventArgs e)
            {
                e.CanExecute = true;
            }
        }

        [Serializable]
        internal class TargetOptionFilter : FSharpFunc<string, FSharpOption<string>>
        {
            internal TargetOptionFilter() { }

            /// <summary>
            /// Keeps only compiler options that start with --target:, so --target:winexe gives Some
            /// and -r:lib.dll gives null as None; the prefix match is case-sensitive.
            /// </summary>
            public override FSharpOption<string> Invoke(string x)
            {
                if (x.StartsWith("--target:"))
                {
                    return FSharpOption<string>.Some(x);
                }
                else
                {
                    return null;
                }
            }
        }


        [Serializable]
        internal class ReferenceArgFormatter : FSharpFunc<AsmRef, string>
        {
            internal ReferenceArgFormatter() { }

            /// <summary>
            /// Builds a quoted reference argument, e.g. Path "C:\lib\A.dll" gives -r:"C:\lib\A.dll";
            /// the quotes keep paths with spaces as one argument.
            /// </summary>
            public override string Invoke(AsmRef r)
            {
                return "-r:\"" + r.Path + "\"";
            }
        }
    }
}
