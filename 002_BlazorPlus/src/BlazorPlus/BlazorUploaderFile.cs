/*
 * Describes one uploaded file: id, size, MIME type and name, with a colon-separated text form that
 * ToString writes and the internal constructor reads back.
 */
using System;
using System.IO;

namespace BlazorPlus
{

	public class BlazorUploaderFile
	{
		public BlazorUploaderFile()
		{

		}
		public int FileId { get; set; }
		public long FileSize { get; set; }
		public string FileMime { get; set; }
		public string FileName { get; set; }

		public bool Cancel { get; set; }
		public Stream Stream { get; set; }


		/// <summary>
		/// AbortUpload does nothing when this is unset.
		/// </summary>
		internal Action OnAbort;
		public void AbortUpload()
		{
			if (OnAbort != null) OnAbort();
		}
		internal BlazorUploaderFile(string s)
		{
			// A limit of 4 parts keeps colons inside the name, so "3:1024:text/plain:a:b.txt"
			// gives FileName "a:b.txt".
			string[] ss = s.Split(':', 4);
			FileId = int.Parse(ss[0]);
			FileSize = long.Parse(ss[1]);
			FileMime = ss[2];
			FileName = ss[3];
		}
		public override string ToString()
		{
			return FileId.ToString() + ":" + FileSize.ToString() + ":" + FileMime + ":" + FileName;
		}

	}
}
