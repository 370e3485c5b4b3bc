using System.Collections.Generic;
using System.Text;

namespace Garvelix.PelroZo
{
	/// <summary>
	/// Comma-separated text as spreadsheets read and write it: a field holding a comma, a quote
	/// or a line break is quoted, with its quotes doubled; lines end with CR LF.
	/// </summary>
	internal static class Csv
	{
		/// <summary>
		/// One line per row, each ending with CR LF, so that tables made one after another follow
		/// on their own lines.
		/// </summary>
		public static string CreateCsv(IEnumerable<string[]> rows)
		{
			StringBuilder builder = new StringBuilder();
			foreach (string[] row in rows)
			{
				for (int i = 0; i < row.Length; i++)
				{
					if (i > 0)
						builder.Append(',');
					string field = row[i] ?? string.Empty;
					if (field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
						builder.Append('"').Append(field.Replace("\"", "\"\"")).Append('"');
					else
						builder.Append(field);
				}
				builder.Append("\r\n");
			}
			return builder.ToString();
		}

		/// <summary>
		/// The rows of the text, lines ending with CR LF or LF. An empty line gives a row of no
		/// fields; a quoted field may hold commas, doubled quotes and line breaks.
		/// </summary>
		public static IEnumerable<string[]> ParseCsv(string contents)
		{
			List<string> fields = new List<string>();
			StringBuilder field = new StringBuilder();
			bool quoted = false;
			bool lineHasContent = false;
			int i = 0;
			while (i < contents.Length)
			{
				char c = contents[i];
				if (quoted)
				{
					if (c == '"')
					{
						if (i + 1 < contents.Length && contents[i + 1] == '"')
						{
							field.Append('"');
							i++;
						}
						else
							quoted = false;
					}
					else
						field.Append(c);
				}
				else if (c == '"')
				{
					quoted = true;
					lineHasContent = true;
				}
				else if (c == ',')
				{
					fields.Add(field.ToString());
					field.Length = 0;
					lineHasContent = true;
				}
				else if (c == '\r' || c == '\n')
				{
					if (c == '\r' && i + 1 < contents.Length && contents[i + 1] == '\n')
						i++;
					yield return EndLine(fields, field, lineHasContent);
					lineHasContent = false;
				}
				else
				{
					field.Append(c);
					lineHasContent = true;
				}
				i++;
			}
			if (lineHasContent)
				yield return EndLine(fields, field, true);
		}

		private static string[] EndLine(List<string> fields, StringBuilder field, bool lineHasContent)
		{
			if (lineHasContent)
				fields.Add(field.ToString());
			string[] line = fields.ToArray();
			fields.Clear();
			field.Length = 0;
			return line;
		}
	}
}
