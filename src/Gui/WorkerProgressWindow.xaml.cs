/*
 * Shows progress for a BackgroundWorker. Its public ProgressChanged and RunWorkerCompleted
 * handlers let a caller subscribe the window, which moves the bar and then closes itself when the
 * work ends. On load it strips the system menu from the native window.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Interaction logic for WorkerProgressWindow.xaml
    /// </summary>
    public partial class WorkerProgressWindow : Window
    {
        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x00080000;

        public WorkerProgressWindow()
        {
            InitializeComponent();
        }

        public void worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            ctlProgress.Value = e.ProgressPercentage;
        }

        public void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            this.Close();
        }

        internal void setText(string text)
        {
            ctlText.Text = text;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The native handle is only available once the window is loaded, so the style change
            // happens here and not in the constructor.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // Clearing WS_SYSMENU from the current style removes the title-bar menu and close
            // button.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
