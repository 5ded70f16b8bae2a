namespace MAudio {
    /// <summary>
    /// Windows Forms volume slider
    /// </summary>
    public class VolumeSlider : NAudio.Gui.VolumeSlider {

        /// <summary>
        /// Initializes a new instance of VolumeSlider
        /// </summary>
        public VolumeSlider() {
        }
    }
}
