using System.Windows;
using System.IO;

namespace TVPlayer
{
    /// <summary>
    /// Starts the player with the window id and stream address appended to the configured arguments.
    /// </summary>
    class PlayerRunner : PlayProcessRunner<PlayInfo>
    {
        protected override void GetCommandFromProcInfo(PlayInfo procInfo, out string path, out string args)
		{
			path = procInfo.Path;
			args = GeneratePlayerArgs(procInfo.Args, procInfo.WindowId, procInfo.Url);
		}
        public static string GeneratePlayerArgs(string args, int windowId, string url)
        {
			// No separator is added before the id, so configured args must end with a space if one
			// is needed.
			args = args + windowId.ToString() + " " + url;
            return args;
        }
    }
}
