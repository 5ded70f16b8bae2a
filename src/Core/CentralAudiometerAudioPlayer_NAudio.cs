/*
 * Plays audio files through NAudio and reads or sets the Windows endpoint volume of a render
 * device, with volumes given either as 0–100 percentages or in decibels. The static Initialize
 * stores the default multimedia render endpoint in the static _device, and every volume method
 * then works through that endpoint, so Initialize must run before an instance is built: the
 * constructor reads the volumes and the left/right getters dereference _device. The constructor
 * records master, left and right volume, and Dispose writes them back before closing playback.
 * load builds a new output (WASAPI or DirectSound, chosen by the static audioType), opens the file
 * under m_audioPath and initializes the player, after which play, pause and stop act on it. The
 * device combo box stores the selected device in OutputDeviceDescription, and the next
 * CreateWaveOut resolves that value into the output device and, for WASAPI, into _device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Controls;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

using ZentralAudiometer;
using ZentralAudiometer.Helper;

using ZentralAudiometer.Properties;

namespace ZentralAudiometer.Core
{
    /// <summary>
    /// Wraps an NAudio output (waveOut) and the AudioFileReader feeding it. Both are replaced as a
    /// pair by CreateWaveOut and load, and both are released by CloseWaveOut.
    /// </summary>
    internal class CentralAudiometerAudioPlayer_NAudio : CentralAudiometerAudioPlayer, IDisposable
    {
        /// <summary>
        /// Fixed at Wasapi and never reassigned here, so the DirectSound branches run only if this
        /// initializer changes. Being static, it applies to every instance.
        /// </summary>
        static private AudioOutputType audioType = AudioOutputType.Wasapi;
        /// <summary>
        /// Master volume as a percentage, captured by the constructor and restored by Dispose. The
        /// 100.0 initializer is always overwritten.
        /// </summary>
        private double _initialVolume = 100.0;
        /// <summary>
        /// Left-channel volume percentage captured at construction. It is -1 when the endpoint has
        /// fewer than two channels, and setVolumeScalarLeft ignores -1 on restore.
        /// </summary>
        private double _initialVolumeL = 100.0;
        private double _initialVolumeR = 100.0;
        /// <summary>
        /// Shared by all instances. ChangeWasapiDevice can repoint it, which moves every instance's
        /// volume control to the new endpoint.
        /// </summary>
        static private NAudio.CoreAudioApi.MMDevice _device = null;

        private IWavePlayer waveOut;
        /// <summary>
        /// Holds an MMDevice in WASAPI mode or a Guid in DirectSound mode, so it is cast back to
        /// the matching type in CreateWaveOut.
        /// </summary>
        private object m_outputDevice;
        /// <summary>
        /// Set only while CreateWasapiDeviceList fills the combo box, so that the programmatic
        /// selection does not run outputDeviceChanged and reset volumes to 100.
        /// </summary>
        private bool _internalChange;
        private AudioFileReader audioFileReader;

        /// <summary>
        /// Constructor. Create the component.
        /// </summary>
		public CentralAudiometerAudioPlayer_NAudio(string devName, string mediaPath)
		 : base(devName, mediaPath)
        {
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio 000 : " + devName + ", " + mediaPath);

            // The snapshot is taken before any playback or device change alters the endpoint, so
            // Dispose can return the system mixer to the state it was in before this player
            // existed.
            _initialVolume = getVolumeScalar();
            _initialVolumeL = getVolumeScalarLeft();
            _initialVolumeR = getVolumeScalarRight();

            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio 010 : get initialVolume = " + _initialVolume);
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio 011 : get initialVolume L = " + _initialVolumeL);
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio 012 : get initialVolume R = " + _initialVolumeR);

            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio 999");
        }// CentralAudiometerAudioPlayer_NAudio(string deviceName, string mediaPath)

        public static void Initialize()
        {
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.Initialize 000");

            try
            {
                // Asks Core Audio for the default render endpoint in the Multimedia role. The
                // result becomes the target of all volume calls until ChangeWasapiDevice replaces
                // it.
                var enumerator = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                _device = enumerator.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.Role.Multimedia);

                Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.Initialize 010 : " + ((_device!=null)? (_device.DeviceFriendlyName + ", " + _device.FriendlyName) : "NO DEVICE!!!"));
            }
            catch (Exception e)
            {
                Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.Initialize: ERROR Exception caught: \n" + e.Message);
                // The exception is logged and rethrown, so the caller sees the failure and _device
                // keeps its previous value.
                throw e;
            }

            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.Initialize 999");
        }

		/// <summary>
		/// Finalizer fallback: it calls Dispose to restore the captured volumes and free the
		/// output. Dispose suppresses finalization, so an explicit Dispose stops this from running
		/// a second time.
		/// </summary>
		~CentralAudiometerAudioPlayer_NAudio()
        {
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio 000");
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio 010 : set initialVolume = " + _initialVolume);
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio 011 : set initialVolume L = " + _initialVolumeL);
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio 012 : set initialVolume R = " + _initialVolumeR);

            Dispose();
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio 999");
        }

        /// <summary>
        /// Check if stopped
        /// </summary>
        /// <returns>Boolean</returns>
        public override bool isPlaying()
        {
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio.isPlaying 000");
            // A Paused or Stopped output, or no output at all, counts as not playing.
            return (this.waveOut != null && this.waveOut.PlaybackState == PlaybackState.Playing);
        }// isPlaying()

        public override void Dispose()
        {
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio.Dispose 000");

            // Restores the volumes before the output is closed. A value of -1, captured from an
            // endpoint with fewer than two channels, is rejected by the setters' negative check
            // and so leaves that channel alone.
            setVolumeScalar(_initialVolume);
            setVolumeScalarLeft(_initialVolumeL);
            setVolumeScalarRight(_initialVolumeR);

            // CloseWaveOut null-checks both objects, so a second call to Dispose (for example,
            // explicit and then from the finalizer) only restores volumes again.
            CloseWaveOut();
            GC.SuppressFinalize(this);

            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio.Dispose 999");
        }

        /// <summary>
        /// Stop playing
        /// </summary>
        public override void stop()
        {
            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio.Stop 000");
            if (this.waveOut != null)
            {
                // Stopping raises PlaybackStopped, whose handler rewinds the reader to position 0,
                // so the next play starts from the beginning rather than where it stopped.
                this.waveOut.Stop();
                Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.stop 100");
            }

            Auxiliary.logprintLine(11, "~CentralAudiometerAudioPlayer_NAudio.Stop 999");
        }// stop()

        /// <summary>
        /// 再生を一時停止する
        /// </summary>
        public override void pause()
        {
            // Pausing is done only from Playing. A Stopped or already Paused output is left as it
            // is, and play later resumes a paused output without rewinding.
            if (this.waveOut != null && this.waveOut.PlaybackState == PlaybackState.Playing)
            {
                waveOut.Pause();
            }
        }// pause()

        /// <summary>
        /// Load the music
        /// </summary>
        /// <param name="fileName">file to read</param>
        /// <returns>Boolean</returns>
        public override bool load(string fileName)
        {
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.load 000 : File: " + fileName);

            try
            {
                // Each load throws away the previous output and reader and builds a new one, so a
                // device chosen since the last load takes effect here. Any failure at one of the
                // three stages returns false and leaves the player unable to play.
                CreateWaveOut();
            }
            catch (Exception e)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.load 999 1: {0}", e.Message));
                return false;
            }

            ISampleProvider input = null;
            try
            {
                // The path is the folder from the base class and the file name, joined with a
                // backslash. The reader opened here is stored in audioFileReader for duration,
                // position and rewind.
                input = CreateInputStream(m_audioPath + "\\" + fileName);
            }
            catch (Exception e)
            {
                Auxiliary.logprintLine(1, string.Format("CentralAudiometerAudioPlayer_NAudio.load 999 2: {0}", e.Message));
                return false;
            }

            // Formats the length as minutes:seconds,milliseconds for the log. For example, 83.25 s
            // gives TotalMinutes 1.3875, cast to 1, with Seconds 23 and Milliseconds 250, which
            // prints "01:23,250".
            string strFileTime = string.Format("{0:00}:{1:00},{2:000}", (int)audioFileReader.TotalTime.TotalMinutes, audioFileReader.TotalTime.Seconds, audioFileReader.TotalTime.Milliseconds);
            Auxiliary.logprintLine(11, "CentralAudiometerAudioPlayer_NAudio.load 050 : " + strFileTime);

            try
            {
                // Binds the sample chain to the output. The output is still stopped afterwards,
                // and play starts it.
                waveOut.Init(input);
            }
            catch (Exception e)
            {
                Auxiliary.logprintLine(1, string.Format("CentralAudiometerAudioPlayer_NAudio.load 999 3: {0}", e.Message));
                return false;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.load 999 9"));
            return true;
        }// Boolean load(string fileName)

        public override int getDuration()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getDuration 000"));
            if (audioFileReader == null)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getDuration 999 1"));
                return 0;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getDuration 010 : time={0}", this.audioFileReader.TotalTime.TotalMilliseconds));

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getDuration 999 9"));
            // Length in whole milliseconds, truncated by the int cast (for example, 83.2509 s
            // gives 83250). It is 0 when no file is loaded.
            return (int)this.audioFileReader.TotalTime.TotalMilliseconds;
        }

        public override int getPlayTime()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getPlayTime 000"));
            if (this.waveOut == null || audioFileReader == null)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getPlayTime 999 1"));
                return 0;
            }

            // While playing or paused this is the reader's position; once stopped it reports 0.
            // For example, paused 1.5 s in returns 1500, and after stop returns 0 even before the
            // rewind handler has run.
            TimeSpan ts = (this.waveOut.PlaybackState != PlaybackState.Stopped) ? this.audioFileReader.CurrentTime : TimeSpan.Zero;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getPlayTime 010 : time={0}", ts.TotalMilliseconds));

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getPlayTime 999 9"));
            return (int)ts.TotalMilliseconds;
        }

        /// <summary>
        /// Play the music
        /// </summary>
        public override void play()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.play 000"));

            if (this.waveOut != null)
            {
                // Playing is a no-op, Paused resumes from the current position, and Stopped starts
                // from the reader's position, which OnPlaybackStopped has reset to 0. If no output
                // exists, nothing happens.
                if (this.waveOut.PlaybackState == PlaybackState.Playing)
                {
                    return;
                }
                else if (this.waveOut.PlaybackState == PlaybackState.Paused)
                {
                    Auxiliary.logprintLine(11, "AudioPlayer.play 100");
                    waveOut.Play();
                    return;
                }
                else
                {
                    Auxiliary.logprintLine(11, "AudioPlayer.play 200");
                    waveOut.Play();
                }
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.play 999"));
        }

        public override double getVolumeScalarLeft()
        {
            // Endpoint channel 0 is used as left. Scalars from 0.0 to 1.0 are scaled to 0–100, so
            // 0.5 reads as 50.
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarLeft 000: Channels=" + _device.AudioEndpointVolume.Channels.Count));

            double ret = 100;
            if (_device != null && _device.AudioEndpointVolume.Channels.Count >= 2)
            {
                ret = _device.AudioEndpointVolume.Channels[0].VolumeLevelScalar * 100.0;
            }
            else
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarLeft 999 1"));
                // An endpoint with fewer than two channels gives -1, which all percentage setters
                // treat as "do nothing".
                return -1;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarLeft 999 9"));
            return ret;
        }

        public override void setVolumeScalarLeft(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalarLeft 000: value = " + value + ", Channels=" + _device.AudioEndpointVolume.Channels.Count));

            // Negative percentages are ignored, and this is what makes a restored -1 snapshot
            // harmless.
            if (value < 0)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalarLeft 999 1"));
                return;
            }
            if (_device != null && _device.AudioEndpointVolume.Channels.Count >= 2)
            {
                try
                {
                    // The percentage is turned back into a scalar, for example 75 becomes 0.75f.
                    // Any exception from the endpoint, such as a level outside 0..1 from a value
                    // above 100, is swallowed and the channel keeps its old level.
                    _device.AudioEndpointVolume.Channels[0].VolumeLevelScalar = (float)value / 100;
                }
                catch (Exception) 
                {
                    // Invalid
                }
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalarLeft 999 9"));
        }


        public override double getVolumeScalarRight()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarRight 000: Channels=" + _device.AudioEndpointVolume.Channels.Count));

            double ret = 100;
            if (_device != null && _device.AudioEndpointVolume.Channels.Count >= 2)
            {
                // Endpoint channel 1 is used as right, scaled to 0–100 like the left channel.
                ret = _device.AudioEndpointVolume.Channels[1].VolumeLevelScalar * 100;
            }
            else
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarRight 999 1"));
                return -1;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalarRight 999 9"));
            return ret;
        }

        public override void setVolumeScalarRight(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalarRight 000: value = " + value + ", Channels=" + _device.AudioEndpointVolume.Channels.Count));

            if (value < 0)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeRight 999 1"));
                return;
            }
            // Unlike the left setter, an exception from the endpoint is not caught here, so it
            // reaches the caller.
            if (_device.AudioEndpointVolume.Channels.Count >= 2)
            {
                _device.AudioEndpointVolume.Channels[1].VolumeLevelScalar = (float)value / 100;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeRight 999 9"));
        }

        public override double getVolumeScalar()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalar 000"));

            double ret = 100;
            try
            {
                // The master scalar is scaled to 0–100. If the read throws, the default 100 is
                // returned.
                ret = _device.AudioEndpointVolume.MasterVolumeLevelScalar * 100;
            }
            catch (Exception)
            {
                // invalid
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeScalar 999"));
            return ret;
        }

        public override void setVolumeScalar(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalar 000 : value = " + value));

            if (value < 0)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalar 999 1"));
                return;
            }
            try
            {
                // Sets the master scalar from a percentage, for example 40 becomes 0.4f.
                // Exceptions are swallowed, so a rejected value leaves the volume unchanged.
                _device.AudioEndpointVolume.MasterVolumeLevelScalar = (float)value / 100;
            }
            catch (Exception)
            {
                // invalid
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeScalar 999 9"));
        }

        public override double getMaxVolumeDB()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getMaxVolumeDB 000"));

            // The endpoint's supported decibel range and step size come from Core Audio's
            // VolumeRange. They give the limits for setVolumeDB and the per-channel dB setters.
            double ret = _device.AudioEndpointVolume.VolumeRange.MaxDecibels;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getMaxVolumeDB 999"));
            return ret;
        }

        public override double getMinVolumeDB()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getMinVolumeDB 000"));

            double ret = _device.AudioEndpointVolume.VolumeRange.MinDecibels;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getMinVolumeDB 999"));
            return ret;
        }

        public override double getIncrementVolumeDB()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getIncrementVolumeDB 000"));

            double ret = _device.AudioEndpointVolume.VolumeRange.IncrementDecibels;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getIncrementVolumeDB 999"));
            return ret;
        }

        public override double getVolumeDB()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDB 000"));

            double ret = 100;
            try
            {
                // Master level in decibels. If the read throws, the fallback is 100, a
                // percentage-style default that is not within the dB scale.
                ret = _device.AudioEndpointVolume.MasterVolumeLevel;
            }
            catch (Exception)
            {
                // invalid
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDB 999"));
            return ret;
        }

        public override void setVolumeDB(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDB 000"));

            try
            {
                // Negative values are allowed here because the level is in decibels. Values the
                // endpoint rejects are swallowed.
                _device.AudioEndpointVolume.MasterVolumeLevel = (float)value;
            }
            catch (Exception)
            {
                // invalid
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDB 999"));
        }

        public override double getVolumeDbLeft()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDB 000"));
            // The left level in dB comes from channel 0. With fewer than two channels it returns
            // 0, whereas getVolumeDbRight returns -1 in the same case.
            if (_device.AudioEndpointVolume.Channels.Count >= 2)
            {
                double ret = _device.AudioEndpointVolume.Channels[0].VolumeLevel;
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDB 999 9a"));
                return ret;
            }
            else
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDB 999 9b"));
                return 0;
            }
        }

        public override void setVolumeDbLeft(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDBLeft 000"));

            if (_device.AudioEndpointVolume.Channels.Count >= 2)
            {
                // Nothing is done on an endpoint with fewer than two channels. Exceptions from the
                // endpoint are not caught.
                _device.AudioEndpointVolume.Channels[0].VolumeLevel = (float)value;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDBLeft 999"));
        }

        public override double getVolumeDbRight()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDBRight 000"));

            if (_device.AudioEndpointVolume.Channels.Count >= 2)
            {
                double ret = _device.AudioEndpointVolume.Channels[1].VolumeLevel;
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDBRight 999 9a"));
                return ret;
            }
            else
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getVolumeDBRight 999 9b RETURN -1 !!!"));
                return -1;
            }
        }

        public override void setVolumeDbRight(double value)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDBRight 000"));

            if (_device.AudioEndpointVolume.Channels.Count >= 2)
            {
                // Channel 1 receives the dB level directly. As on the left, there is no guard
                // against a negative value and no catch.
                _device.AudioEndpointVolume.Channels[1].VolumeLevel = (float)value;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.setVolumeDBRight 999"));
        }

        protected override void changeOutputDeviceDescription(string outputDeviceDescription)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.changeOutputDeviceDescription 000"));

            // Rebuilds the output for the newly described device. Because CreateWaveOut also
            // disposes the file reader, a loaded file is gone afterwards and load must run again
            // before play.
            CreateWaveOut();
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.changeOutputDeviceDescription 999"));
        }

        public override ComboBox getOutputDeviceListComboBox()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 000"));
            // The combo box is built once and cached in the base-class field; later calls return
            // the same control with its list as first filled.
            if (this._comboBox_OutputDeviceList == null)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 010"));
                this._comboBox_OutputDeviceList = new ComboBox();

                // The handler is attached before the list is filled. In WASAPI mode
                // _internalChange suppresses the initial selection, but in DirectSound mode that
                // selection does run the handler.
                this._comboBox_OutputDeviceList.SelectionChanged += outputDeviceChanged;

                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 020"));
                // Only the WASAPI and DirectSound cases fill the list. Any other value of
                // audioType throws after the empty combo box has already been cached.
                switch (audioType)
                {
                    case AudioOutputType.DirectSound:
                        Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 030"));
                        CreateDirectSoundDeviceList();
                        break;
                    case AudioOutputType.Wasapi:
                        Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 040"));
                        CreateWasapiDeviceList();
                        break;
                    default:
                        Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 050"));
                        throw new NotImplementedException();
                }
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.getOutputDeviceListComboBox 999"));
            return this._comboBox_OutputDeviceList;
        }

        private void outputDeviceChanged(object sender, SelectionChangedEventArgs e)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 000"));

            // Ignores selection events raised while CreateWasapiDeviceList is setting the saved
            // device.
            if (_internalChange) return;

            switch (audioType)
            {
                case AudioOutputType.DirectSound:
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 010"));

                    // With SelectedValuePath "Guid" this is the DirectSound device Guid, stored as
                    // text so that CreateWaveOut can parse it back with Guid.TryParse.
                    m_outputDevice = this._comboBox_OutputDeviceList.SelectedValue;
                    if (m_outputDevice != null)
                    {
                        OutputDeviceDescription = m_outputDevice.ToString();
                    }
                    else
                    {
                        OutputDeviceDescription = null;
                    }

                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 015"));
                    break;

                case AudioOutputType.Wasapi:
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 020"));

                    m_outputDevice = this._comboBox_OutputDeviceList.SelectedValue;
                    if (m_outputDevice != null)
                    {
                        // With SelectedValuePath "Device" the selected value is the MMDevice
                        // itself. Its endpoint ID becomes the description that ChangeWasapiDevice
                        // matches on later.
                        OutputDeviceDescription = ((NAudio.CoreAudioApi.MMDevice)m_outputDevice).ID;
                        m_outputDeviceName = ((NAudio.CoreAudioApi.MMDevice)m_outputDevice).FriendlyName;
                    }
                    else
                    {
                        OutputDeviceDescription = null;
                    }

                    // After a user change, left, right and master are all set to 100 through
                    // _device, in that order. _device is whichever endpoint it points to at this
                    // moment, since it is only repointed in CreateWaveOut.
                    setVolumeScalarLeft(100);
                    setVolumeScalarRight(100);
                    setVolumeScalar(100);

                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 025"));
                    break;
                default:
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 030"));
                    throw new NotImplementedException();
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.outputDeviceChanged 999"));
        }

        private void CreateDirectSoundDeviceList()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 000"));
            if (this._comboBox_OutputDeviceList != null)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 010"));
                // DirectSoundOut.Devices supplies the list. Each entry is shown by Description and
                // selected by Guid.
                this._comboBox_OutputDeviceList.ItemsSource = DirectSoundOut.Devices;

                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 011"));
                this._comboBox_OutputDeviceList.DisplayMemberPath = "Description";
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 012"));
                this._comboBox_OutputDeviceList.SelectedValuePath = "Guid";

                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 013"));
                Guid id;
                // Preselects the saved device only if the stored description parses as a Guid.
                // Otherwise nothing is selected.
                if (Guid.TryParse(OutputDeviceDescription, out id))
                {
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 014"));
                    this._comboBox_OutputDeviceList.SelectedValue = id;
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 015"));
                }
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateDirectSoundDeviceList 999"));
        }

        private void CreateWasapiDeviceList()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 000"));

            // Raised before the list is assigned and cleared at the end, so the selection made
            // below does not run outputDeviceChanged. An exception in between would leave it set
            // and block later user changes.
            _internalChange = true;
            NAudio.CoreAudioApi.MMDeviceEnumerator devices = new NAudio.CoreAudioApi.MMDeviceEnumerator();
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 001"));
            // Only active render endpoints are listed, so a saved device that is disabled or
            // unplugged will not appear and nothing gets preselected.
            NAudio.CoreAudioApi.MMDeviceCollection VolumeDevices = devices.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 002"));

            List<WasapiDeviceComboItem> items = new List<WasapiDeviceComboItem>();
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 003"));

            NAudio.CoreAudioApi.MMDevice selectedValue = null;
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 004"));

            foreach (NAudio.CoreAudioApi.MMDevice device in VolumeDevices)
            {
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 010"));
                WasapiDeviceComboItem item = new WasapiDeviceComboItem();
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 011"));
                // The combo box label is the endpoint's FriendlyName.
                item.Description = string.Format("{0}", device.FriendlyName, device.DeviceFriendlyName);
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 012"));
                item.Device = device;
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 013"));
                items.Add(item);
                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 014"));
                // The saved endpoint ID picks the entry to preselect and refreshes the stored
                // device name. If several endpoints match, the last one wins.
                if (device.ID == OutputDeviceDescription)
                {
                    m_outputDeviceName = device.FriendlyName;

                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 015"));
                    selectedValue = device;
                    Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 016"));
                }

                Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 017"));
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 020"));
            this._comboBox_OutputDeviceList.ItemsSource = items;
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 021"));
            this._comboBox_OutputDeviceList.DisplayMemberPath = "Description";
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 022"));
            this._comboBox_OutputDeviceList.SelectedValuePath = "Device";
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 023"));
            // A null selectedValue, when there is no saved ID or no match, leaves the combo box
            // with no selection.
            this._comboBox_OutputDeviceList.SelectedValue = selectedValue;

            _internalChange = false;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWasapiDeviceList 999"));
        }

        /// <summary>
        /// Repoints the shared _device to the active render endpoint whose ID equals
        /// OutputDeviceDescription. With no description or no match, _device stays as it was, so
        /// volume control and output stay on the earlier device.
        /// </summary>
        private NAudio.CoreAudioApi.MMDevice ChangeWasapiDevice()
        {
            if (OutputDeviceDescription != null)
            {
                NAudio.CoreAudioApi.MMDeviceEnumerator devices = new NAudio.CoreAudioApi.MMDeviceEnumerator();
                NAudio.CoreAudioApi.MMDeviceCollection VolumeDevices = devices.EnumerateAudioEndPoints(NAudio.CoreAudioApi.DataFlow.Render, NAudio.CoreAudioApi.DeviceState.Active);
                foreach (NAudio.CoreAudioApi.MMDevice device in VolumeDevices)
                {
                    if (device.ID == OutputDeviceDescription)
                    {
                        _device = device;
                        break;
                    }
                }
            }
            return _device;
        }

        private void CreateWaveOut()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWaveOut 000"));

            // Any previous output and reader are closed first, so only one output exists per
            // instance and the old reader does not outlive its player.
            this.CloseWaveOut();

            switch (audioType)
            {
                case AudioOutputType.Wasapi:
                    // Shared-mode WASAPI with event sync turned off and 25 ms latency. Without a
                    // resolved device, NAudio's default-endpoint constructor is used.
                    int latency = 25;
                    ChangeWasapiDevice();
                    this.m_outputDevice = _device;
                    if (m_outputDevice != null)
                    {
                        this.waveOut = new WasapiOut((NAudio.CoreAudioApi.MMDevice)m_outputDevice, NAudio.CoreAudioApi.AudioClientShareMode.Shared, false, latency);
                    }
                    else
                    {
                        this.waveOut = new WasapiOut(NAudio.CoreAudioApi.AudioClientShareMode.Shared, false, latency);
                    }
                    break;
                case AudioOutputType.DirectSound:
                    // DirectSound output uses 100 ms latency, either on the chosen device Guid or
                    // on the default device.
                    int latencyD = 100;
                    Guid deviceGuid;
                    // The saved description is parsed only when no device has been chosen yet.
                    // After a combo selection, m_outputDevice already holds a Guid and is used as
                    // it is.
                    if (this.m_outputDevice == null && OutputDeviceDescription != null)
                    {
                        if (Guid.TryParse(OutputDeviceDescription, out deviceGuid))
                        {
                            this.m_outputDevice = deviceGuid;
                        }
                    }
                    if (m_outputDevice != null)
                    {
                        this.waveOut = new DirectSoundOut((Guid)m_outputDevice, latencyD);
                    }
                    else
                    {
                        this.waveOut = new DirectSoundOut(latencyD);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }

            // Each new output gets the rewind handler, so a stop or end of stream always puts the
            // reader back at the start.
            this.waveOut.PlaybackStopped += OnPlaybackStopped;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateWaveOut 999"));
        }

        private void OnPlaybackStopped(object sender, StoppedEventArgs e)
        {
            // 再生終了時に戻る
            if (this.audioFileReader != null)
            {
                // Rewinds to the start so the next play replays the whole file, and so
                // getPlayTime's Stopped case matches the reader position.
                this.audioFileReader.Position = 0;
            }
        }

        private void CloseWaveOut()
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CloseWaveOut 000"));
            if (this.waveOut != null)
            {
                // Playback is stopped before the reader is disposed, so the output is no longer
                // pulling samples from it. Both references are set to null afterwards, so the
                // other methods see "nothing loaded".
                this.waveOut.Stop();
            }

            if (this.audioFileReader != null)
            {
                this.audioFileReader.Dispose();
                this.audioFileReader = null;
            }

            if (this.waveOut != null)
            {
                this.waveOut.Dispose();
                this.waveOut = null;
            }

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CloseWaveOut 999"));
        }

        private ISampleProvider CreateInputStream(string fileName)
        {
            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateInputStream 000"));

            // The reader is stored in the field as well as wrapped. Duration, play time and rewind
            // read it directly, while the output consumes the wrapped chain.
            audioFileReader = new AudioFileReader(fileName);
            // forceStereo turns mono input into two channels, so the output always receives stereo
            // samples.
            var vol = new SampleChannel(audioFileReader, true /*forceStereo*/);

            // 処理前のボリュームイベント
            vol.PreVolumeMeter += OnPreVolumeMeter;

            // Wraps the channel so that StreamVolume events report levels after SampleChannel's
            // volume stage, while PreVolumeMeter reports them before it.
            var sampleProvider = new MeteringSampleProvider(vol);

            // 処理後のボリュームイベント
            sampleProvider.StreamVolume += OnPostVolumeMeter;

            Auxiliary.logprintLine(11, string.Format("CentralAudiometerAudioPlayer_NAudio.CreateInputStream 999"));
            return sampleProvider;
        }

        // メータ用
        private void OnPreVolumeMeter(object sender, StreamVolumeEventArgs e)
        {
        }

        /// <summary>
        /// Post-volume level events from the MeteringSampleProvider are received here and left
        /// unprocessed.
        /// </summary>
        private void OnPostVolumeMeter(object sender, StreamVolumeEventArgs e)
        {
        }

        /// <summary>
        /// Combo box entry for WASAPI: Description is the displayed text and Device is the value
        /// handed back through SelectedValue.
        /// </summary>
        private class WasapiDeviceComboItem
        {
            public string Description { get; set; }
            public NAudio.CoreAudioApi.MMDevice Device { get; set; }
        }

        /// <summary>
        /// Chooses the NAudio output backend. None has no branch anywhere and leads to
        /// NotImplementedException.
        /// </summary>
        private enum AudioOutputType
        {
            None = 0,
            Wasapi,
            DirectSound
        }
    }
}
