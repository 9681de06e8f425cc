// Stand-in for AvalonEdit's editor control (ICSharpCode.AvalonEdit, .Editing), which the package
// registry does not serve: a WPF text box that shows a TextDocument and keeps it in step. It keeps
// the real text, offsets and selection and honours the read-only section provider; it draws no
// colours, line numbers or whitespace marks (those options are only kept).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : ContentControl
    {
        public TextEditor()
        {
            TextArea = new TextArea(Document, Options);
            Document.Changed += (s, e) => TextChanged?.Invoke(this, EventArgs.Empty);
            // The text box's own style would hide the colours and menu set on the editor.
            foreach (var property in new[] { BackgroundProperty, ForegroundProperty, ContextMenuProperty })
                TextArea.SetBinding(property, new Binding(property.Name) { Source = this });
            Content = TextArea;
        }

        public TextDocument Document { get; } = new TextDocument();

        public TextArea TextArea { get; }

        public TextEditorOptions Options { get; } = new TextEditorOptions();

        /// <summary>Raised after every change of the document's text.</summary>
        public event EventHandler TextChanged;

        public string Text
        {
            get { return Document.Text; }
            set { Document.Text = value; }
        }

        public void AppendText(string text) => Document.Insert(Document.TextLength, text);

        public void Clear() => Text = string.Empty;

        public void Select(int start, int length) => TextArea.Select(start, length);

        public int SelectionStart => TextArea.SelectionStart;

        public int SelectionLength => TextArea.SelectionLength;

        public void ScrollToEnd() => TextArea.ScrollToEnd();

        public bool WordWrap
        {
            get { return TextArea.TextWrapping == TextWrapping.Wrap; }
            set { TextArea.TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        public bool ShowLineNumbers { get; set; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }

    public class TextEditorOptions
    {
        public int IndentationSize { get; set; } = 4;
        public bool ConvertTabsToSpaces { get; set; }
        public bool ShowEndOfLine { get; set; }
        public bool ShowSpaces { get; set; }
        public bool ShowTabs { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>Says where the user may type and what the user may delete.</summary>
    public interface IReadOnlySectionProvider
    {
        bool CanInsert(int offset);

        IEnumerable<ISegment> GetDeletableSegments(ISegment segment);
    }

    /// <summary>The editing surface: a text box showing the document.</summary>
    public class TextArea : TextBox
    {
        readonly TextDocument document;
        readonly TextEditorOptions options;
        bool syncing;

        internal TextArea(TextDocument document, TextEditorOptions options)
        {
            this.document = document;
            this.options = options;
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            document.Changed += OnDocumentChanged;
            document.UndoStack.Cleared += (s, e) => { IsUndoEnabled = false; IsUndoEnabled = true; };
        }

        public IReadOnlySectionProvider ReadOnlySectionProvider { get; set; }

        /// <summary>Sees every key before the text box acts on it; Handled stops the text box.</summary>
        public new event KeyEventHandler KeyDown;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            KeyDown?.Invoke(this, e);
            if (!e.Handled && e.Key == Key.Tab && Keyboard.Modifiers == ModifierKeys.None && options.ConvertTabsToSpaces)
            {
                var start = SelectionStart;
                SelectedText = new string(' ', options.IndentationSize);
                Select(start + options.IndentationSize, 0);
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        // Whatever the user did (typing, deleting, pasting, undoing) is taken into the document,
        // or taken back when it touches a read-only section.
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (!syncing)
            {
                if (e.Changes.All(IsAllowed))
                    Sync(() => document.Text = Text);
                else
                {
                    var caret = CaretIndex;
                    Sync(() => Text = document.Text);
                    CaretIndex = Math.Min(caret, Text.Length);
                }
            }
            base.OnTextChanged(e);
        }

        bool IsAllowed(TextChange change)
        {
            var provider = ReadOnlySectionProvider;
            if (provider == null)
                return true;
            var removed = new TextSegment { StartOffset = change.Offset, EndOffset = change.Offset + change.RemovedLength };
            return (change.AddedLength == 0 || provider.CanInsert(change.Offset))
                && provider.GetDeletableSegments(removed).Sum(s => s.Length) == removed.Length;
        }

        void OnDocumentChanged(object sender, DocumentChangeEventArgs e)
        {
            if (syncing)
                return;
            var caret = CaretIndex;
            Sync(() => Text = document.Text);
            CaretIndex = caret < e.Offset ? caret : Math.Max(e.Offset, caret + e.InsertionLength - e.RemovalLength);
        }

        void Sync(Action change)
        {
            syncing = true;
            try
            {
                change();
            }
            finally
            {
                syncing = false;
            }
        }
    }
}
