using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZentralAudiometer.Helper;

using DirectShowLib;  // managed directshow
using System.Runtime.InteropServices.ComTypes; // for unmanaged IUnknown
using System.Windows.Interop;
using System.Windows.Threading;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Interaktionslogik für VideoViewer.xaml
    /// </summary>
    public partial class VideoViewer : Window
    {
        IGraphBuilder m_graph;
        string m_filename;
        string m_OutputDeviceName;

        /// <summary>
        /// The image is a preview shown until Play starts video rendering. If it cannot be loaded,
        /// the preview stays empty.
        /// </summary>
        public VideoViewer(string videoFileName, string imageFileName, string outputDeviceName)
        {
            InitializeComponent();
            m_filename = videoFileName;
            m_OutputDeviceName = outputDeviceName;

            BitmapFrame src = null;
            try
            {
                src = BitmapFrame.Create(new Uri(imageFileName));
            }
            catch (Exception)
            {
                // A path that cannot be opened as given is retried under media\video in the
                // working directory.
                imageFileName = App.WorkingDirectory + "\\media\\video\\" + imageFileName;
                try
                {
                    src = BitmapFrame.Create(new Uri(imageFileName));
                }
                catch (Exception)
                {
                    src = null;
                }
            }
            VideoPreview.Source = src;

            writeTimeToLabelStatus();

            // Refreshes the position label once per second. The timer is stopped on Closed so it
            // does not keep ticking after the window is gone.
            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += new EventHandler(timer_Tick);
            dt.Start();
            Closed += delegate { dt.Stop(); };
        }

        void timer_Tick(object sender, EventArgs e)
        {
            writeTimeToLabelStatus();
        }

        /// <summary>
        /// Does nothing before the first Play. Duration and position are in seconds and are cut to
        /// whole seconds.
        /// </summary>
        private void writeTimeToLabelStatus()
        {
            if (m_graph != null)
            {
                double length = 0;
                (m_graph as IMediaPosition).get_Duration(out length);
                TimeSpan ts = new TimeSpan(0, 0, (int)length);
                double position = 0;
                (m_graph as IMediaPosition).get_CurrentPosition(out position);
                TimeSpan tsposition = new TimeSpan(0, 0, (int)position);
                // Only minutes and seconds are shown, so 3725 s appears as 02:05.
                lblStatus.Content = tsposition.ToString(@"mm\:ss") + " / " + ts.ToString(@"mm\:ss");
            }
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // The filter graph is built on the first Play only. Later clicks resume the same
            // graph.
            if (m_graph == null)
            {
                Object comObj = null;
                var sources = DsDevice.GetDevicesOfCat(FilterCategory.AudioRendererCategory);
                // The first audio renderer is the default, so the array must not be empty. The
                // last device whose name after its first 13 characters equals m_OutputDeviceName
                // wins.
                DsDevice source = sources[0];

                for (int i = 0; i < sources.Length; i++)
                {
                    if (sources[i].Name.Length >= 13 && sources[i].Name.Substring(13) == m_OutputDeviceName)
                    {
                        source = sources[i];
                    }
                }
                Guid iid = typeof(IBaseFilter).GUID;
                source.Mon.BindToObject(null, null, ref iid, out comObj);

                m_graph = new FilterGraph() as IGraphBuilder;
                // The renderer is added before RenderFile so that rendering connects to this
                // device and not to the system default.
                m_graph.AddFilter((IBaseFilter)comObj, "Audio Render");

                m_graph.RenderFile(m_filename, "");
                (m_graph as IVideoWindow).put_WindowStyle(DirectShowLib.WindowStyle.Child | DirectShowLib.WindowStyle.ClipSiblings | DirectShowLib.WindowStyle.ClipChildren);
                (m_graph as IVideoWindow).put_Owner((new System.Windows.Interop.WindowInteropHelper(this)).Handle);
                
                // WPF positions are device-independent units, but the video window needs device
                // pixels. At scale 1.5, an offset of 200 becomes 300 px.
                Point absolutePoint = VideoPreview.TransformToAncestor(this).Transform(new Point(0, 0));
                System.Windows.Media.Matrix dpiScale = PresentationSource.FromVisual(App.Current.MainWindow).CompositionTarget.TransformToDevice;
                (m_graph as IVideoWindow).SetWindowPosition((int)(absolutePoint.X * dpiScale.M11), (int)(absolutePoint.Y * dpiScale.M22), (int)(VideoPreview.ActualWidth * dpiScale.M11), (int)(VideoPreview.ActualHeight * dpiScale.M22));
                // Hidden, not Collapsed, keeps the preview's layout size, which Window_SizeChanged
                // reads to reposition the video.
                VideoPreview.Visibility = System.Windows.Visibility.Hidden;
            }
            (m_graph as IMediaControl).Run();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if (m_graph != null)
            {
                (m_graph as IMediaControl).Pause();
            }
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            // Pausing and seeking to 0 makes the next Run play from the beginning.
            if (m_graph != null)
            {
                (m_graph as IMediaControl).Pause();
                (m_graph as IMediaPosition).put_CurrentPosition(0);
            }
        }

        private void videoPlayer_Unloaded(object sender, RoutedEventArgs e)
        {
            Auxiliary.LocationToProperty(this, "VideoViewer");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_graph != null)
            {
                // in .NET, each time you create a RCW (Runtime-Callable Wrapper), 
                // it gets cached. So, there can be multiple RCWs referring to the 
                // same COM object. You have to release each RCW for the COM object 
                // to be actually released. Since we have just one RCW, a single 
                // call works, but need to enclose it in a loop if there are more. 
                // If this call goes through w/o errors, it means the DShow COM 
                // object is released and doesn't exist anymore. This will also 
                // effectively close the video itself, since the DShow object rendered 
                // it. Repeat the above for each DShow COM object used for rendering 
                // different parts of the media. Starting with Win7, there's a new 
                // .NET DShow API, which might make the release code a bit simpler, 
                // but the COM DShow API is the same underneath.

                System.Runtime.InteropServices.Marshal.ReleaseComObject(m_graph);
                // Flush out all RCWs now, rather than whenever the GC gets to it 
                // (to avoid exceptions when dispose occurs later). Even then, you 
                // should check for the following exception: RCW not available for 
                // current thread context when dispose occurs later.
                GC.Collect();
                // Cleared so the timer, size and button handlers ignore the released graph.
                m_graph = null;
            }
        }

        /// <summary>
        /// Keeps the native video window aligned with the preview area after a resize, using the
        /// same pixel conversion as Play.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (m_graph != null)
            {
                Point absolutePoint = VideoPreview.TransformToAncestor(this).Transform(new Point(0, 0));
                System.Windows.Media.Matrix dpiScale = PresentationSource.FromVisual(App.Current.MainWindow).CompositionTarget.TransformToDevice;
                (m_graph as IVideoWindow).SetWindowPosition((int)(absolutePoint.X * dpiScale.M11), (int)(absolutePoint.Y * dpiScale.M22), (int)(VideoPreview.ActualWidth * dpiScale.M11), (int)(VideoPreview.ActualHeight * dpiScale.M22));
            }
        }
    }
}
