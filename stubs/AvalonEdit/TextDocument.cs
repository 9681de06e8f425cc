// Stand-in for AvalonEdit's document model (ICSharpCode.AvalonEdit.Document), which the package
// registry does not serve: the text, offsets and segments the add-in calls, kept as one string.
using System;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A span of the document.</summary>
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
        public int Length => EndOffset - StartOffset;
        int ISegment.Offset => StartOffset;
    }

    /// <summary>Where the text changed: the removed span's start and length, and the inserted length.</summary>
    public class DocumentChangeEventArgs : EventArgs
    {
        public DocumentChangeEventArgs(int offset, int removalLength, int insertionLength)
        {
            Offset = offset;
            RemovalLength = removalLength;
            InsertionLength = insertionLength;
        }

        public int Offset { get; }
        public int RemovalLength { get; }
        public int InsertionLength { get; }
    }

    /// <summary>The text of an editor. Calls on it are never blocked by read-only sections.</summary>
    public sealed class TextDocument
    {
        string text = string.Empty;

        /// <summary>Raised after every change of the text.</summary>
        public event EventHandler<DocumentChangeEventArgs> Changed;

        public UndoStack UndoStack { get; } = new UndoStack();

        public string Text
        {
            get { return text; }
            set { Replace(0, text.Length, value); }
        }

        public int TextLength => text.Length;

        public char GetCharAt(int offset) => text[offset];

        public string GetText(ISegment segment) => text.Substring(segment.Offset, segment.Length);

        public void Insert(int offset, string value) => Replace(offset, 0, value);

        public void Replace(ISegment segment, string value) => Replace(segment.Offset, segment.Length, value);

        void Replace(int offset, int length, string value)
        {
            value = value ?? string.Empty;
            if (length == 0 && value.Length == 0)
                return;
            text = text.Remove(offset, length).Insert(offset, value);
            Changed?.Invoke(this, new DocumentChangeEventArgs(offset, length, value.Length));
        }
    }

    /// <summary>The undo history; the text area that shows the document keeps the steps.</summary>
    public sealed class UndoStack
    {
        internal event EventHandler Cleared;

        public void ClearAll() => Cleared?.Invoke(this, EventArgs.Empty);
    }
}
