/*
 * Checks the contact details in the shared settings object and, if they are complete, emails a
 * license request to a fixed recipient over an SSL SMTP connection. The constructor binds the same
 * settings object as DataContext, so the dialog's fields edit the values the OK handler later
 * reads. The handler gathers every missing item into one error box and stops. Otherwise it builds
 * the message, sends it, reports success or the exception, and closes the dialog.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net.Mail;
using System.Net;

using ZentralAudiometer.License;
using ZentralAudiometer.Core;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Interaction logic for LicenseSendMailDialog.xaml
    /// </summary>
    public partial class LicenseSendMailDialog : Window
    {
        private CentralAudiometerSettings m_settings;
        private string m_userString;

        public LicenseSendMailDialog(CentralAudiometerSettings settings, string userString)
        {
            InitializeComponent();

            m_settings = settings;
            m_userString = userString;
            this.DataContext = m_settings;
        }

        private void btnMailSendOk_Click(object sender, RoutedEventArgs e)
        {
            // check for necessary info which has to be filled
            String msgBoxText = "";
            // Any one of mail, phone or fax is enough. The contact error is added only when all
            // three are empty.
            if (String.IsNullOrEmpty(m_settings.Mail) && String.IsNullOrEmpty(m_settings.Phone) && String.IsNullOrEmpty(m_settings.Fax))
            {
                msgBoxText = msgBoxText + LicenseResource.S0007 + "\n\n";
            }
            if (String.IsNullOrEmpty(m_settings.Name))
            {
                msgBoxText = msgBoxText + LicenseResource.S0008 + "\n\n";
            }
            if (String.IsNullOrEmpty(m_settings.Distributor))
            {
                msgBoxText = msgBoxText + LicenseResource.S0009 + "\n\n";
            }
            // Errors are collected rather than shown one at a time, so a missing name and a
            // missing distributor give two paragraphs in one box. Nothing is sent while any error
            // remains.
            if (msgBoxText.Length > 0)
            {
                MessageBox.Show(msgBoxText, LicenseResource.S0010, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // mail license request to vendor
            MailMessage mail = new MailMessage();
            mail.BodyEncoding = Encoding.UTF8;
            // With no user mail address, the sender falls back to the recipient address. The body
            // then gets a note below saying the reply must go by phone or fax.
            mail.From = new MailAddress(String.IsNullOrEmpty(m_settings.Mail) ? "lizenz@vendor.example" : m_settings.Mail);
            mail.To.Add("lizenz@vendor.example");
            mail.Subject = "Lizenzanfrage " + LicenseManager.ProgramName + " " + LicenseManager.ProgramVersion;
            mail.Body = "Lizenzanfrage " + LicenseManager.ProgramName + " " + LicenseManager.ProgramVersion + "\n\n";
            mail.Body = mail.Body + "Benutzereingabe: " + m_userString + "\n\n";
            mail.Body = mail.Body + "Name: " + m_settings.Name + "\n\n";
            mail.Body = mail.Body + "Mail: " + m_settings.Mail + "\n\n";
            mail.Body = mail.Body + "Telefon: " + m_settings.Phone + "\n\n";
            mail.Body = mail.Body + "Fax: " + m_settings.Fax + "\n\n";
            mail.Body = mail.Body + "Erworben bei: " + m_settings.Distributor + "\n\n";
            mail.Body = mail.Body + "Kommentar: " + m_settings.MailComment + "\n\n";
            if (String.IsNullOrEmpty(m_settings.Mail))
            {
                mail.Body = mail.Body + "ACHTUNG: Keine Rücksende-Mail-Adresse vorhanden. Antwort per Telefon oder Fax.\n\n";
            }

            // configure smtpClient
            SmtpClient client = new SmtpClient("smtp.1und1.de");
            client.Credentials = new NetworkCredential("SMTP_USER_PLACEHOLDER", "SMTP_PASSWORD_PLACEHOLDER");
            client.EnableSsl = true;

            // Send failures are caught and shown with the full exception text instead of
            // propagating out of the click handler.
            try
            {
                client.Send(mail);
                MessageBox.Show(LicenseResource.S0011, LicenseResource.S0010);
            }
            catch (Exception except)
            {
                MessageBox.Show(LicenseResource.S0012 + ":\n" + except.ToString(), LicenseResource.S0010, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // This runs after a successful send and after a caught failure alike, so DialogResult
            // does not tell the caller whether the mail went out.
            DialogResult = true;
        }
    }
}
