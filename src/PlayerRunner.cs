using System.Windows;
using System.IO;

namespace TVPlayer
{
    /// <summary>
    /// Starts the player with the show id and stream address appended to the configured arguments.
    /// </summary>
    class PlayerRunner : PlayProcessRunner<PlayInfo>
    {
        protected override void GetCommandFromProcInfo(PlayInfo procInfo, out string path, out string args)
		{
			path = procInfo.Path;
			args = GenerateRecorderArgs(procInfo.Args, procInfo.IdShow, procInfo.Url);
		}
        public static string GenerateRecorderArgs(string args, int idshow, string url)
        {
			// No separator is added before the id, so configured args must end with a space if one
			// is needed.
			args = args + idshow.ToString() + " " + url;
            return args;
        }
    }
}
