using System;
using System.Linq;

namespace Veltelio.NextOfKin
{
	public static class StringExtensions
	{
		private static readonly string[] LineSeparators = { "\r\n", "\n", "\r" };

		/// <summary>
		/// The longest line of a multi-line text; the first one wins a tie.
		/// </summary>
		public static string GetLineWithMaxLength(this string text)
		{
			return text.Split(LineSeparators, StringSplitOptions.None).Aggregate((longest, line) => line.Length > longest.Length ? line : longest);
		}

		public static int GetLinesCount(this string text)
		{
			return text.Split(LineSeparators, StringSplitOptions.None).Length;
		}
	}
}
