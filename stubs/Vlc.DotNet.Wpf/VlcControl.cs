// Stand-in for the VLC player control (Vlc.DotNet.Wpf), which no package registry serves.
// It renders nothing: Play keeps the address and raises Playing, so the program's preview
// logic runs. Calls come from the program's worker thread.
using System;
using System.IO;
using System.Windows.Controls;

namespace Vlc.DotNet.Wpf
{
    public class VlcControl : UserControl
    {
        public VlcSourceProvider SourceProvider { get; } = new VlcSourceProvider();
    }

    public class VlcSourceProvider
    {
        public VlcMediaPlayer MediaPlayer { get; private set; }

        public void CreatePlayer(DirectoryInfo libDirectory)
        {
            MediaPlayer = new VlcMediaPlayer();
        }
    }

    public class VlcMediaPlayer
    {
        public event EventHandler<EventArgs> Playing;

        /// <summary>
        /// The address last handed to Play; null while stopped.
        /// </summary>
        public Uri CurrentMedia { get; private set; }

        public void Play(Uri uri)
        {
            CurrentMedia = uri;
            Playing?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
        }

        public void Stop()
        {
            CurrentMedia = null;
        }
    }
}
