/*
 * Shows the license status and user string held by the application-wide App.LicenseManager,
 * accepts a license key and opens a dialog for requesting a key by mail. All captions come from
 * LicenseResource.
 */
using System.Windows;

using ZentralAudiometer.License;
using ZentralAudiometer.Core;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Interaction logic for LicenseDialog.xaml
    /// </summary>
    public partial class LicenseDialog : Window
    {
        private CentralAudiometerSettings m_settings;

        public LicenseDialog(CentralAudiometerSettings settings)
        {
            InitializeComponent();

            m_settings = settings;

            this.Title = LicenseResource.S0013;
            lblStatus.Content = LicenseResource.S0014;
            lblUserString.Content = LicenseResource.S0015;
            lblLicenseKey.Content = LicenseResource.S0016;
            btnApplyKey.Content = LicenseResource.S0017;
            btnRequestMail.Content = LicenseResource.S0018;
            btnOk.Content = LicenseResource.S0019;

            showLicenseState();
        }

        private void showLicenseState()
        {
            txtStatus.Text = App.LicenseManager.StatusString;
            txtUserString.Text = App.LicenseManager.UserString;
        }

        private void btnApplyKey_Click(object sender, RoutedEventArgs e)
        {
            // The status fields are refreshed after the key is assigned, and the error box appears
            // whenever IsFullLicense is still false afterwards.
            App.LicenseManager.LicenseKey = txtLicenseKey.Text;
            showLicenseState();
            if (!App.LicenseManager.IsFullLicense)
            {
                MessageBox.Show(LicenseResource.S0002, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnRequestMail_Click(object sender, RoutedEventArgs e)
        {
            // The mail dialog receives the settings passed to this dialog and the current user
            // string; it is shown modally with this window as its owner.
            LicenseSendMailDialog dlg = new LicenseSendMailDialog(m_settings, App.LicenseManager.UserString);
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
