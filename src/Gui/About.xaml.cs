/*
 * Code-behind for the About window; its constructor only loads the XAML layout.
 */
namespace ZentralAudiometer.GUI {
    public partial class About : System.Windows.Window {
        public About() {
            this.InitializeComponent();
        }
    }
}
