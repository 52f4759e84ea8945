// Stand-in for DevExpress's RichEditDocumentServer (DevExpress.XtraRichEdit) and its Document API
// (DevExpress.XtraRichEdit.API.Native): a document loaded from RTF or HTML, its plain text, find
// and replace in the text (an RTF document keeps its formatting), and the document written back as
// RTF or as HTML (RTF to HTML by RtfPipe).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
	public partial class RichEditDocumentServer : IDisposable
	{
		public Document Document { get; } = new Document();

		public string RtfText
		{
			get => Document.RtfText;
			set => Document.RtfText = value;
		}

		public string HtmlText
		{
			get => Document.HtmlText;
			set => Document.HtmlText = value;
		}

		public void Dispose()
		{
		}
	}
}

namespace DevExpress.XtraRichEdit.API.Native
{
	/// <summary>
	/// A part of the document's text. A range the document gave out follows later replacements
	/// before it.
	/// </summary>
	public class DocumentRange
	{
		internal DocumentRange(int start, int length)
		{
			Start = start;
			Length = length;
		}

		internal int Start { get; set; }

		internal int Length { get; set; }

		internal int End => Start + Length;
	}

	public class Document
	{
		private const string ParagraphEnd = "\r\n";

		// Destinations whose text is not part of the document's text.
		private static readonly HashSet<string> _hiddenDestinations = new HashSet<string>
		{
			"fonttbl", "colortbl", "stylesheet", "info", "pict", "fldinst", "listtable", "listoverridetable",
			"rsidtbl", "generator", "themedata", "colorschememapping", "datastore", "latentstyles", "xmlnstbl",
			"header", "footer", "headerl", "headerr", "headerf", "footerl", "footerr", "footerf", "object", "shppict",
		};

		private readonly List<DocumentRange> _ranges = new List<DocumentRange>();
		private string _rtf;
		private string _html;
		private string _text = string.Empty;

		// For an RTF document: where each character of the text stands in the RTF.
		private List<(int Start, int End)> _sources;

		public string Text => _text;

		public string RtfText
		{
			get => _rtf ?? ToRtf(_text);
			set
			{
				_rtf = value ?? string.Empty;
				_html = null;
				_ranges.Clear();
				(_text, _sources) = ReadRtf(_rtf);
			}
		}

		public string HtmlText
		{
			get => _html ?? (_rtf != null ? RtfPipe.Rtf.ToHtml(_rtf) : WebUtility.HtmlEncode(_text).Replace(ParagraphEnd, "<br>"));
			set
			{
				_html = value ?? string.Empty;
				_rtf = null;
				_sources = null;
				_ranges.Clear();
				_text = ReadHtml(_html);
			}
		}

		public DocumentRange[] FindAll(Regex regex)
		{
			var ranges = new List<DocumentRange>();
			foreach (Match match in regex.Matches(_text))
				ranges.Add(new DocumentRange(match.Index, match.Length));

			_ranges.AddRange(ranges);
			return ranges.ToArray();
		}

		public string GetText(DocumentRange range) => _text.Substring(range.Start, range.Length);

		/// <summary>
		/// In an RTF document the new text takes the formatting of the range's first character; the
		/// formatting changes within the range stay, after it.
		/// </summary>
		public void Replace(DocumentRange range, string text)
		{
			text = text ?? string.Empty;
			if (range.Start < 0 || range.End > _text.Length)
				throw new ArgumentOutOfRangeException(nameof(range));

			var length = _text.Length;
			if (_rtf != null)
			{
				_rtf = ReplaceRtf(range, text);
				(_text, _sources) = ReadRtf(_rtf);
			}
			else
			{
				_html = null;
				_text = _text.Substring(0, range.Start) + text + _text.Substring(range.End);
			}

			var delta = _text.Length - length;
			foreach (var other in _ranges)
			{
				if (!ReferenceEquals(other, range) && other.Start >= range.End)
					other.Start += delta;
			}

			range.Length += delta;
		}

		private string ReplaceRtf(DocumentRange range, string text)
		{
			int start;
			int end;
			if (range.Length == 0)
			{
				start = end = range.Start < _sources.Count ? _sources[range.Start].Start : ClosingBrace(_rtf);
			}
			else
			{
				start = _sources[range.Start].Start;
				end = _sources[range.End - 1].End;
			}

			// What stands between the range's characters (groups, formatting) is kept.
			var kept = new StringBuilder();
			var position = start;
			for (var i = range.Start; i < range.End; i++)
			{
				kept.Append(_rtf, position, _sources[i].Start - position);
				position = _sources[i].End;
			}

			return _rtf.Substring(0, start) + EscapeRtf(text) + kept + _rtf.Substring(end);
		}

		private static int ClosingBrace(string rtf)
		{
			var index = rtf.LastIndexOf('}');
			return index < 0 ? rtf.Length : index;
		}

		private static string EscapeRtf(string text)
		{
			var result = new StringBuilder(text.Length);
			for (var i = 0; i < text.Length; i++)
			{
				var ch = text[i];
				if (ch == '\\' || ch == '{' || ch == '}')
					result.Append('\\').Append(ch);
				else if (ch == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
					continue;
				else if (ch == '\n' || ch == '\r')
					result.Append("\\par ");
				else if (ch == '\t')
					result.Append("\\tab ");
				else if (ch > 127)
					result.Append("\\u").Append((short)ch).Append('?');
				else
					result.Append(ch);
			}

			return result.ToString();
		}

		private static string ToRtf(string text) => "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Times New Roman;}}\\f0 " + EscapeRtf(text) + "}";

		/// <summary>
		/// The text of RTF: the characters of its text and escapes, paragraph ends as "\r\n", the
		/// text of hidden destinations left out; with the place of each character in the RTF.
		/// </summary>
		private static (string, List<(int, int)>) ReadRtf(string rtf)
		{
			var text = new StringBuilder();
			var sources = new List<(int, int)>();
			var hiddenDepth = -1;
			var depth = 0;
			var skipAfterUnicode = 1;
			var skip = 0;
			var encoding = Encoding.GetEncoding(1252);

			void Add(string value, int start, int end)
			{
				if (hiddenDepth >= 0)
					return;

				if (skip > 0)
				{
					skip--;
					return;
				}

				foreach (var ch in value)
				{
					text.Append(ch);
					sources.Add((start, end));
				}
			}

			var i = 0;
			while (i < rtf.Length)
			{
				var ch = rtf[i];
				if (ch == '{')
				{
					depth++;
					i++;
					if (hiddenDepth < 0 && i + 1 < rtf.Length && rtf[i] == '\\' && rtf[i + 1] == '*')
						hiddenDepth = depth;
					continue;
				}

				if (ch == '}')
				{
					if (depth == hiddenDepth)
						hiddenDepth = -1;
					depth--;
					i++;
					continue;
				}

				if (ch == '\r' || ch == '\n')
				{
					i++;
					continue;
				}

				if (ch != '\\')
				{
					Add(ch.ToString(), i, i + 1);
					i++;
					continue;
				}

				var start = i;
				if (i + 1 >= rtf.Length)
					break;

				var next = rtf[i + 1];
				if (!IsAsciiLetter(next))
				{
					i += 2;
					if (next == '\'' && i + 2 <= rtf.Length)
					{
						var code = Convert.ToByte(rtf.Substring(i, 2), 16);
						i += 2;
						Add(encoding.GetString(new[] { code }), start, i);
					}
					else if (next == '\\' || next == '{' || next == '}')
						Add(next.ToString(), start, i);
					else if (next == '~')
						Add("\u00A0", start, i);
					else if (next == '_')
						Add("\u2011", start, i);
					else if (next == '\r' || next == '\n')
						Add(ParagraphEnd, start, i);
					continue;
				}

				i++;
				var wordStart = i;
				while (i < rtf.Length && IsAsciiLetter(rtf[i]))
					i++;
				var word = rtf.Substring(wordStart, i - wordStart);
				var parameterStart = i;
				if (i < rtf.Length && rtf[i] == '-')
					i++;
				while (i < rtf.Length && char.IsDigit(rtf[i]))
					i++;
				var parameter = i > parameterStart ? int.Parse(rtf.Substring(parameterStart, i - parameterStart)) : (int?)null;
				if (i < rtf.Length && rtf[i] == ' ')
					i++;

				if (hiddenDepth < 0 && _hiddenDestinations.Contains(word) && start > 0 && rtf[start - 1] == '{')
				{
					hiddenDepth = depth;
					continue;
				}

				switch (word)
				{
					case "par":
					case "line":
					case "row":
						Add(ParagraphEnd, start, i);
						break;
					case "tab":
					case "cell":
						Add("\t", start, i);
						break;
					case "ansicpg":
						if (parameter.HasValue)
							encoding = Encoding.GetEncoding(parameter.Value);
						break;
					case "uc":
						skipAfterUnicode = parameter ?? 1;
						break;
					case "u":
						if (parameter.HasValue)
						{
							Add(((char)(short)parameter.Value).ToString(), start, i);
							skip = hiddenDepth < 0 ? skipAfterUnicode : 0;
						}
						break;
				}
			}

			// The last paragraph's end is not part of the text.
			if (text.Length >= ParagraphEnd.Length && text.ToString(text.Length - ParagraphEnd.Length, ParagraphEnd.Length) == ParagraphEnd)
			{
				text.Length -= ParagraphEnd.Length;
				sources.RemoveRange(sources.Count - ParagraphEnd.Length, ParagraphEnd.Length);
			}

			return (text.ToString(), sources);
		}

		private static bool IsAsciiLetter(char ch) => (ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z');

		/// <summary>
		/// The text of HTML: the text of its elements (not of scripts and styles), blocks and line
		/// breaks as paragraph ends, runs of white space as one space, character references decoded.
		/// </summary>
		private static string ReadHtml(string html)
		{
			var text = Regex.Replace(html, @"<(script|style|head)\b[^>]*>.*?</\1\s*>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
			text = Regex.Replace(text, @"\s+", " ");
			text = Regex.Replace(text, @"<br\b[^>]*>|</(p|div|li|tr|h[1-6])\s*>", "\n", RegexOptions.IgnoreCase);
			text = Regex.Replace(text, @"<[^>]*>", string.Empty);
			text = WebUtility.HtmlDecode(text);
			var lines = text.Split('\n');
			for (var i = 0; i < lines.Length; i++)
				lines[i] = lines[i].Trim(' ');

			return string.Join(ParagraphEnd, lines).TrimEnd('\r', '\n');
		}
	}
}
