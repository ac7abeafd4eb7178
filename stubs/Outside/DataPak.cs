// Stand-in for EasyPak (see PakContentManager.cs): the shared names of the pak content.
namespace EasyPak
{
	/// <summary>
	/// Shared names of the pak content.
	/// </summary>
	public static class DataPak
	{
		/// <summary>
		/// Separator of the folders in an asset name (PakContentManager also accepts '\').
		/// </summary>
		public const string Slash = "/";
	}
}
