/*
 * Window whose three sliders for the player's overall, left and right volume are kept in step with
 * the player. The constructor reads the current levels, and each slider's handler writes its own
 * value to the player and then copies the other two levels back onto their sliders.
 */
using System.Windows;
using System.Windows.Controls;

using ZentralAudiometer.Core;

namespace ZentralAudiometer.GUI {
    /// <summary>
    /// Interaktionslogik für AudioVolumeWindow.xaml
    /// </summary>
    public partial class AudioVolumeWindow : Window {

        private CentralAudiometerAudioPlayer m_player;

        public AudioVolumeWindow(CentralAudiometerAudioPlayer player) {
            InitializeComponent();

            this.m_player = player;
            this.volumeSlider.Value = m_player.getVolumeScalar();
            // Interval is the delay in milliseconds between repeated steps while a slider's repeat
            // button is held.
            this.volumeSlider.Interval = 40;
            this.volumeSliderLeft.Interval = 40;
            this.volumeSliderRight.Interval = 40;

            // A value of -1 or less is taken as no level for that channel, and 100 is written to
            // both slider and player so they agree.
            if (m_player.getVolumeScalarLeft() > -1) {
                this.volumeSliderLeft.Value = m_player.getVolumeScalarLeft();
            } else {
                this.volumeSliderLeft.Value = 100;
                m_player.setVolumeScalarLeft(100);
            }

            if (m_player.getVolumeScalarRight() > -1) {
                this.volumeSliderRight.Value = m_player.getVolumeScalarRight();
            } else {
                this.volumeSliderRight.Value = 100;
                m_player.setVolumeScalarRight(100);
            }
        }

       private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The slider value is truncated to int, e.g. 57.8 becomes 57. Setting the side sliders
            // to a different value raises their own handlers, which write back to the player in
            // turn.
            m_player.setVolumeScalar((int)this.volumeSlider.Value);
            volumeSliderRight.Value = m_player.getVolumeScalarRight();
            volumeSliderLeft.Value = m_player.getVolumeScalarLeft();
        }

        private void volumeSliderLeft_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            m_player.setVolumeScalarLeft((int)this.volumeSliderLeft.Value);
            volumeSlider.Value = m_player.getVolumeScalar();
            volumeSliderRight.Value = m_player.getVolumeScalarRight();
        }

        private void volumeSliderRight_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            m_player.setVolumeScalarRight((int)this.volumeSliderRight.Value);
            volumeSliderLeft.Value = m_player.getVolumeScalarLeft();
            volumeSlider.Value = m_player.getVolumeScalar();
        }

        /// <summary>
        /// Hands the window's location to LocationToProperty under the key "AudioVolumeWindow".
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            Helper.Auxiliary.LocationToProperty(this, "AudioVolumeWindow");
        }
    }
}
