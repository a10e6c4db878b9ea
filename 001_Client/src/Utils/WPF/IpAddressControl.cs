/*
 * Restricts a text box to a dotted address of up to four segments, each at most three digits and
 * no greater than 255. Each typed string goes to RelocateCaret, which measures the segment around
 * the caret and passes it to HandlePeriods to insert, overtype or add a period.
 * CalculatePassiveInsertText checks each candidate with CheckSegment and falls back to
 * DoRecalculation when a segment would exceed 255. These methods set Text and CaretIndex directly
 * and mark the input event handled, which stops the text box from inserting the character itself.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviNor.Client.Utils.WPF
{
    public class IpAddressControl : TextBox
    {
        /// <summary>
        /// Typed characters, the space key and pastes are each filtered by their own handler.
        /// </summary>
        public IpAddressControl()
        {
            PreviewTextInput += TextBoxBase_OnPreviewTextInput;
            PreviewKeyDown += SuppressSpaceKeyDown;
            DataObject.AddPastingHandler(this, PastingHandler);
        }

        public void SuppressSpaceKeyDown(object sender, RoutedEventArgs e)
        {
            var keyArgs = e as KeyEventArgs;
            if (keyArgs != null && keyArgs.Key == Key.Space)
                e.Handled = true;
        }

        /// <summary>
        /// True only for a non-empty string of digits and periods, so letters and signs are dropped
        /// before any segment logic runs.
        /// </summary>
        private static bool VerifyAddress(string str)
        {
            Regex regex = new Regex("^[.0-9]+$", (RegexOptions.IgnoreCase | RegexOptions.Compiled));
            if (!regex.Match(str).Success)
                return false;
            else
                return true;
        }

        private static int GetNumPeriods(string txt)
        {
            return txt.Count(t => t == '.');
        }

        /// <summary>
        /// Builds the candidate without touching the box, optionally deleting the character at s
        /// first. If CheckSegment finds a segment above 255, DoRecalculation works from the
        /// unchanged text instead and may edit the box and caret itself; justShiftPeriods reports
        /// whether the overflow was in one of the first three segments.
        /// </summary>
        private string CalculatePassiveInsertText(TextCompositionEventArgs e,
            TextBox textBox, string text, int c, bool overtype, out bool justShiftPeriods, int s = 0)
        {
            var txt = textBox.Text;
            var oldtxt = txt;
            if (overtype) txt = txt.Remove(s, 1);
            txt = txt.Insert(c, text);
            if (!CheckSegment(txt, out justShiftPeriods))
                return DoRecalculation(e, textBox, oldtxt, text, c);
            return txt;
        }

        private void HandleNumberAfterPeriod(TextCompositionEventArgs e,
            string text, TextBox textBox, int c)
        {
            if (textBox.Text.Length > c)
            {
                var fp = IndexOf(".", textBox.Text, c);
                if (fp != textBox.Text.Length)
                {
                    var dist = fp - c;
                    textBox.Text = textBox.Text.Remove(c, dist);
                    textBox.CaretIndex = c + 1;
                }
                else
                {
                    textBox.CaretIndex = fp;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns the nearest period at or before start, or -1 when there is none, so the start of
        /// the text acts like a period at -1; a negative start is returned unchanged.
        /// </summary>
        private int LastIndexOf(string search, string txt, int start)
        {
            if (start < 0)
                return start;
            return txt.LastIndexOf(search, start);
        }

        /// <summary>
        /// Returns the text length instead of -1, so the end acts like a period. Together with
        /// LastIndexOf, a caret anywhere in "192" gives -1 and 3, a distance of 4, which means the
        /// segment is full.
        /// </summary>
        private static int IndexOf(string search, string txt, int start)
        {
            var i = txt.IndexOf(search, start);
            return i == -1 ? txt.Length : i;
        }

        /// <summary>
        /// dist is the period-to-period distance around the caret: 1 to 3 means the segment has
        /// room, 4 means it is full, and 0 means the caret sits directly before a period.
        /// </summary>
        private void HandlePeriods(
            TextCompositionEventArgs e, string txt, TextBox textBox, int c, int dp, int dist, int numPeriods)
        {
            string ret;
            bool justShiftPeriods;

            switch (dist)
            {
                case 0:
                    // Measures the segment that ends at this period. Typing 3 at caret 2 of "12.5"
                    // gives a distance of 3, so the digit is inserted and the text becomes
                    // "123.5"; when that segment is full, the input is retried just after the
                    // period.
                    var distMod = Math.Abs(LastIndexOf(".", textBox.Text, c - 1) - dp);
                    if (4 > distMod)
                    {
                        HandlePeriods(e, txt, textBox, c, dp, distMod, numPeriods);
                        return;
                    }

                    RelocateCaret(e, c + 1, txt, textBox);
                    return;
                case 4:
                    // At the end of a full segment, a non-period character gets a period inserted
                    // before it to start a new segment; once three periods exist, the input is
                    // dropped.
                    if (textBox.Text.Length <= c)
                    {
                        if (numPeriods >= 3)
                        {
                            e.Handled = true;
                            textBox.CaretIndex = c + 1;
                            break;
                        }

                        if (txt != ".")
                        {
                            textBox.Text = CalculatePassiveInsertText(e, textBox, ".", c, false, out justShiftPeriods);
                            textBox.Text =
                                CalculatePassiveInsertText(e, textBox, txt, c + 1, false, out justShiftPeriods);
                        }
                        else
                        {
                            textBox.Text = CalculatePassiveInsertText(e, textBox, txt, c, false, out justShiftPeriods);
                        }

                        textBox.CaretIndex = c + 2;
                    }
                    else
                    {
                        // Inside a full segment the typed character replaces the one after the
                        // caret: typing 5 at caret 1 of "192" gives "152".
                        ret = CalculatePassiveInsertText(e, textBox, txt, c, true, out justShiftPeriods, c);
                        if (!justShiftPeriods)
                        {
                            textBox.Text = ret;
                            textBox.CaretIndex = c + 1;
                        }
                        else
                        {
                            // DoRecalculation may have moved the caret, so it advances from there
                            // rather than from c.
                            var idx = textBox.CaretIndex;
                            textBox.Text = ret;
                            textBox.CaretIndex = idx + 1;
                        }
                    }

                    e.Handled = true;
                    break;
                case 2:
                case 3:
                default:
                    ret = CalculatePassiveInsertText(e, textBox, txt, c, false, out justShiftPeriods);
                    e.Handled = true;
                    if (!justShiftPeriods)
                    {
                        textBox.Text = ret;
                        textBox.CaretIndex = c + 1;
                    }
                    else
                    {
                        var idx = textBox.CaretIndex;
                        textBox.Text = ret;
                        textBox.CaretIndex = idx + 1;
                    }

                    break;
            }
        }

        /// <summary>
        /// Only text that IPAddress.Parse accepts is pasted, and the box is cleared first so the
        /// paste replaces the existing contents. Anything else cancels the paste.
        /// </summary>
        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var pastedText = (string)e.DataObject.GetData(typeof(string));
                try
                {
                    IPAddress.Parse(pastedText);
                    textBox.Clear();
                }
                catch (Exception)
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Resolves an insertion that pushed a segment above 255, starting from the text before it.
        /// With the caret inside the segment, the whole segment becomes the typed character, so 9
        /// at caret 5 of "192.25" gives "192.9". With the caret at the segment's end and fewer than
        /// three periods, a period and then the character are typed through RelocateCaret, so 9 at
        /// the end of "192.25" gives "192.25.9".
        /// </summary>
        private string DoRecalculation(TextCompositionEventArgs e,
            TextBox textBox, string txt, string text, int dp)
        {
            var prd = LastIndexOf(".", txt, dp);
            var nxt = IndexOf(".", txt, dp);
            var dist = nxt - prd;
            var numPeriods = GetNumPeriods(txt);
            if (0 < dist)
            {
                if (dp != nxt)
                {
                    txt = txt.Remove(prd + 1, dist - 1);
                    txt = txt.Insert(prd + 1, text);
                    textBox.CaretIndex = prd + 1;
                }
                else if (numPeriods < 3)
                {
                    RelocateCaret(e, textBox.CaretIndex, ".", textBox);
                    RelocateCaret(e, textBox.CaretIndex, text, textBox);
                    txt = textBox.Text;
                }
            }
            else
            {
                // A non-positive distance means the caret is on a period, so the input is retried
                // just after it.
                RelocateCaret(e, nxt + 1, text, textBox);
                textBox.CaretIndex = textBox.CaretIndex - 1;
                txt = textBox.Text;
            }

            return txt;
        }

        private void TextBoxBase_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = (TextBox)sender;
            var delta = e.Text;
            RelocateCaret(e, textBox.CaretIndex, delta, textBox);
        }

        /// <summary>
        /// Fails at the first non-empty segment above 255; justShiftPeriods is set only when that
        /// segment is among the first three.
        /// </summary>
        private bool CheckSegment(string address, out bool justShiftPeriods)
        {
            justShiftPeriods = false;

            var split = address.Split(new[] { '.' });
            var i = 0;
            foreach (var segment in split)
            {
                if (!string.IsNullOrEmpty(segment) && int.Parse(segment) > 255)
                {
                    if (i < 3) justShiftPeriods = true;
                    return false;
                }

                i++;
            }

            return true;
        }

        /// <summary>
        /// Entry point for each typed string at caret dp. Non-address characters are dropped and
        /// the caret stays put, and a period beyond the third goes to HandleNumberAfterPeriod.
        /// Otherwise a surrounding distance of at most 4 goes to HandlePeriods, and a wider one is
        /// dropped.
        /// </summary>
        private void RelocateCaret(TextCompositionEventArgs e,
            int dp, string text, TextBox textBox)
        {
            if (!VerifyAddress(text))
            {
                e.Handled = true;
                textBox.CaretIndex = dp;
                return;
            }

            var numPeriods = GetNumPeriods(textBox.Text);

            if (text == "." && numPeriods >= 3)
            {
                HandleNumberAfterPeriod(e, text, textBox, dp);
                return;
            }

            var pc = LastIndexOf(".", textBox.Text, dp);
            var nc = IndexOf(".", textBox.Text, dp);
            var dist = nc - pc;
            if (4 >= dist)
            {
                HandlePeriods(e, text, textBox, dp, nc, dist, numPeriods);
                return;
            }

            e.Handled = true;
        }
    }
}
