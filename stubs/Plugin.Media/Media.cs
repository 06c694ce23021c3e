// Stand-in for Plugin.Media: gallery and camera both hand over the newest picture in $PHONE_HOME/pictures.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
	public static class CrossMedia
	{
		public static IMedia Current { get; } = new FolderMedia();
	}

	/// <summary>
	/// The folder stands for both the photo library and what the camera sees. The size, quality, cropping and
	/// rotation options are not applied: the file's bytes are returned as they are.
	/// </summary>
	internal sealed class FolderMedia : IMedia
	{
		private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg" };

		private static string Folder
		{
			get
			{
				var home = Environment.GetEnvironmentVariable("PHONE_HOME");
				if (string.IsNullOrEmpty(home))
					home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".veltelio-phone");
				return Path.Combine(home, "pictures");
			}
		}

		public bool IsCameraAvailable => Directory.Exists(Folder);
		public bool IsTakePhotoSupported => Directory.Exists(Folder);
		public bool IsPickPhotoSupported => Directory.Exists(Folder);

		public Task<MediaFile> PickPhotoAsync(PickMediaOptions options) => Task.FromResult(Newest());

		public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Newest());

		/// <summary>Null when there is no picture (the user cancelled); an unreadable folder is a refused permission.</summary>
		private static MediaFile Newest()
		{
			FileInfo newest;
			try
			{
				newest = new DirectoryInfo(Folder).EnumerateFiles()
					.Where(f => Extensions.Contains(f.Extension.ToLowerInvariant()))
					.OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault();
			}
			catch (DirectoryNotFoundException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				throw new MediaPermissionException("Storage");
			}
			return newest == null ? null : new MediaFile(newest.FullName);
		}
	}
}

namespace Plugin.Media.Abstractions
{
	public interface IMedia
	{
		bool IsCameraAvailable { get; }
		bool IsTakePhotoSupported { get; }
		bool IsPickPhotoSupported { get; }
		Task<MediaFile> PickPhotoAsync(PickMediaOptions options);
		Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
	}

	public enum PhotoSize
	{
		MaxWidthHeight
	}

	public class PickMediaOptions
	{
		public PhotoSize PhotoSize { get; set; }
		public int? MaxWidthHeight { get; set; }
		public int CompressionQuality { get; set; }
		public bool RotateImage { get; set; }
	}

	public class StoreCameraMediaOptions : PickMediaOptions
	{
		public bool? AllowCropping { get; set; }
	}

	public class MediaPermissionException : Exception
	{
		public MediaPermissionException(params string[] permissions)
			: base(string.Join(", ", permissions) + " permission(s) are required.")
		{
		}
	}

	public sealed class MediaFile : IDisposable
	{
		private bool _disposed;

		public MediaFile(string path)
		{
			Path = path;
		}

		public string Path { get; }

		/// <summary>A copy of the file's bytes, so no file handle stays open; the pictures folder holds upright images, so nothing is rotated.</summary>
		public Stream GetStreamWithImageRotatedForExternalStorage()
		{
			ObjectDisposedException.ThrowIf(_disposed, this);
			return new MemoryStream(File.ReadAllBytes(Path), false);
		}

		public void Dispose() => _disposed = true;
	}
}
