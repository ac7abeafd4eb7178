// Stand-in for Microsoft.Xna.Framework.Storage (XNA 4.0), which MonoGame 3.8 dropped.
// A storage device is the user's data folder; each container is a sub-folder named after it,
// and every call does real file I/O there.
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
	class CompletedAsyncResult : IAsyncResult
	{
		readonly ManualResetEvent _waitHandle = new ManualResetEvent(true);

		public CompletedAsyncResult(object state, object result)
		{
			this.AsyncState = state;
			this.Result = result;
		}

		public object Result;
		public object AsyncState { get; private set; }
		public WaitHandle AsyncWaitHandle { get { return this._waitHandle; } }
		public bool CompletedSynchronously { get { return true; } }
		public bool IsCompleted { get { return true; } }
	}

	/// <summary>
	/// IsConnected is always true in this stub. XNA reports false once the device has been removed.
	/// </summary>
	public sealed class StorageDevice
	{
		/// <summary>The folder that holds one sub-folder per container.</summary>
		public static string RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
			(Assembly.GetEntryAssembly() ?? typeof(StorageDevice).Assembly).GetName().Name);

		public bool IsConnected
		{
			get { return true; }
		}

		public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
		{
			return Complete(new StorageDevice(), callback, state);
		}

		public static StorageDevice EndShowSelector(IAsyncResult result)
		{
			return (StorageDevice)((CompletedAsyncResult)result).Result;
		}

		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			return Complete(new StorageContainer(Path.Combine(RootPath, displayName)), callback, state);
		}

		public StorageContainer EndOpenContainer(IAsyncResult result)
		{
			return (StorageContainer)((CompletedAsyncResult)result).Result;
		}

		static IAsyncResult Complete(object value, AsyncCallback callback, object state)
		{
			CompletedAsyncResult result = new CompletedAsyncResult(state, value);
			if (callback != null) {
				callback(result);
			}
			return result;
		}
	}

	public sealed class StorageContainer : IDisposable
	{
		readonly string _path;

		public StorageContainer(string path)
		{
			this._path = path;
			Directory.CreateDirectory(path);
		}

		string FullPath(string name)
		{
			return Path.Combine(this._path, name.Replace('\\', Path.DirectorySeparatorChar));
		}

		public bool FileExists(string file)
		{
			return File.Exists(this.FullPath(file));
		}

		public bool DirectoryExists(string dir)
		{
			return Directory.Exists(this.FullPath(dir));
		}

		public void CreateDirectory(string dir)
		{
			Directory.CreateDirectory(this.FullPath(dir));
		}

		public Stream OpenFile(string file, FileMode mode)
		{
			return File.Open(this.FullPath(file), mode);
		}

		public Stream CreateFile(string file)
		{
			return File.Create(this.FullPath(file));
		}

		public void DeleteFile(string file)
		{
			File.Delete(this.FullPath(file));
		}

		/// <summary>
		/// This does nothing here. In XNA, disposing a container is what commits its pending
		/// writes.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
