/*
 * Provides two Binding subclasses usable as XAML markup, each taking an optional path and
 * defaulting to two-way binding. One binds to the application settings and the other to the visual
 * settings store.
 */
using System.Windows;
using System.Windows.Data;

namespace ZentralAudiometer.Helper
{
    public class SettingBindingExtension : Binding
    {
        public SettingBindingExtension(){
          Initialize();
        }

        public SettingBindingExtension(string path):
          base(path){
          Initialize();
        }

        /// <summary>
        /// Runs after the base constructor, so a path given there stays set while Source and Mode
        /// are fixed.
        /// </summary>
        private void Initialize() {
            Source = ZentralAudiometer.Properties.Settings.Default;
            Mode = BindingMode.TwoWay;
        }

    }

    public class VisualBindingExtension : Binding
    {
        public VisualBindingExtension() {
            Initialize();
        }

        public VisualBindingExtension(string path) :
            base(path) {
            Initialize();
        }

        /// <summary>
        /// Same as above, but the source is the visual settings store.
        /// </summary>
        private void Initialize() {
            Source = ZentralAudiometer.Properties.VisualSettings.Default;
            Mode = BindingMode.TwoWay;
        }
    }
}
