using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using Microsoft.FSharp.Core;

namespace Refunctor
{
    /// <summary>
    /// The pieces the pads and their dialogs are built from: toolbars, context menus, the editor
    /// and the folder picker.
    /// </summary>
    public static class UI
    {
        static UI()
        {
            // The F# definition ships as a resource and is registered once, before an editor can
            // ask for it.
            using (var reader = XmlReader.Create(typeof(UI).Assembly.GetManifestResourceStream("Refunctor.FSharp.xshd")))
                HighlightingManager.Instance.RegisterHighlighting("F#", new[] { ".fs", ".fsx" }, HighlightingLoader.Load(reader, HighlightingManager.Instance));
        }

        /// <summary>How one of the add-in's dialogs was closed.</summary>
        public enum DialogResult { OK, Cancel, Reset }

        /// <summary>
        /// A toolbar or menu entry: its text, its tooltip or gesture text and its command; or a
        /// separator.
        /// </summary>
        public sealed class InvokerItemType<T> where T : ICommand
        {
            InvokerItemType(Tuple<string, string, T> item)
            {
                Item = item;
            }

            /// <summary>Null for a separator.</summary>
            public Tuple<string, string, T> Item { get; }

            public static InvokerItemType<T> NewCommandItem(Tuple<string, string, T> item) => new InvokerItemType<T>(item);

            public static InvokerItemType<T> Separator { get; } = new InvokerItemType<T>(null);
        }

        public static ToolBar buildToolbar<T>(IEnumerable<InvokerItemType<T>> items) where T : ICommand
        {
            var toolbar = new ToolBar();
            foreach (var i in items)
                toolbar.Items.Add(i.Item == null ? (object)new Separator() : new Button { Content = i.Item.Item1, ToolTip = i.Item.Item2, Command = i.Item.Item3 });
            return toolbar;
        }

        public static ContextMenu buildContextMenu<T>(IEnumerable<InvokerItemType<T>> items) where T : ICommand
        {
            var menu = new ContextMenu();
            foreach (var i in items)
                menu.Items.Add(i.Item == null ? (object)new Separator() : new MenuItem { Header = i.Item.Item1, InputGestureText = i.Item.Item2, Command = i.Item.Item3 });
            return menu;
        }

        /// <summary>A row of controls behind a 150 wide label, as in the program options window.</summary>
        internal static StackPanel buildRow(string label, params UIElement[] controls)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(5.0, 5.0, 0.0, 0.0) };
            if (label != null)
                row.Children.Add(new Label { Content = label, Width = 150.0, FontWeight = FontWeights.Normal });
            foreach (var control in controls)
                row.Children.Add(control);
            return row;
        }

        /// <summary>An editor whose text before the provider's EndOffset is read-only.</summary>
        public static TextEditor getEditor()
        {
            var editor = new TextEditor();
            editor.TextArea.ReadOnlySectionProvider = new ReadOnlyPrefix();
            return editor;
        }

        /// <summary>Shows the editor's text and indents as the option says.</summary>
        internal static void applyEditorOption(TextEditor editor, Options.EditorOption option)
        {
            editor.FontFamily = Options.getFont(option.FontName);
            editor.FontSize = option.FontSize;
            editor.Options.IndentationSize = (int)option.TabSize;
            editor.WordWrap = option.WordWrap;
            if (option.UseSyntaxHighlighting)
                editor.SyntaxHighlighting = HighlightingManager.Instance.GetDefinition("F#");
            else
                editor.SyntaxHighlighting = null;
            editor.Foreground = new SolidColorBrush(option.FontColor);
            editor.Background = new SolidColorBrush(option.BGColor);
            editor.ShowLineNumbers = option.LineNumbering;
            editor.Options.ConvertTabsToSpaces = option.ConvertTabsToSpaces;
            editor.Options.ShowEndOfLine = option.ShowEndOfLine;
            editor.Options.ShowSpaces = option.ShowSpaces;
            editor.Options.ShowTabs = option.ShowTabs;
        }

        /// <summary>The folder the user picks, or None.</summary>
        public static FSharpOption<string> getFolderPath()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? FSharpOption<string>.Some(dialog.SelectedPath) : null;
        }

        /// <summary>
        /// Keeps the text before EndOffset read-only. The console moves EndOffset behind each
        /// prompt through reflection, so the property is public.
        /// </summary>
        sealed class ReadOnlyPrefix : IReadOnlySectionProvider
        {
            public int EndOffset { get; set; }

            public bool CanInsert(int offset) => offset >= EndOffset;

            public IEnumerable<ISegment> GetDeletableSegments(ISegment segment)
            {
                if (segment.EndOffset > EndOffset)
                    yield return new TextSegment { StartOffset = Math.Max(segment.Offset, EndOffset), EndOffset = segment.EndOffset };
            }
        }
    }
}
