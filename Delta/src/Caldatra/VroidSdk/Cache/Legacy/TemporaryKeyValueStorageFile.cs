/*
 * Implements IFileReadWriteDelete by joining each given path onto a fixed base directory and
 * passing the result to the wrapped IFileReadWrite. Deletion checks existence through that reader,
 * then removes the file directly.
 */
using System.IO;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Cache.Legacy
{
	internal sealed class TemporaryKeyValueStorageFile : IFileReadWriteDelete
	{
		private IFileReadWrite _fileReadWrite;
		private readonly string _temporaryKeyValueStorageFilePath;

		public TemporaryKeyValueStorageFile(string temporaryKeyValueStorageFilePath, IFileReadWrite fileCryptable)
		{
			_fileReadWrite = fileCryptable;
			_temporaryKeyValueStorageFilePath = temporaryKeyValueStorageFilePath;
		}

		public byte[] Load(string filePath)
		{
			return _fileReadWrite.Load(ExpandFilePath(filePath));
		}

		public bool IsFileExist(string filePath)
		{
			return _fileReadWrite.IsFileExist(ExpandFilePath(filePath));
		}

		public void Save(string filePath, byte[] data)
		{
			_fileReadWrite.Save(ExpandFilePath(filePath), data);
		}

		public void Delete(string filePath)
		{
			if (IsFileExist(filePath))
			{
				File.Delete(ExpandFilePath(filePath));
			}
		}

		public void DeleteStorageFile(string fileName)
		{
			var path = ExpandFilePath(fileName);
			if (IsFileExist(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// Path.Combine returns filePath unchanged when it is rooted, so only relative names end up
		/// under the base directory.
		/// </summary>
		private string ExpandFilePath(string filePath)
		{
			return Path.Combine(_temporaryKeyValueStorageFilePath, filePath);
		}
	}
}
