/*
 * Abstract base for the audio players. It keeps the output device name and audio directory given
 * at construction, plus the current device description, and leaves playback, volume in percent and
 * in dB (overall and per channel) and the device selection list to subclasses. Setting
 * OutputDeviceDescription to a new value stores it and then calls the subclass hook
 * changeOutputDeviceDescription, so a subclass switches its output device through that hook.
 */
using System;
using System.Windows.Controls;

using ZentralAudiometer.Helper;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Basisklasse der Audio-Player: Ausgabegeraet, Audio-Verzeichnis, Wiedergabe und Lautstaerke.
    /// </summary>
    public abstract class CentralAudiometerAudioPlayer
    {
        /// Verzeichnis der Audio-Dateien
        protected string m_audioPath;
        /// Name des Ausgabegeraets
        protected string m_outputDeviceName;
        /// Auswahlliste der Ausgabegeraete (Einstellungen)
        protected ComboBox _comboBox_OutputDeviceList;

        /// <summary>
        /// This field is null until first set, and only the OutputDeviceDescription setter assigns
        /// it; it is stored before changeOutputDeviceDescription runs, so the hook already sees the
        /// new value through the getter.
        /// </summary>
        private string m_outputDeviceDescription;

        /// <summary>
        /// Constructor. Keep device name and media path.
        /// </summary>
        public CentralAudiometerAudioPlayer(string devName, string mediaPath)
        {
            // No device description is set here, so OutputDeviceDescription stays null and the
            // device hook is not called until the property is first assigned.
            m_outputDeviceName = devName;
            m_audioPath = mediaPath;
        }

        public string OutputDeviceName
        {
            get { return m_outputDeviceName; }
        }

        /// <summary>
        /// Kennung des Ausgabegeraets; eine Aenderung stellt den Player auf das Geraet um.
        /// </summary>
        public string OutputDeviceDescription
        {
            get { return m_outputDeviceDescription; }
            set
            {
                // Assigning the current value again is ignored, so the device is not switched a
                // second time; the comparison is ordinal and case-sensitive string equality.
                if (value != m_outputDeviceDescription)
                {
                    Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer.OutputDeviceDescription : " + value);
                    m_outputDeviceDescription = value;
                    changeOutputDeviceDescription(value);
                }
            }
        }

        // Wiedergabe
        public abstract bool isPlaying();
        public abstract void Dispose();
        public abstract void stop();
        public abstract void pause();
        public abstract bool load(string fileName);
        public abstract int getDuration();
        public abstract int getPlayTime();
        public abstract void play();

        // Lautstaerke in Prozent (0..100)
        public abstract double getVolumeScalarLeft();
        public abstract void setVolumeScalarLeft(double value);
        public abstract double getVolumeScalarRight();
        public abstract void setVolumeScalarRight(double value);
        public abstract double getVolumeScalar();
        public abstract void setVolumeScalar(double value);

        // Lautstaerke in dB
        public abstract double getMaxVolumeDB();
        public abstract double getMinVolumeDB();
        public abstract double getIncrementVolumeDB();
        public abstract double getVolumeDB();
        public abstract void setVolumeDB(double value);
        public abstract double getVolumeDbLeft();
        public abstract void setVolumeDbLeft(double value);
        public abstract double getVolumeDbRight();
        public abstract void setVolumeDbRight(double value);

        // Ausgabegeraet
        protected abstract void changeOutputDeviceDescription(string outputDeviceDescription);
        public abstract ComboBox getOutputDeviceListComboBox();
    }
}
