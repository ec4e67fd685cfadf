/*
 * Describes one archive file by its file info and an id. The id is the file name without extension
 * followed by GetHexHash of the MD5 hash of the file's contents, which is read once in the
 * constructor.
 */
using System.IO;
using System.IO.Abstractions;
using System.Security.Cryptography;

using PelriVel;

namespace LogStorage
{
	internal class ArchiveInfo
	{
		public IFileInfo FileInfo { get; }
		public string Id { get; }
		public IFileSystem FileSystem { get; }

		public ArchiveInfo(string path, IFileSystem fileSystem)
		{
			FileSystem = fileSystem;
			FileInfo = FileSystem.FileInfo.FromFileName(path);
			Id = ComputeId(path);
		}

		string ComputeId(string path)
		{
			using (Stream stream = FileSystem.File.OpenRead(path))
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(stream);
				string fileName = FileSystem.Path.GetFileNameWithoutExtension(path);
				return fileName + hash.GetHexHash();
			}
		}
	}
}
