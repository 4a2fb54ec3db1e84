namespace DRADELIN.Base.Common.Utils.File
{
	/// <summary>
	/// What is known of a stored file, kept as JSON with it.
	/// </summary>
	public struct FileMetaInfo
	{
		public string FullPath { get; set; }
	}
}
