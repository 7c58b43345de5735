// Stand-in for Syncfusion's rich text painting helpers (paid library, not served): a small replacement on Windows Forms, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Syncfusion.Drawing
{
    /// <summary>
    /// Paints RTF text: the RTF is reduced to runs of text with bold, italic, underline, size and
    /// colour, which are word-wrapped and drawn with Graphics.DrawString.
    /// </summary>
    public static class RichTextPaint
    {
        struct Fmt { public bool B, I, U; public float Size; public int Color; }
        class Run { public string Text; public Fmt F; public bool Break; }

        static readonly HashSet<string> Skipped = new HashSet<string> {
            "fonttbl", "stylesheet", "info", "fldinst", "pict", "object", "header", "footer", "listtable", "listoverridetable", "generator", "themedata" };
        const float DefaultSize = 8.25f;

        public static bool IsValidRtf(string text)
        {
            if (text == null || !text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal)) return false;
            int depth = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (ch == '\\') i++;
                else if (ch == '{') depth++;
                else if (ch == '}' && --depth < 0) return false;
            }
            return depth == 0;
        }

        /// <summary>Replaces each {\field ...{\fldrslt shown}} group by {shown}.</summary>
        internal static string FlattenFields(string rtf)
        {
            int start;
            while ((start = rtf.IndexOf(@"{\field", StringComparison.Ordinal)) >= 0)
            {
                int end = GroupEnd(rtf, start), res = rtf.IndexOf(@"{\fldrslt", start, StringComparison.Ordinal);
                if (end < 0) break;
                string shown = res > start && res < end ? rtf.Substring(res + 9, GroupEnd(rtf, res) - res - 9) : "";
                rtf = rtf.Substring(0, start) + "{" + shown + "}" + rtf.Substring(end + 1);
            }
            return rtf;
        }

        static int GroupEnd(string s, int open)
        {
            for (int i = open, depth = 0; i < s.Length; i++)
            {
                if (s[i] == '\\') i++;
                else if (s[i] == '{') depth++;
                else if (s[i] == '}' && --depth == 0) return i;
            }
            return -1;
        }

        static List<Run> Parse(string rtf, List<Color> colors)
        {
            var runs = new List<Run>();
            var stack = new Stack<Fmt>();
            var f = new Fmt { Size = DefaultSize };
            var sb = new StringBuilder();
            int skipBelow = int.MaxValue, colorDepth = -1, red = 0, green = 0, blue = 0, uskip = 0;
            bool colorSet = false, groupStart = false;
            Action flush = () => { if (sb.Length > 0) { runs.Add(new Run { Text = sb.ToString(), F = f }); sb.Length = 0; } };
            Action<string> text = s => { if (stack.Count < skipBelow && colorDepth < 0) sb.Append(s); };
            for (int i = 0; i < rtf.Length; i++)
            {
                char ch = rtf[i];
                if (ch == '{') { flush(); stack.Push(f); groupStart = true; continue; }
                if (ch == '}')
                {
                    flush();
                    if (stack.Count == colorDepth) colorDepth = -1;
                    if (stack.Count > 0) f = stack.Pop();
                    if (stack.Count < skipBelow) skipBelow = int.MaxValue;
                    continue;
                }
                bool first = groupStart; groupStart = false;
                if (ch == '\r' || ch == '\n') continue;
                if (ch != '\\')
                {
                    if (colorDepth >= 0 && ch == ';') { colors.Add(colorSet ? Color.FromArgb(red, green, blue) : Color.Empty); red = green = blue = 0; colorSet = false; }
                    else if (uskip > 0) uskip--;
                    else text(ch.ToString());
                    continue;
                }
                if (++i >= rtf.Length) break;
                ch = rtf[i];
                if (!char.IsLetter(ch))
                {
                    if (ch == '\'' && i + 2 < rtf.Length)
                    {
                        int code = Convert.ToInt32(rtf.Substring(i + 1, 2), 16); i += 2;
                        if (uskip > 0) uskip--; else text(Encoding.GetEncoding(1252).GetString(new[] { (byte)code }));
                    }
                    else if (ch == '*') { if (first && stack.Count < skipBelow) skipBelow = stack.Count; }
                    else if (ch == '~') text("\u00a0");
                    else if (ch == '_') text("-");
                    else if (ch == '\\' || ch == '{' || ch == '}') text(ch.ToString());
                    continue;
                }
                int start = i;
                while (i < rtf.Length && char.IsLetter(rtf[i])) i++;
                string word = rtf.Substring(start, i - start);
                int numStart = i;
                if (i < rtf.Length && rtf[i] == '-') i++;
                while (i < rtf.Length && char.IsDigit(rtf[i])) i++;
                int n; bool hasN = int.TryParse(rtf.Substring(numStart, i - numStart), out n);
                if (!(i < rtf.Length && rtf[i] == ' ')) i--;
                if (Skipped.Contains(word)) { if (stack.Count < skipBelow) skipBelow = stack.Count; continue; }
                if (colorDepth >= 0)
                {
                    if (word == "red") { red = n; colorSet = true; } else if (word == "green") { green = n; colorSet = true; } else if (word == "blue") { blue = n; colorSet = true; }
                    continue;
                }
                switch (word)
                {
                    case "colortbl": colorDepth = stack.Count; colors.Clear(); break;
                    case "par": case "line": flush(); if (stack.Count < skipBelow) runs.Add(new Run { Break = true, F = f }); break;
                    case "tab": text("    "); break;
                    case "u": text(((char)(n < 0 ? n + 65536 : n)).ToString()); uskip = 1; break;
                    case "lquote": text("\u2018"); break;
                    case "rquote": text("\u2019"); break;
                    case "ldblquote": text("\u201c"); break;
                    case "rdblquote": text("\u201d"); break;
                    case "bullet": text("\u2022"); break;
                    case "endash": text("\u2013"); break;
                    case "emdash": text("\u2014"); break;
                    default:
                        Fmt g = f;
                        bool on = !hasN || n != 0;
                        if (word == "b") g.B = on;
                        else if (word == "i") g.I = on;
                        else if (word == "ul") g.U = on;
                        else if (word == "ulnone") g.U = false;
                        else if (word == "cf") g.Color = n;
                        else if (word == "fs" && n > 0) g.Size = n / 2f;
                        else if (word == "plain") g = new Fmt { Size = DefaultSize };
                        else break;
                        if (!g.Equals(f)) { flush(); f = g; }
                        break;
                }
            }
            flush();
            return runs;
        }

        static readonly Dictionary<string, Font> fonts = new Dictionary<string, Font>();
        static Font FontFor(Fmt f)
        {
            FontStyle s = (f.B ? FontStyle.Bold : 0) | (f.I ? FontStyle.Italic : 0);
            string key = f.Size + "|" + (int)s;
            Font font;
            if (!fonts.TryGetValue(key, out font)) fonts[key] = font = new Font("Arial", f.Size, s);
            return font;
        }

        /// <summary>
        /// Draws rtf (or plain text, if it is not RTF) into bounds over backColor. The rich text box,
        /// printing flag, grid bounds, cell bounds and zoom are accepted for the callers' sake.
        /// </summary>
        public static void DrawRichText(Graphics g, RichTextBox richTextBox, string rtf, bool printing, Rectangle gridBounds,
            Rectangle bounds, Rectangle cellBounds, Color backColor, bool wrapText, int zoomPercent)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0) return;
            if (!backColor.IsEmpty) using (var b = new SolidBrush(backColor)) g.FillRectangle(b, bounds);
            var colors = new List<Color>();
            List<Run> runs = IsValidRtf(rtf) ? Parse(rtf, colors) : new List<Run> { new Run { Text = rtf ?? "", F = new Fmt { Size = DefaultSize } } };
            System.Drawing.Drawing2D.GraphicsState state = g.Save();
            g.IntersectClip(bounds);
            using (var sf = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                sf.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                float x = bounds.X, y = bounds.Y, lineH = 0;
                foreach (Run run in runs)
                {
                    Font font = FontFor(run.F);
                    if (run.Break) { y += lineH > 0 ? lineH : font.GetHeight(g); x = bounds.X; lineH = 0; continue; }
                    Color c = run.F.Color > 0 && run.F.Color < colors.Count && !colors[run.F.Color].IsEmpty ? colors[run.F.Color] : SystemColors.WindowText;
                    using (var brush = new SolidBrush(c))
                        foreach (Match m in Regex.Matches(run.Text, @"\S+\s*|\s+"))
                        {
                            float w = g.MeasureString(m.Value, font, PointF.Empty, sf).Width;
                            if (wrapText && x + w > bounds.Right && x > bounds.X)
                            {
                                y += lineH > 0 ? lineH : font.GetHeight(g); x = bounds.X; lineH = 0;
                                if (m.Value.Trim().Length == 0) continue;
                            }
                            if (y > bounds.Bottom) break;
                            g.DrawString(m.Value, font, brush, x, y, sf);
                            if (run.F.U) // drawn by hand: small underlined fonts may lose their line
                                using (var pen = new Pen(c))
                                {
                                    float uy = y + font.GetHeight(g) * 0.9f;
                                    g.DrawLine(pen, x, uy, x + w, uy);
                                }
                            x += w;
                            lineH = Math.Max(lineH, font.GetHeight(g));
                        }
                }
            }
            g.Restore(state);
        }
    }

    /// <summary>Helpers that act on a control's window as if the user did it.</summary>
    public static class ActiveXSnapshot
    {
        /// <summary>Sends a left button press and release at location (client coordinates) to the control.</summary>
        public static void FakeLeftMouseClick(Control control, Point location)
        {
            if (control == null || !control.IsHandleCreated) return;
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
            IntPtr lParam = (IntPtr)((location.Y << 16) | (location.X & 0xFFFF));
            try
            {
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, 0x0201, (IntPtr)1, lParam) });
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, 0x0202, IntPtr.Zero, lParam) });
            }
            catch (TargetInvocationException ex)
            {
                Console.Error.WriteLine("FakeLeftMouseClick failed: " + ex.InnerException);
            }
        }
    }
}
