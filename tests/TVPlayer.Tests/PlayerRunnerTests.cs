using System;
using System.IO;
using System.Threading;
using TVDisplay;
using Xunit;

namespace TVPlayer.Tests
{
    /// <summary>
    /// The window's Play and Stop paths without the window: Debian's mplayer draws into a real
    /// DisplayTV. Its Windows sound driver has no Linux build, so it plays without sound.
    /// </summary>
    public class PlayerRunnerTests : IDisposable
    {
        // MainWindow.default_args_play, repeated because MainWindow cannot load under Mono.
        const string default_args_play = @"-nofs -noquiet -identify -slave -nomouseinput -sub-fuzziness 1 -vo direct3d, -ao dsound  -wid ";
        static readonly TimeSpan WAIT = TimeSpan.FromSeconds(30);

        readonly DisplayTV _display = new DisplayTV();
        readonly string _clip = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".y4m");
        readonly PlayerRunner _runner = new PlayerRunner();
        readonly ManualResetEventSlim _playing = new ManualResetEventSlim();
        readonly ManualResetEventSlim _exiting = new ManualResetEventSlim();
        readonly ManualResetEventSlim _completed = new ManualResetEventSlim();

        public PlayerRunnerTests()
        {
            int windowId = _display.Handle.ToInt32();
            // The control left a Windows Forms context here, where nothing would pump the
            // runner's events; they are raised inline instead.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            WriteClip(_clip, 64, 48, 250);

            _runner.OutputReceived += line =>
            {
                if (line != null && line.Contains("Starting playback...")) _playing.Set();
                if (line != null && line.Contains("Exiting... (Quit)")) _exiting.Set();
            };
            _runner.ProcessCompleted += () => _completed.Set();
            // Built as MainWindow.GetPlayInfo builds it, with Debian's player as the path.
            _runner.RunProcess(new PlayInfo("mplayer", default_args_play, " \"" + _clip + "\"", windowId));
        }

        /// <summary>
        /// Raises the runner's events at once on the thread that reports them. Under the test host,
        /// Mono's thread pool keeps its one free thread reading the player's output, so events
        /// posted to the pool would wait until the player exits.
        /// </summary>
        class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }
        }

        /// <summary>
        /// A grey YUV4MPEG2 clip at 25 frames a second.
        /// </summary>
        static void WriteClip(string path, int width, int height, int frames)
        {
            using (Stream file = File.Create(path))
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes("YUV4MPEG2 W" + width + " H" + height + " F25:1 Ip A1:1 C420jpeg\n");
                byte[] frame = System.Text.Encoding.ASCII.GetBytes("FRAME\n");
                byte[] picture = new byte[width * height * 3 / 2];
                for (int i = 0; i < picture.Length; i++) picture[i] = 128;
                file.Write(header, 0, header.Length);
                for (int i = 0; i < frames; i++)
                {
                    file.Write(frame, 0, frame.Length);
                    file.Write(picture, 0, picture.Length);
                }
            }
        }

        [Fact]
        public void Play_TakesCommandsWhilePlayingAndQuits()
        {
            Assert.True(_playing.Wait(WAIT), "no Starting playback...");
            Assert.True(_runner.SendCommand("set_property volume 50"));

            Assert.True(_runner.SendCommand("quit"));
            Assert.True(_exiting.Wait(WAIT), "no Exiting... (Quit)");
            Assert.True(_completed.Wait(WAIT), "no ProcessCompleted");
            Assert.False(_runner.Running);
            Assert.False(_runner.SendCommand("quit"));
        }

        [Fact]
        public void Stop_EndsThePlayer()
        {
            Assert.True(_playing.Wait(WAIT), "no Starting playback...");

            _runner.StopProcess();
            Assert.True(_completed.Wait(WAIT), "no ProcessCompleted");
            Assert.False(_runner.Running);
        }

        public void Dispose()
        {
            if (_runner.Running)
                _runner.StopProcess();
            _completed.Wait(WAIT);
            _display.Dispose();
            File.Delete(_clip);
        }
    }
}
