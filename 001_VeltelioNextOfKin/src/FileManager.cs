/*
 * Static helpers over the application's isolated storage: raw string files, objects serialized as
 * JSON through Newtonsoft, and deletion of files and single-level directories. Reads return null
 * or default when a file is missing, so callers treat absence as no data. Passing a string value
 * picks the raw-text Write overload, while other types go through JSON.
 */
using Newtonsoft.Json;
using System.IO;
using System.IO.IsolatedStorage;

namespace Veltelio.NextOfKin
{
	public static class FileManager
	{
		public static void DeleteDirectory(string directoryPath)
		{
			var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();

			if (fileStorage.DirectoryExists(directoryPath))
			{
				// GetFileNames returns bare names, so each is combined with the directory again
				// before deleting; only files directly inside are removed, and the directory must
				// be empty for the final delete to succeed.
				var filesSearchPattern = Path.Combine(directoryPath, "*.*");

				foreach (var fileName in fileStorage.GetFileNames(filesSearchPattern))
				{
					var path = Path.Combine(directoryPath, fileName);
					fileStorage.DeleteFile(path);
				}

				fileStorage.DeleteDirectory(directoryPath);
			}
		}

		public static void DeleteFile(string fileName)
		{
			var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();

			if (fileStorage.FileExists(fileName))
				fileStorage.DeleteFile(fileName);
		}

		public static string Read(string fileName)
		{
			string content = null;
			var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();

			if (fileStorage.FileExists(fileName))
			{
				using (var streamReader = new StreamReader(fileStorage.OpenFile(fileName, FileMode.Open, FileAccess.Read)))
					content = streamReader.ReadToEnd();
			}

			return content;
		}

		/// <summary>
		/// Delegates with a null directory, which becomes an empty string, so Path.Combine yields
		/// the bare file name.
		/// </summary>
		public static T Read<T>(string fileName)
		{
			return Read<T>(null, fileName);
		}

		public static T Read<T>(string directoryPath, string fileName)
		{
			T returnValue = default;
			var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();

			if (directoryPath == null)
				directoryPath = string.Empty;

			var path = Path.Combine(directoryPath, fileName);

			if (fileStorage.FileExists(path))
			{
				string fileContent = null;

				using (var streamReader = new StreamReader(fileStorage.OpenFile(path, FileMode.Open, FileAccess.Read)))
					fileContent = streamReader.ReadToEnd();

				// An empty file yields default(T) without any call to the deserializer.
				if (!string.IsNullOrEmpty(fileContent))
					returnValue = JsonConvert.DeserializeObject<T>(fileContent);
			}

			return returnValue;
		}

		public static void Write(string fileName, string value)
		{
			// FileMode.Create truncates an existing file; a null value writes nothing and leaves
			// an empty file, which Read(string) then returns as "".
			using (var streamWriter = new StreamWriter(IsolatedStorageFile.GetUserStoreForApplication().OpenFile(fileName, FileMode.Create, FileAccess.Write)))
				streamWriter.Write(value);
		}

		public static void Write<T>(string fileName, T value)
		{
			Write(null, fileName, value);
		}

		public static void Write<T>(string directoryPath, string fileName, T value)
		{
			var fileStorage = IsolatedStorageFile.GetUserStoreForApplication();

			if (directoryPath == null)
				directoryPath = string.Empty;

			var path = Path.Combine(directoryPath, fileName);

			// Null means delete: an existing file is removed and nothing is written.
			if (value == null)
			{
				if (fileStorage.FileExists(path))
					fileStorage.DeleteFile(path);

				return;
			}

			if (!string.IsNullOrEmpty(directoryPath) && !fileStorage.DirectoryExists(directoryPath))
				fileStorage.CreateDirectory(directoryPath);

			var serializedObject = JsonConvert.SerializeObject(value);

			using (var streamWriter = new StreamWriter(fileStorage.OpenFile(path, FileMode.Create, FileAccess.Write)))
				streamWriter.Write(serializedObject);
		}
	}
}
