/*
 * Reads a stream from its current position to the end into a new byte array, leaving the stream
 * open.
 */
using System.IO;

namespace Veltelio.NextOfKin
{
	public static class Helper
	{
		public static byte[] CopyToArray(Stream stream)
		{
			using (var memoryStream = new MemoryStream())
			{
				stream.CopyTo(memoryStream);
				return memoryStream.ToArray();
			}
		}
	}
}
