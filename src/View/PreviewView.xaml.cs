using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Vlc.DotNet.Wpf;

namespace DeviceManager.View
{
    /// <summary>
    /// The pop-out preview. MainWindow also calls SetRtspAddr and IsPreView on an instance that
    /// was never shown, so it plays only while it is shown and preview is on. The calls can come
    /// from a worker thread, as the embedded player's do.
    /// </summary>
    public partial class PreviewView : Window
    {
        private MainWindow mainWindow;

        private VlcMediaPlayer mediaPlayer;
        private string strRtspUrl = "";
        private bool bPreview = false;
        private bool bShown = false;

        public PreviewView(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
            InitializeComponent();

            // The player is made as MainWindow makes its own.
            var vlcLibDirectory = new DirectoryInfo(Path.Combine(new FileInfo(Assembly.GetEntryAssembly().Location).DirectoryName, "libvlc", IntPtr.Size == 4 ? "win-x86" : "win-x64"));
            VlcViewControl.SourceProvider.CreatePlayer(vlcLibDirectory);
            mediaPlayer = VlcViewControl.SourceProvider.MediaPlayer;
        }

        public void SetRtspAddr(string strUrl)
        {
            strRtspUrl = strUrl;
            Play();
        }

        public void IsPreView(bool bOn)
        {
            bPreview = bOn;
            if (bPreview)
            {
                Play();
            }
            else
            {
                mediaPlayer.Stop();
            }
        }

        public string GetPreviewURL()
        {
            return strRtspUrl;
        }

        private void Play()
        {
            if (bShown && bPreview && !string.IsNullOrEmpty(strRtspUrl))
            {
                mediaPlayer.Play(new Uri(strRtspUrl));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            bShown = true;
            Play();
        }

        /// <summary>
        /// Hands the address back, so the embedded preview resumes it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            bShown = false;
            mediaPlayer.Stop();
            mainWindow.ClosePreviewView();
        }
    }
}
