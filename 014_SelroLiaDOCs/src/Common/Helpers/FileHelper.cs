/*
 * Counts lines in a file by reading it one character at a time and counting '\n' characters.
 */
using System.IO;

namespace SelroLia.DOCs.Common.Helpers
{
	public static class FileHelper
	{
		public static int GetLineCount(string filePath)
		{
			using (var stream = File.OpenRead(filePath))
			using (var reader = new StreamReader(stream))
			{
				var previousCharacter = 0;
				var lineCount = 0;

				// A final line with no trailing '\n' is not counted, so "a\nb" gives 1 and an
				// empty file gives 0. '\r' characters are ignored.
				while ((previousCharacter = reader.Read()) != -1)
				{
					if (previousCharacter == '\n')
					{
						lineCount++;
					}
				}

				return lineCount;
			}
		}
	}
}
