// Stand-in for Word's object model (Microsoft.Office.Interop.Word), Outlook's mail editor.
// Declarations only, with the members the add-in calls. They are [ComImport] interfaces because the
// add-in calls Find.Execute, Range and InsertBreak without `ref`, which C# allows only on COM
// interfaces. The GUIDs are this stand-in's own.
using System.Collections;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    public enum WdBreakType { wdLineBreak = 6 }
    public enum WdSaveFormat { wdFormatPDF = 17 }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000001")]
    public interface Application
    {
        Selection Selection { get; }
        Document ActiveDocument { get; }
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000002")]
    public interface Document
    {
        Application Application { get; }
        Range Content { get; }
        Hyperlinks Hyperlinks { get; }
        InlineShapes InlineShapes { get; }
        Range Range([Optional] ref object Start, [Optional] ref object End);
        void SaveAs2([Optional] ref object FileName, [Optional] ref object FileFormat, [Optional] ref object LockComments, [Optional] ref object Password,
            [Optional] ref object AddToRecentFiles, [Optional] ref object WritePassword, [Optional] ref object ReadOnlyRecommended, [Optional] ref object EmbedTrueTypeFonts,
            [Optional] ref object SaveNativePictureFormat, [Optional] ref object SaveFormsData, [Optional] ref object SaveAsAOCELetter, [Optional] ref object Encoding,
            [Optional] ref object InsertLineBreaks, [Optional] ref object AllowSubstitutions, [Optional] ref object LineEnding, [Optional] ref object AddBiDiMarks);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000003")]
    public interface Range
    {
        string Text { get; set; }
        /// <summary>
        /// End is read-only here; Word's Range.End can also be set to move the end of the range.
        /// </summary>
        int End { get; }
        Font Font { get; }
        Find Find { get; }
        void Select();
        void InsertBefore(string Text);
        void InsertAfter(string Text);
        int Delete([Optional] ref object Unit, [Optional] ref object Count);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000004")]
    public interface Selection
    {
        Range Range { get; }
        Font Font { get; }
        void InsertAfter(string Text);
        void InsertBreak([Optional] ref object Type);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000005")]
    public interface Font
    {
        string Name { get; set; }
        float Size { get; set; }
        int Bold { get; set; }
        int Color { get; set; }
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000006")]
    public interface Find
    {
        bool Execute([Optional] ref object FindText, [Optional] ref object MatchCase, [Optional] ref object MatchWholeWord, [Optional] ref object MatchWildcards,
            [Optional] ref object MatchSoundsLike, [Optional] ref object MatchAllWordForms, [Optional] ref object Forward, [Optional] ref object Wrap,
            [Optional] ref object Format, [Optional] ref object ReplaceWith, [Optional] ref object Replace, [Optional] ref object MatchKashida,
            [Optional] ref object MatchDiacritics, [Optional] ref object MatchAlefHamza, [Optional] ref object MatchControl);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000007")]
    public interface Hyperlinks : IEnumerable
    {
        Hyperlink Add(object Anchor, [Optional] ref object Address, [Optional] ref object SubAddress, [Optional] ref object ScreenTip,
            [Optional] ref object TextToDisplay, [Optional] ref object Target);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000008")]
    public interface Hyperlink
    {
        string Address { get; set; }
        string TextToDisplay { get; set; }
        Range Range { get; }
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-000000000009")]
    public interface InlineShapes
    {
        InlineShape AddPicture(string FileName, [Optional] ref object LinkToFile, [Optional] ref object SaveWithDocument, [Optional] ref object Range);
    }

    [ComImport, Guid("6E2A4B10-0001-4C6F-9A51-00000000000A")]
    public interface InlineShape
    {
        Range Range { get; }
    }
}
