// Stand-in for XNA's Microsoft.Xna.Framework.Storage on Windows, which MonoGame does not have.
// It holds only the members Game1 calls. The device is always connected and every Begin call
// returns an already completed result; a container is a real folder, named after the container,
// under the user's data folder (LocalApplicationData, which follows XDG_DATA_HOME on Linux).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.Storage
{
	public class StorageDevice
	{
		public bool IsConnected { get { return true; } }

		public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
		{ return Task.FromResult(new StorageDevice()); }
		public static StorageDevice EndShowSelector(IAsyncResult result)
		{ return ((Task<StorageDevice>)result).Result; }

		public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
		{
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
				Environment.SpecialFolderOption.Create), displayName);
			Directory.CreateDirectory(folder);
			return Task.FromResult(new StorageContainer(folder));
		}
		public StorageContainer EndOpenContainer(IAsyncResult result)
		{ return ((Task<StorageContainer>)result).Result; }
	}

	public class StorageContainer : IDisposable
	{
		private string folder;

		public StorageContainer(string folder) { this.folder = folder; }

		public bool FileExists(string file) { return File.Exists(Path.Combine(folder, file)); }
		public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(folder, file), mode); }
		public Stream CreateFile(string file) { return File.Create(Path.Combine(folder, file)); }
		public void DeleteFile(string file) { File.Delete(Path.Combine(folder, file)); }
		public void Dispose() { }
	}
}
