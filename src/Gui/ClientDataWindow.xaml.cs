/*
 * Dialog for choosing or editing the current client. The form is bound to a private copy of the
 * controller's current client: picking an entry in the list copies it into that copy, New clears
 * it, OK hands the copy to the controller, and Cancel leaves the controller untouched. The gender
 * combo box index is cast directly to and from Client.GenderType.
 */
using System.Windows;
using System.Windows.Controls;

using ZentralAudiometer.Core;

namespace ZentralAudiometer.GUI {
    /// <summary>
    /// Interaktionslogik für ClientDataWindow.xaml
    /// </summary>
    public partial class ClientDataWindow : Window {

        private CentralAudiometerController m_controller;
        private Client m_client;

        public ClientDataWindow(ref CentralAudiometerController controller) {
            InitializeComponent();

            m_controller = controller;

            // Reihenfolge wie Client.GenderType (Unknown, Male, Female)
            ctlGender.Items.Add(Client.genderTypeToString(Client.GenderType.Unknown));
            ctlGender.Items.Add(Client.genderTypeToString(Client.GenderType.Male));
            ctlGender.Items.Add(Client.genderTypeToString(Client.GenderType.Female));

            lstClients.ItemsSource = m_controller.getCompleteClientList();

            // bearbeitet wird eine Kopie des aktuellen Klienten
            m_client = new Client();
            m_client.FillWith(m_controller.CurrentClient);
            refresh();
        }

        // Bindung neu setzen und die Geschlecht-Auswahl dem Klienten anpassen
        private void refresh() {
            // Setting DataContext to null first makes every binding re-read the client, because
            // assigning the same object again would not count as a change.
            DataContext = null;
            DataContext = m_client;
            ctlGender.SelectedIndex = (int)m_client.Gender;
        }

        private void lstClients_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Clearing the selection, as btnNew_Click does, raises this event with no item;
            // returning early keeps the copy from being overwritten.
            if (lstClients.SelectedItem == null) {
                return;
            }
            m_client.FillWith((Client)lstClients.SelectedItem);
            refresh();
        }

        private void ctlGender_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            m_client.Gender = (Client.GenderType)ctlGender.SelectedIndex;
        }

        private void btnNew_Click(object sender, RoutedEventArgs e) {
            lstClients.SelectedItem = null;
            m_client.reset();
            refresh();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e) {
            if (m_client != m_controller.CurrentClient) {
                m_controller.CurrentClient = m_client;
            } else {
                m_controller.CurrentClient.FillWith(m_client);
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e) {
            Helper.Auxiliary.LocationToProperty(this, "ClientDataWindow");
        }
    }
}
