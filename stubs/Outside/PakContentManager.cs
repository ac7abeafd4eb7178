// Stand-in for EasyPak, the pak-file content library the game loads its content through, which
// can't be had: a ContentManager that reads each asset's .xnb from one zip archive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EasyPak
{
	/// <summary>
	/// Loads content from one pak file instead of loose files.
	///
	/// Pak file format: a plain zip archive (System.IO.Compression). Each asset is one entry
	/// holding the asset's .xnb file; the entry name is the asset name with '/' separators plus
	/// ".xnb", e.g. "Textures/HUD/White.xnb". Entry names are matched case-insensitively, and asset
	/// names may use '\' or '/' (DataPak.Slash).
	///
	/// The pak is opened on the first load and stays open until ReleasePakFile; a load after that
	/// opens it again.
	/// </summary>
	public class PakContentManager : ContentManager
	{
		/// <summary>
		/// The asset most recently opened by any pak, for crash reports.
		/// </summary>
		public static string LastAssetName;

		private string _pakFile;
		private ZipArchive _archive;
		private Dictionary<string, ZipArchiveEntry> _entries;
		private object _lock = new object();

		public PakContentManager(IServiceProvider services, string pakFile)
			: base(services, Path.GetDirectoryName(pakFile))
		{
			this._pakFile = pakFile;
		}

		/// <summary>
		/// Returns the asset's .xnb data from the pak, copied into memory so that loading can go
		/// on while other threads read other entries.
		/// </summary>
		protected override Stream OpenStream(string assetName)
		{
			PakContentManager.LastAssetName = assetName;
			string entryName = assetName.Replace('\\', '/').TrimStart('/') + ".xnb";

			lock (this._lock)
			{
				if (this._archive == null)
					this.OpenPakFile();

				ZipArchiveEntry entry;
				if (!this._entries.TryGetValue(entryName, out entry))
					throw new ContentLoadException("The content file \"" + assetName + "\" is not in " + this._pakFile + ".");

				MemoryStream memory = new MemoryStream((int)entry.Length);
				using (Stream stream = entry.Open())
				{
					stream.CopyTo(memory);
				}
				memory.Position = 0;
				return memory;
			}
		}

		private void OpenPakFile()
		{
			Stream stream;
			try
			{
				stream = TitleContainer.OpenStream(this._pakFile);
			}
			catch (IOException e)
			{
				throw new ContentLoadException("The pak file " + this._pakFile + " could not be opened.", e);
			}

			this._archive = new ZipArchive(stream, ZipArchiveMode.Read, false);
			this._entries = new Dictionary<string, ZipArchiveEntry>(StringComparer.OrdinalIgnoreCase);
			foreach (ZipArchiveEntry entry in this._archive.Entries)
			{
				this._entries[entry.FullName.Replace('\\', '/')] = entry;
			}
		}

		/// <summary>
		/// Closes the pak file once the content that needs it is loaded. Loaded assets stay
		/// loaded.
		/// </summary>
		public void ReleasePakFile()
		{
			lock (this._lock)
			{
				if (this._archive != null)
				{
					this._archive.Dispose();
					this._archive = null;
					this._entries = null;
				}
			}
		}
	}
}
