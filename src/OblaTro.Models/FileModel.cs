/*
 * Describes one file or folder entry; a folder can nest further entries through Contents, forming
 * a tree of the same type.
 */
using System;
using System.Collections.Generic;

namespace OblaTro.Models
{
	public class FileModel
	{
		public string Id { get; set; }
		public string Path { get; set; }
		public string Location { get; set; }
		public DateTime? ModifiedDate { get; set; }
		public long Size { get; set; }
		public bool IsFolder { get; set; }
		public IEnumerable<FileModel> Contents { get; set; }
		/// <summary>
		/// Folders yield an empty string; for files the extension comes from Path with its dot, so
		/// "docs/a.txt" gives ".txt".
		/// </summary>
		public string FileExtension => IsFolder ? string.Empty : System.IO.Path.GetExtension(Path);
		public bool IsCloudFile { get; set; }
	}
}
