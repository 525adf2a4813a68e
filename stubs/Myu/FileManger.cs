// Stand-in for the maker's data file reader (namespace Myu.FileManger), which is not here. A data
// file is a zip archive; its entries, in their order, are the items.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Myu.FileManger
{
	public class SplitItemCollection : IEnumerable<SplitItem>, System.IDisposable
	{
		readonly ZipArchive archive;
		readonly List<SplitItem> items;

		public SplitItemCollection( string path )
		{
			archive = ZipFile.OpenRead( path );
			items = archive.Entries.Select( entry => new SplitItem( entry ) ).ToList();
		}
		public SplitItem this[int index] => items[index];
		public IEnumerator<SplitItem> GetEnumerator() => items.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		public void Dispose() => archive.Dispose();
	}

	public class SplitItem
	{
		readonly ZipArchiveEntry entry;

		internal SplitItem( ZipArchiveEntry entry )
		{
			this.entry = entry;
		}
		/// <summary>
		/// A copy of the item in memory, which stays readable after the collection is disposed.
		/// </summary>
		public Stream GetStream()
		{
			var memory = new MemoryStream();
			using ( var stream = entry.Open() )
				stream.CopyTo( memory );
			memory.Position = 0;
			return memory;
		}
	}
}
