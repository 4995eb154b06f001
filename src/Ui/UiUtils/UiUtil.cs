/*
 * Small WPF helpers for dialogs. They show or hide an error message together with a red border,
 * shorten a node path from the left until it fits a TextBlock, give a group of controls a shared
 * minimum width, and turn text with bold markers into TextBlock runs.
 */
using MELNORIX.Properties;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MELNORIX.Ui.UiUtils
{
    public class UiUtil
    {

        public static void SetErrorInfo(TextBlock errorControl, Border borderControl, bool hide = true, string message = "")
        {
            // Hiding still writes the message, so the text is ready if the error is shown later. A
            // null control is skipped.
            if (hide)
            {
                if (borderControl != null)
                    borderControl.BorderBrush = Brushes.Transparent;

                if (errorControl != null)
                {
                    errorControl.Text = message;
                    errorControl.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                if (borderControl != null)
                    borderControl.BorderBrush = Brushes.Red;

                if (errorControl != null)
                {
                    errorControl.Text = message;
                    errorControl.Visibility = Visibility.Visible;
                }
            }
        }

        internal static void FitNodePathIntoControl(String pathStringToCheck, TextBlock controlBase)
        {
            String displayText = pathStringToCheck;

            // An empty path shows the localized placeholder for an undefined upload target.
            if (pathStringToCheck.Length == 0)
                displayText = Strings.UI_UploadTarget_Undefined;

            FormattedText formattedText = new FormattedText(displayText, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(controlBase.FontFamily.ToString()), controlBase.FontSize, controlBase.Foreground);

            formattedText.SetFontStyle(controlBase.FontStyle);
            formattedText.SetFontWeight(controlBase.FontWeight);

            // Each pass drops the first two path segments and adds "../". For example, "/a/b/c/d"
            // becomes "../b/c/d", then "../c/d", then "../d" while it is still too wide. Text is
            // measured with the control's own font settings.
            while (formattedText.Width > controlBase.ActualWidth)
            {
                String substring = displayText.Substring(displayText.IndexOf("/") + 1);
                displayText = "../" + substring.Substring(substring.IndexOf("/") + 1);

                formattedText = new FormattedText(displayText, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface(controlBase.FontFamily.ToString()), controlBase.FontSize, controlBase.Foreground);

                formattedText.SetFontStyle(controlBase.FontStyle);
                formattedText.SetFontWeight(controlBase.FontWeight);

                // Stops once only "../" and the last segment remain, even if that is still wider
                // than the control.
                if (displayText.LastIndexOf("/") == 2)
                    break;
            }

            controlBase.Text = displayText;
        }

        internal static void CheckMinWidthOfControls(String[] texts, Control[] controls)
        {
            double minWidth = 0;

            foreach(String text in texts)
            {
                // Measured in Segoe UI at size 12, with the add-in's language culture.
                FormattedText formattedText = new FormattedText(text, new CultureInfo(Globals.ThisAddIn.GetLanguageId()), System.Windows.FlowDirection.LeftToRight, new Typeface("Segoe UI"), 12, System.Windows.Media.Brushes.Black);

                formattedText.SetFontStyle(FontStyles.Normal);
                formattedText.SetFontWeight(FontWeights.Normal);

                if (formattedText.Width > minWidth)
                    minWidth = formattedText.Width;
            }

            foreach (Control control in controls)
            {
                // Controls already wider than every text keep their current width as the minimum.
                if (control.ActualWidth > minWidth)
                    minWidth = control.ActualWidth;
            }

            foreach(Control control in controls)
            {
                // All controls get the same minimum. For example, a widest value of 80.4 gives
                // MinWidth 82.
                control.MinWidth = Math.Floor(minWidth + 2); 
            }

        }

        internal static void SetFormattedUiText(TextBlock control, String text)
        {
            // Splits text at markers for bold text, frequencly used inside xaml strings 
            String[] boldSplitTexts = text.Split(new String[] { "<Bold>", "</Bold>" }, StringSplitOptions.None);

            // Text between markers lands at odd indices. For example, "a <Bold>b</Bold> c" splits
            // into "a ", "b", " c", and only "b" is bold. Runs are added after any inlines the
            // control already holds.
            for (int i = 0; i < boldSplitTexts.Length; i++)
            {
                control.Inlines.Add(new Run
                {
                    Text = boldSplitTexts[i],
                    FontWeight = i % 2 == 1 ? FontWeights.Bold : FontWeights.Normal
                });
            }
        }

    }
}
