/*
 * Shows a startup window with version and license text, and closes itself when a dispatcher timer
 * fires after the given number of milliseconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ZentralAudiometer.Properties;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Eine Klasse zur Darstellung des Startbildschirms des Programmes.
    /// </summary>
    public partial class SplashScreen : Window
    {
        DispatcherTimer m_showTimer = null;

        /// <summary>
        /// Konstruktor der Klasse.
        /// </summary>
        /// <param name="showTimeInMilliSecs"></param>
        public SplashScreen(int showTimeInMilliSecs)
	    {
            InitializeComponent();
            strVersion.Content = Properties.Resources.S00124 + " " + App.Version;
            // The full-license text takes precedence, an invalid license has its own text, and a
            // valid but not full license shows three question marks.
            if (App.LicenseManager.IsFullLicense)
                strLicense.Content = Properties.Resources.S00200;
            else if (!App.LicenseManager.IsLicenseValid)
                strLicense.Content = Properties.Resources.S00202;
            else
                strLicense.Content = "???";

            // Send is the highest dispatcher priority, so the tick runs ahead of other queued
            // work.
            m_showTimer = new DispatcherTimer(DispatcherPriority.Send);
            m_showTimer.Tick += new EventHandler(showTimerTick);
            m_showTimer.Interval = TimeSpan.FromMilliseconds(showTimeInMilliSecs);
		    m_showTimer.Start();
	    }

        private void showTimerTick(object sender, EventArgs e)
        {
            // The timer is stopped in its first tick, so the window closes once.
            m_showTimer.Stop();
            m_showTimer = null;
            Close();
        }

    }
}
