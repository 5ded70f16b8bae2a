/*
 * Implements a modal settings dialog that edits a cloned copy of the program settings, bound as
 * DataContext, so that the caller reads NewSettings once DialogResult is true. The constructor
 * loads the logo and signature previews and preselects the language and report-template combo
 * boxes. It also borrows the audio player's output-device combo box by inserting it into the
 * program settings grid, and Window_Unloaded removes it again. A language change is written to the
 * registry and shuts the application down, while a template change goes straight to the
 * application settings. A static routine packs log and service files into a zip error report.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO.Compression;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZentralAudiometer.Helper;
using ZentralAudiometer.Properties;
using ZentralAudiometer.Core;

namespace ZentralAudiometer.GUI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Owner window, used to reach the controller's settings and audio player and to reset
        /// visual properties.
        /// </summary>
        MainWindow m_mainWindow;
        CentralAudiometerAudioPlayer m_player;
        /// <summary>
        /// Snapshot of the starting font values taken in the constructor; Cancel hands it back
        /// through VisualSettings.
        /// </summary>
        VisualSettingsClass m_oldVs = new VisualSettingsClass();
        /// <summary>
        /// Set while the constructor preselects combo box items, so the SelectionChanged handlers
        /// ignore those changes instead of prompting or saving.
        /// </summary>
        private bool _isSelectionChangeInternal = false;
        /// <summary>
        /// Font family and size chosen in this dialog; the size is in WPF device-independent units
        /// of 1/96 inch.
        /// </summary>
        public VisualSettingsClass VisualSettings { get; set; }
        /// <summary>
        /// Replaced in the constructor by a clone of the settings passed in.
        /// </summary>
        private CentralAudiometerSettings m_newSettings = new CentralAudiometerSettings();
        public CentralAudiometerSettings NewSettings
        {
            get
            {
                return m_newSettings;
            }
        }
        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="mainWindow">Referenz auf das Hauptfenster da Einstellungen dort eingesehen werden müssen</param>
        public SettingsWindow(MainWindow mainWindow, CentralAudiometerSettings settings, FontFamily fontFamily, double fontSize)
        {
            InitializeComponent();
            // Edits made through the bindings go to the object returned by Clone, not to the
            // settings object passed in.
            m_newSettings = (CentralAudiometerSettings)settings.Clone();
            DataContext = m_newSettings;
            VisualSettings = new VisualSettingsClass();
            VisualSettings.FontFamily = fontFamily;
            VisualSettings.FontSize = fontSize;
            lblFont.Content = fontFamily.ToString();
            lblFont.FontFamily = fontFamily;
            // Copy the starting font values so Cancel can restore them.
            m_oldVs.FillWith(VisualSettings);
            m_mainWindow = mainWindow;
            m_player = m_mainWindow.Controller.AudioPlayer;
            Auxiliary.LocationFromProperty(this, "SettingsWindow");
            // The image file names are read from the controller's settings rather than from the
            // cloned copy.
            setImage(m_mainWindow.Controller.Settings.LogoFilename, logoPicture, logoPath);
            setImage(m_mainWindow.Controller.Settings.SignatureFilename, signaturePicture, signaturePath);


            // The language is read from a registry key built from the application name and short
            // version, and it is matched against each item's Tag.
            string language = Auxiliary.GetRegistryValue("SOFTWARE\\Normefen\\" + App.RegistryName + "\\" + App.ShortVersion, "Language");
            _isSelectionChangeInternal = true;
            // If no Tag matches, no item is selected.
            foreach (ComboBoxItem cb in ctlLanguage.Items)
            {
                if ((string)cb.Tag == language)
                {
                    ctlLanguage.SelectedItem = cb;
                    break;
                }
            }
            _isSelectionChangeInternal = false;

            // The report template comes from the application settings and is matched by Tag in the
            // same way.
            string templateID = Settings.Default.ReportTemplateID;
            _isSelectionChangeInternal = true;
            foreach (ComboBoxItem cb in ctlReportTemplateID.Items)
            {
                if ((string)cb.Tag == templateID)
                {
                    ctlReportTemplateID.SelectedItem = cb;
                    break;
                }
            }
            _isSelectionChangeInternal = false;

            // The device combo box belongs to the audio player and is reused here, placed in
            // column 1, row 0, spanning two columns. A WPF element can have only one logical
            // parent, so Window_Unloaded must remove it before another dialog instance adds it
            // again.
            Grid.SetColumn(m_player.getOutputDeviceListComboBox(), 1);
            Grid.SetRow(m_player.getOutputDeviceListComboBox(), 0);
            Grid.SetColumnSpan(m_player.getOutputDeviceListComboBox(), 2);
            m_player.getOutputDeviceListComboBox().Margin = new Thickness(5);
            programSettingsGrid.Children.Add(m_player.getOutputDeviceListComboBox());

            enableControlsByLicense();
        }

        /// <summary>
        /// Enables the logo and signature controls only with a full license, and hides the path
        /// boxes otherwise. It is called from the constructor and again after the license dialog
        /// closes.
        /// </summary>
        private void enableControlsByLicense()
        {
            btnDeleteLogo.IsEnabled = App.LicenseManager.IsFullLicense;
            btnLoadLogo.IsEnabled = App.LicenseManager.IsFullLicense;
            logoPath.IsEnabled = App.LicenseManager.IsFullLicense;
            logoPath.Visibility = App.LicenseManager.IsFullLicense ? Visibility.Visible : Visibility.Hidden;
            ctlLogoLeft.IsEnabled = App.LicenseManager.IsFullLicense;
            ctlLogoHeight.IsEnabled = App.LicenseManager.IsFullLicense;
            ctlLogoWidth.IsEnabled = App.LicenseManager.IsFullLicense;

            btnDeleteSignature.IsEnabled = App.LicenseManager.IsFullLicense;
            btnLoadSignature.IsEnabled = App.LicenseManager.IsFullLicense;
            signaturePath.IsEnabled = App.LicenseManager.IsFullLicense;
            signaturePath.Visibility = App.LicenseManager.IsFullLicense ? Visibility.Visible : Visibility.Hidden;
            ctlSignatureHeight.IsEnabled = App.LicenseManager.IsFullLicense;
            ctlSignatureWidth.IsEnabled = App.LicenseManager.IsFullLicense;
            ctlSignatureLeft.IsEnabled = App.LicenseManager.IsFullLicense;
        }
        /// <summary>
        /// Wird ausgelöst, wenn auf die Okay Schaltfläche gedrückt wird. Schreibt die geänderten
        /// Einstellungen in die Datenbank.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open with a warning when both the width and the height of the logo
            // are non-zero, and likewise for the signature. For example, LogoWidth 40 with
            // LogoHeight 0 passes, while 40 with 30 stops here.
            if (m_newSettings.LogoWidth != 0.0 && m_newSettings.LogoHeight != 0.0) {
                MessageBox.Show(Properties.Resources.S00113 + Environment.NewLine + Properties.Resources.S00114, Properties.Resources.S00115, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (m_newSettings.SignatureWidth != 0.0 && m_newSettings.SignatureHeight != 0.0) {
                MessageBox.Show(Properties.Resources.S00113 + Environment.NewLine + Properties.Resources.S00116, Properties.Resources.S00117, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The device description is read from the player, whose combo box supplies the
            // selection, and copied into the new settings.
            m_newSettings.AudioOutputDeviceDescription = m_player.OutputDeviceDescription; 
           // Setting DialogResult closes the modal dialog and makes ShowDialog return this value.
           this.DialogResult = true;
        }

        private void btnDialogCancel_Click(object sender, RoutedEventArgs e)
        {
            // The saved snapshot replaces VisualSettings, so a caller reading it sees the starting
            // font values.
            VisualSettings = m_oldVs;
            this.DialogResult = false;
        }


        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // Store the window position under the same key that was read in the constructor.
            Auxiliary.LocationToProperty(this, "SettingsWindow");
            // Detach the shared device combo box so it can be added to a grid again.
            programSettingsGrid.Children.Remove(m_player.getOutputDeviceListComboBox());

        }



        private void btnDeleteLogo_Click(object sender, RoutedEventArgs e)
        {
            logoPath.Text = "";
            logoPicture.Source = null;
        }

        private void btnDeleteSignature_Click(object sender, RoutedEventArgs e)
        {
            signaturePath.Text = "";
            signaturePicture.Source = null;
        }

        /// <summary>
        /// Opens a Windows Forms file dialog filtered to PNG, JPG and GIF, with an all-files
        /// option. On OK the chosen file is shown through setImage; cancelling leaves the controls
        /// unchanged.
        /// </summary>
        private void loadPicture(Image ctlImg, TextBox ctlPath)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Title = Properties.Resources.S00118;
            ofd.Filter = String.Format("{0}(*.PNG;*.JPG;*.GIF)|*.PNG;*.JPG;*.GIF|{1} (*.*)|*.*", Properties.Resources.S00119, Properties.Resources.S00120);
            ofd.FilterIndex = 0;
            
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                setImage(ofd.FileName, ctlImg, ctlPath);
            }
        }

        /// <summary>
        /// Loads the image at path into the preview, writes the path actually used into the text
        /// box, and returns it. A null or empty path leaves both controls untouched. If loading
        /// fails, the name is retried under media\image in the working directory, so logo.png
        /// becomes WorkingDirectory\media\image\logo.png. If that attempt also fails, the exception
        /// propagates.
        /// </summary>
        private static string setImage(string path, Image ctlImg, TextBox ctlPath)
        {
            if (path != null && path.Length > 0) {
                BitmapFrame fr = null;
                try {
                    // A bare relative name makes the Uri constructor throw UriFormatException,
                    // which leads to the fallback below.
                    fr = BitmapFrame.Create(new Uri(path));
                }
                catch (Exception) {
                    path = App.WorkingDirectory + "\\media\\image\\" + path;
                    fr = BitmapFrame.Create(new Uri(path));
                }
                ctlImg.Source = fr;
                ctlPath.Text = path;
            }
            return path;
        }

        private void btnLoadLogo_Click(object sender, RoutedEventArgs e)
        {
            loadPicture(logoPicture, logoPath);
        }

        private void btnLoadSignature_Click(object sender, RoutedEventArgs e)
        {
            loadPicture(signaturePicture, signaturePath);
        }


        /// <summary>
        /// Seeds the Windows Forms font dialog with the current font. WPF sizes are in 1/96 inch
        /// and System.Drawing sizes are in points, so the size is scaled by 72/96, and 16 becomes
        /// 12 pt. A family that lacks the requested style throws ArgumentException, so the regular
        /// style is tried first, then Italic, Bold, Strikeout and Underline in turn. The last
        /// resort is System at size 12.
        /// </summary>
        private void btnFontChooser_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FontDialog fd = new System.Windows.Forms.FontDialog();
            try {
                fd.Font = new System.Drawing.Font(VisualSettings.FontFamily.ToString(), (float)VisualSettings.FontSize / 96.0f * 72.0f);
            }
            catch (ArgumentException) {
                try {
                    fd.Font = new System.Drawing.Font(VisualSettings.FontFamily.ToString(), (float)VisualSettings.FontSize / 96.0f * 72.0f, System.Drawing.FontStyle.Italic);
                }
                catch (ArgumentException) {
                    try {
                        fd.Font = new System.Drawing.Font(VisualSettings.FontFamily.ToString(), (float)VisualSettings.FontSize / 96.0f * 72.0f, System.Drawing.FontStyle.Bold);
                    }
                    catch (ArgumentException) {
                        try {
                            fd.Font = new System.Drawing.Font(VisualSettings.FontFamily.ToString(), (float)VisualSettings.FontSize / 96.0f * 72.0f, System.Drawing.FontStyle.Strikeout);
                        }
                        catch (ArgumentException) {
                            try {
                                fd.Font = new System.Drawing.Font(VisualSettings.FontFamily.ToString(), (float)VisualSettings.FontSize / 96.0f * 72.0f, System.Drawing.FontStyle.Underline);
                            }
                            catch (ArgumentException) {
                                fd.Font = new System.Drawing.Font("System", 12);
                            }
                        }
                    }
                }
            }
            var result = fd.ShowDialog();
            // Any result other than Cancel is accepted. Only the name and size are taken over, and
            // the size is converted back, so 12 pt gives 16.
            if (result != System.Windows.Forms.DialogResult.Cancel) {
                VisualSettings.FontFamily = new System.Windows.Media.FontFamily(fd.Font.Name);
                VisualSettings.FontSize = fd.Font.Size * 96.0 / 72.0;
                lblFont.Content = VisualSettings.FontFamily.ToString();
                lblFont.FontFamily = VisualSettings.FontFamily;
            }
        }


        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // Proceeds only on Yes; No and Cancel both return.
            if (MessageBox.Show(Properties.Resources.S00121 + Environment.NewLine + Properties.Resources.S00122, Properties.Resources.S00123, MessageBoxButton.YesNoCancel) != MessageBoxResult.Yes)
                return;
            // Resets the main window's visual properties, then loads this dialog's font values
            // from the defaults in the visual settings store.
            m_mainWindow.ResetVisualProperties();
            VisualSettings.FontFamily = new FontFamily(ZentralAudiometer.Properties.VisualSettings.Default.PaintViewFontFamilyName);
            VisualSettings.FontSize = ZentralAudiometer.Properties.VisualSettings.Default.PaintViewFontSize;
        }

        private void ctlLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skip selections made by the constructor.
            if (_isSelectionChangeInternal)
                return;
            // Auswahl von Combo
            ComboBoxItem cb = (ComboBoxItem)ctlLanguage.SelectedItem;
            // On Yes, the tag is stored in the same registry value the constructor reads and the
            // application shuts down, so the new language applies on the next start. On No or
            // Cancel, the combo box keeps the new selection but nothing is stored.
            if (MessageBoxResult.Yes == MessageBox.Show(ZentralAudiometer.Properties.Resources.S00153, ZentralAudiometer.Properties.Resources.S00154, MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
            {
                string language = (string)cb.Tag;
                Auxiliary.SetRegistryValue("SOFTWARE\\Normefen\\" + App.RegistryName + "\\" + App.ShortVersion, "Language", language);
                Application.Current.Shutdown();
            }
         }

        private void ctlReportTemplateID_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_isSelectionChangeInternal)
                return;
            // Auswahl von Combo
            ComboBoxItem cb = (ComboBoxItem)ctlReportTemplateID.SelectedItem;
            // The tag is written to the application settings immediately rather than to
            // m_newSettings, so Cancel does not revert it.
            ZentralAudiometer.Properties.Settings.Default.ReportTemplateID = (string)cb.Tag;
        }

        private void btnLicense_Click(object sender, RoutedEventArgs e)
        {
            LicenseDialog dlg = new LicenseDialog(m_mainWindow.Controller.Settings);
            dlg.ShowDialog();
            // Re-apply the license state, which may have changed in the dialog.
            enableControlsByLicense();
        }

        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            About about = new About();
            about.txtVersion.Text = Properties.Resources.S00209 + " " + App.Version;
            about.ShowDialog();
        }

        /// <summary>
        /// Asks for a zip file name, remembers its folder, and writes into the archive the trace
        /// log, any system_err.log and system_out.log from the error log directory named in the
        /// registry, and every file in the service directory. It is static and has an event-handler
        /// signature, so it can be called without a SettingsWindow instance.
        /// </summary>
        public static void CreateErrorReport(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog fileDialog = new System.Windows.Forms.SaveFileDialog();
            fileDialog.Filter = "zip files (*.zip)|*.zip";
            fileDialog.FilterIndex = 2;
            fileDialog.RestoreDirectory = true;
            fileDialog.AddExtension = true;
            fileDialog.AutoUpgradeEnabled = true;
            fileDialog.CheckFileExists = false;
            fileDialog.CheckPathExists = true;
            // Start in the last export folder if one was saved, otherwise on the desktop.
            if (Settings.Default.TraceLogExportDirectory != null && Settings.Default.TraceLogExportDirectory.Length > 0)
                fileDialog.InitialDirectory = Settings.Default.TraceLogExportDirectory;
            else
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            DateTime dt = DateTime.Now;
            // The default name is built from the error-log resource text, the application name and
            // the date and time; month, day, hour and minute are padded to two digits, so 9:05
            // gives 09-05.
            String filename = string.Format("{8} - {7} - {0}-{1:00}-{2:00}_{3:00}-{4:00}.{6}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, "zip", App.AppName, Properties.Resources.S_ErrorLog);
            fileDialog.FileName = filename;
            if (fileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            filename = fileDialog.FileName;

            // The chosen folder is saved before the archive is written, so the next export starts
            // there.
            Settings.Default.TraceLogExportDirectory = System.IO.Path.GetDirectoryName(filename);
            Settings.Default.Save();
            // File.Create overwrites an existing file, and disposing the archive closes the stream
            // it was given.
            using (ZipArchive archive = new ZipArchive(System.IO.File.Create(filename), ZipArchiveMode.Create))
            {
                // tracelog.txt kopieren
                var traceLogCopy = System.IO.Path.GetTempFileName();
                // GetTempFileName creates an empty file, and File.Copy will not overwrite it, so
                // it is deleted first. The archive entry is then made from the copy.
                System.IO.File.Delete(traceLogCopy);
                System.IO.File.Copy(App.WorkingDirectory + "\\tracelog.txt", traceLogCopy);
                archive.CreateEntryFromFile(traceLogCopy, "tracelog.txt", CompressionLevel.Optimal);

                // system_err, system_out
                {
                    // The err and out logs are added only if they exist in the directory read from
                    // the registry.
                    var directory = Auxiliary.GetRegistryValue("Software\\Normefen\\Belreria\\CurrentVersion", "ErrorLogDirectory");
                    var logFile = directory + "\\system_err.log";
                    if (System.IO.File.Exists(logFile))
                        archive.CreateEntryFromFile(logFile, System.IO.Path.GetFileName(logFile), CompressionLevel.Optimal);
                    logFile = directory + "\\system_out.log";
                    if (System.IO.File.Exists(logFile))
                        archive.CreateEntryFromFile(logFile, System.IO.Path.GetFileName(logFile), CompressionLevel.Optimal);
                }

                // audiometer service files
                var files = System.IO.Directory.Exists(BelreriaDemand.ServiceDirectory) ? System.IO.Directory.GetFiles(BelreriaDemand.ServiceDirectory) : new string[0];
                // A missing service directory gives an empty array, so no entries are added.
                foreach (var item in files) {
                    archive.CreateEntryFromFile(item, System.IO.Path.GetFileName(item), CompressionLevel.Optimal);
                }

                // tracelog.txt kopieren zurückrollen
                System.IO.File.Delete(traceLogCopy);
            }
            // Shown once the archive has been closed.
            System.Windows.MessageBox.Show(Properties.Resources.S_ErrorLogCopy);
        }

        private void btnErrorReport_Click(object sender, RoutedEventArgs e)
        {
            CreateErrorReport(sender, e);
        }


        /// <summary>
        /// Holds the font values the dialog edits; FillWith copies all four properties from another
        /// instance.
        /// </summary>
        public class VisualSettingsClass
        {
            public FontFamily FontFamily { get; set; }
            public double FontSize { get; set; }
            public FontWeight FontWeight { get; set; }
            public FontStyle FontStyle { get; set; }

            internal void FillWith(VisualSettingsClass other)
            {
                FontFamily = other.FontFamily;
                FontSize = other.FontSize;
                FontStyle = other.FontStyle;
                FontWeight = other.FontWeight;
            }
        }
    }
}
