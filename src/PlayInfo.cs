namespace TVPlayer
{
    /// <summary>
    /// Carries what the player run needs; only WindowId can change after construction.
    /// </summary>
    public class PlayInfo : SystemCommand
	{
		public PlayInfo(string path, string args, string url,int windowId)
			: base(path, args)
		{
			Url = url;
			WindowId = windowId;
		}
		public string Url { get; private set; }
		public int WindowId { get; set; }
	}

	/// <summary>
	/// Path and Args are fixed once built.
	/// </summary>
	public class SystemCommand
	{
		public SystemCommand(string path, string args)
		{
			Path = path;
			Args = args;
		}
		public string Path { get; private set; }
		public string Args { get; private set; }
	}
}
