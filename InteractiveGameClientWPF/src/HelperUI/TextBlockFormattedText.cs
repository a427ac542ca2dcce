/*
 * Adds an attached FormattedText property that turns a string with simple HTML-like tags into the
 * inlines of a TextBlock. On each change, SplitIntoSections uses GetTokenInfo to cut the text into
 * plain and tagged pieces. Traverse then builds each piece, and ProcessToken maps tags to Bold,
 * Italic, Underline, LineBreak, Hyperlink or image elements, recursing into tag contents. Clicking
 * a link opens its address and shows a copy popup.
 */
using HelperIO;
using InteractiveGameClientWPF.Extension;
using InteractiveGameClientWPF.Feature.Popup.Notify;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace InteractiveGameClientWPF.HelperUI
{
    internal static class TextBlockFormattedText
    {
        /// <summary>
        ///     FormattedText Attached Dependency Property
        /// </summary>
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached("FormattedText", typeof(string), typeof(TextBlockFormattedText), new UIPropertyMetadata("", FormattedTextChanged));

        /// <summary>
        ///     Gets the FormattedText property. This dependency property
        ///     indicates the formatted text which will be displayed in TextBlock.
        /// </summary>
        public static string GetFormattedText(DependencyObject obj)
        {
            return (string)obj.GetValue(FormattedTextProperty);
        }

        /// <summary>
        ///     Sets the FormattedText property. This dependency property
        ///     indicates the formatted text which will be displayed in TextBlock.
        /// </summary>
        public static void SetFormattedText(DependencyObject obj, string value)
        {
            obj.SetValue(FormattedTextProperty, value);
        }

        /// <summary>
        /// Returns a single inline when the text is one section, otherwise a Span holding one
        /// recursively built inline per section.
        /// </summary>
        private static Inline Traverse(string text)
        {
            string[] sections = SplitIntoSections(text);

            if (sections.Length == 1)
            {
                string section = sections[0];
                if (GetTokenInfo(section, out string token, out int startIndex, out int endIndex))
                {
                    // A lone tagged section always starts at its opening tag and ends at its
                    // closing tag. For "<b>hi</b>" (length 9, token length 3), skipping 3
                    // characters and keeping 9-1-6=2 gives "hi"; a self-closing tag gets null
                    // content.
                    string content = (token.Length == endIndex - startIndex) ? null : section.SafeSubstring(token.Length, section.Length - 1 - token.Length * 2);
                    return ProcessToken(token, content, section);
                }

                return new Run(section);
            }

            Span span = new Span();
            foreach (string section in sections)
            {
                span.Inlines.Add(Traverse(section));
            }

            return span;
        }

        /// <summary>
        /// Tags are matched case-insensitively, and an unknown tag renders the whole section as
        /// literal text.
        /// </summary>
        private static Inline ProcessToken(string token, string content, string section)
        {
            switch (token.ToUpper())
            {
                case "<B>":
                case "<BOLD>":
                    return new Bold(Traverse(content));
                case "<I>":
                case "<ITALIC>":
                    return new Italic(Traverse(content));
                case "<U>":
                case "<UNDERLINE>":
                    return new Underline(Traverse(content));
                case "<BR>":
                case "<BR/>":
                case "<LINEBREAK/>":
                    return new LineBreak();
                case "<A>":
                case "<LINK>":
                    // Link content has the form "{address}label". Missing or misordered braces, or
                    // an address that is not absolute, leave the section as plain text.
                    int firstBraceIndex = content.IndexOf("{");
                    int secondBraceIndex = content.IndexOf("}");
                    if (firstBraceIndex < 0 || secondBraceIndex < firstBraceIndex)
                    {
                        return new Run(section);
                    }

                    string url = content.Substring(firstBraceIndex + 1, secondBraceIndex - firstBraceIndex - 1);
                    string displayText = content.Substring(secondBraceIndex + 1);
                    if (!Uri.TryCreate(url, UriKind.Absolute, out Uri navigateUri))
                    {
                        return new Run(section);
                    }

                    Hyperlink hyperlink = new Hyperlink
                    {
                        NavigateUri = navigateUri
                    };

                    // A Hyperlink inside a TextBlock outside a navigation host does not navigate
                    // by itself, so this handler opens the address.
                    hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
                    hyperlink.Inlines.Add(displayText);

                    return hyperlink;
                case "<IMG>":
                case "<IMAGE>":
                    // The content is used as an absolute image address, and the element takes the
                    // bitmap's width and height.
                    Image image = new Image();
                    var img = new BitmapImage(new Uri(content));
                    image.Source = img;
                    image.Width = img.Width;
                    image.Height = img.Height;
                    return new InlineUIContainer { Child = image };
            }

            return new Run(section);
        }

        /// <summary>
        /// Opens the clicked address and also shows the copy-to-clipboard popup for it, passing
        /// 5000 to that popup.
        /// </summary>
        private static void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = e.Uri.ToString();
            Tools.SafeOpenUrl(url, true);
            NotifyWindow.CreateAndShow_CopyToClipboardPopup(url, 5000);
        }

        /// <summary>
        /// Finds the first tag and the end of its element. The token runs from the first "&lt;" to
        /// the next "&gt;", and a token ending in "/&gt;" ends right after itself. Otherwise
        /// openings and closings of the same tag are counted until they balance. For
        /// "&lt;b&gt;a&lt;b&gt;c&lt;/b&gt;&lt;/b&gt;" the counter goes 1, 2, 1, 0 and the end is
        /// 16. A missing closing tag returns false.
        /// </summary>
        private static bool GetTokenInfo(string text, out string token, out int startIndex, out int endIndex)
        {
            token = null;
            startIndex = -1;
            endIndex = -1;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            startIndex = text.IndexOf("<");
            if (startIndex < 0)
            {
                return false;
            }

            // The first ">" after the first "<" closes the token.
            int closingBracketIndex = text.IndexOf(">", startIndex);
            if (closingBracketIndex < 0)
            {
                return false;
            }

            token = text.SafeSubstring(startIndex, closingBracketIndex - startIndex + 1);

            if (token.Length < 2)
            {
                HelperLog.LogWithConsole("TextBlockFormattedText error: invalid token length (should be >=2)");
                return false;
            }

            if (token.EndsWith("/>"))
            {
                endIndex = startIndex + token.Length;
                return true;
            }

            // The closing tag is the opening tag with "/" inserted after "<", so "<b>" needs
            // "</b>". Matching is case-sensitive and keeps anything inside the brackets.
            string endingToken = token.Insert(1, "/");
            int tokenCounter = 0;
            int searchStart = 0;
            do
            {
                int openingTokenIndex = text.IndexOf(token, searchStart);
                int closingTokenIndex = text.IndexOf(endingToken, searchStart);

                if (openingTokenIndex >= 0 && openingTokenIndex < closingTokenIndex)
                {
                    tokenCounter++;
                    searchStart = openingTokenIndex + token.Length;
                }
                else if (closingTokenIndex >= 0 && tokenCounter > 0)
                {
                    tokenCounter--;
                    searchStart = closingTokenIndex + endingToken.Length;
                }
                else
                {
                    return false;
                }
            } while (tokenCounter > 0);

            endIndex = searchStart;
            return true;
        }

        /// <summary>
        /// Cuts the text from left to right into the text before a tag, then the whole tagged
        /// element, and repeats on the rest. For example, "x&lt;b&gt;y&lt;/b&gt;z" gives "x",
        /// "&lt;b&gt;y&lt;/b&gt;" and "z". An unmatched first tag leaves the whole remainder, later
        /// tags included, as one literal piece.
        /// </summary>
        private static string[] SplitIntoSections(string text)
        {
            List<string> sections = new List<string>();
            while (!string.IsNullOrEmpty(text))
            {
                if (GetTokenInfo(text, out string token, out int startIndex, out int endIndex))
                {
                    if (startIndex > 0)
                    {
                        sections.Add(text.SafeSubstring(0, startIndex));
                    }

                    sections.Add(text.SafeSubstring(startIndex, endIndex - startIndex));
                    text = text.SafeSubstring(endIndex);
                }
                else
                {
                    sections.Add(text);
                    text = null;
                }
            }

            return sections.ToArray();
        }

        /// <summary>
        /// Rebuilds only for TextBlock targets with a string value, so a null new value leaves the
        /// old inlines in place.
        /// </summary>
        private static void FormattedTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is TextBlock txt && e.NewValue is string text)
            {
                txt.Inlines.Clear();
                txt.Inlines.Add(Traverse(text));
            }
        }
    }
}
