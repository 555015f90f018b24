/*
 * Process-wide audio control for the microphone and the media player's sound, reached through the
 * lazily created Instance. The constructor picks one back end: the Core Audio default capture
 * endpoint or, when that throws, the first winmm mixer's recording line. With the USBMicro
 * setting, the mixer case also sets up a path that captures input and plays it straight back
 * through DirectSound. Mute and volume calls branch on that choice, while player sound goes
 * through the App's MediaElement. PlayerMuted reports each applied player mute state.
 */
using NAudio.CoreAudioApi;
using NAudio.Mixer;
using NAudio.Wave;
using System;
using System.Linq;
using System.Windows.Controls;

namespace PlatinumView
{
    class PlatinumVolumeMixer
    {
        public event PlayerMutedHandler PlayerMuted;
        public delegate void PlayerMutedHandler(object sender, BoolEventArgs e);
        bool vistaOrAfter = true;
        /// <summary>
        /// The App and its media player are read when the instance is created, so Instance must
        /// first be used after the App exists.
        /// </summary>
        App myApp = (App)System.Windows.Application.Current;

        //Core audio objects (vista+)
        MMDevice myMicro;
        private static object locker = new object();

        //Mixer objects (xp)
        MixerLine myXPMicroLine;
        MixerLine myXPWavLine;
        MediaElement myMediaElement;
        /// <summary>
        /// isMicroMute starts true without any hardware change, so isMicroMuted reports muted until
        /// setMicroMute succeeds once. isPlayerMuted holds the user's player choice, which
        /// restoreWavMute reapplies.
        /// </summary>
        bool isMicroMute = true, isPlayerMuted = false, isMicroDetected = false, isWavDetected = false;
        Logs myLogs = Logs.Instance;
        private static PlatinumVolumeMixer instance;

        public static PlatinumVolumeMixer Instance
        {
            get
            {
                // Double-checked locking: the outer test avoids the lock once the instance exists,
                // and the inner test stops two threads that both saw null from creating two
                // instances.
                if (instance == null)
                {
                    lock (locker)
                    {
                        if (instance == null)
                        {
                            instance = new PlatinumVolumeMixer();
                        }
                    }
                }
                return instance;
            }
        }

        #region WaveInObjet
        DirectSoundOut waveOut;
        VolumeWaveProvider16 volumeWaveProvider;
        BufferedWaveProvider waveProvider;
        WaveIn m_WaveIn;
        /// <summary>
        /// 44.1 kHz mono, 16-bit PCM with this NAudio constructor, which VolumeWaveProvider16
        /// requires.
        /// </summary>
        WaveFormat m_waveFormat = new WaveFormat(44100, 1);
        #endregion

        private PlatinumVolumeMixer()
        {
            myMediaElement = myApp.getMediaPlayer();
            try
            {
                MMDeviceEnumerator MMDE = new MMDeviceEnumerator();
                // Success here marks both microphone and player sound as detected without looking
                // for any particular line.
                myMicro = MMDE.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
                isMicroDetected = true;
                isWavDetected = true;
            }
            catch(Exception)//Vista not detected
            {
                // Any failure of the Core Audio path, not only a missing API, switches to the
                // winmm mixer for the rest of the object's life.
                vistaOrAfter = false;
                try
                {
                    // Recording mixer: the wave-in destination of the first mixer device
                    MixerLine myMixer = new Mixer(0).Destinations.First(d => d.ComponentType == MixerLineComponentType.DestinationWaveIn);
                    myXPMicroLine = myMixer.Sources.FirstOrDefault(l => l.ComponentType == MixerLineComponentType.SourceMicrophone);
                    myXPWavLine = myMixer.Sources.FirstOrDefault(l => l.ComponentType == MixerLineComponentType.SourceWaveOut);
                    if (myXPMicroLine == null)
                    {
                        isMicroDetected = false;
                        myLogs.addLogEntry("Microphone not found", EventTypes.error);
                    }
                    else
                    {
                        isMicroDetected = true;
                    }
                    if (myXPWavLine == null)
                    {
                        isWavDetected = false;
                        myLogs.addLogEntry("Soundcard not found", EventTypes.error);
                    }
                    else
                    {
                        isWavDetected = true;

                    }
                    // With a USB microphone, input is captured from device 0 in 50 ms buffers and
                    // fed through a buffer and a volume stage into the default DirectSound output
                    // with 20 ms latency. Recording starts at once, but playback starts only on
                    // unmute.
                    if (Convert.ToBoolean(myApp.settings.USBMicro))
                    {
                        m_WaveIn = new WaveIn();
                        m_WaveIn.BufferMilliseconds = 50;
                        m_WaveIn.DeviceNumber = 0;
                        m_WaveIn.DataAvailable += new EventHandler<WaveInEventArgs>(WaveIn_DataAvailable);
                        m_WaveIn.WaveFormat = m_waveFormat;
                        m_WaveIn.StartRecording();

                        waveOut = new DirectSoundOut(DirectSoundOut.DSDEVID_DefaultPlayback, 20);
                        waveProvider = new BufferedWaveProvider(m_waveFormat);
                        // A full buffer drops new samples instead of throwing, so capture keeps
                        // going when playback lags.
                        waveProvider.DiscardOnBufferOverflow = true;
                        volumeWaveProvider = new VolumeWaveProvider16(waveProvider);
                        waveOut.Init(volumeWaveProvider);
                    }


                }
                catch (Exception ex)//No more audio source available to get access to microphone
                {
                    myLogs.addLogEntry("Impossible to access Windows mixer (XP & Vista) - Hardware exception? - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
                }
            }
        }

        public void WaveIn_DataAvailable(object sender, WaveInEventArgs e)
        {
            // Samples are kept only while playback runs, so a muted microphone accumulates
            // nothing.
            if (waveOut.PlaybackState == PlaybackState.Playing)
            {
                byte[] buffer = e.Buffer;
                waveProvider.AddSamples(buffer, 0, buffer.Length);
            }
        }

        private void clearUSBBuffer()
        {
            // Clearing drops audio captured before a mute or volume change, so it is not played
            // afterwards.
            if (waveProvider.BufferedBytes > 0)
            {
                waveProvider.ClearBuffer();
            }
        }
        /// <summary>
        /// Check whether the Micro is muted or not
        /// </summary>
        /// <returns>The last mute value that was set</returns>
        public bool isMicroMuted()
        {
            return isMicroMute;
        }

        /// <summary>
        /// Sets Micro mute attribute
        /// </summary>
        /// <param name="mute">Boolean value</param>
        public void setMicroMute(bool mute)
        {
            try
            {
                // Nothing happens when no microphone was detected. Errors are logged, and in both
                // cases the stored mute state stays as it was.
                if (isMicroDetected)
                {
                    if (vistaOrAfter)
                        myMicro.AudioEndpointVolume.Mute = mute;
                    else
                    {
                        if (Convert.ToBoolean(myApp.settings.USBMicro))
                        {
                            // On the USB path, mute stops playback and discards buffered audio,
                            // and unmute restarts playback; capture keeps running in both cases.
                            if (mute)
                            {
                                waveOut.Stop();
                                clearUSBBuffer();
                            }
                            else
                            {
                                waveOut.Play();
                            }
                        }
                        else
                        {
                            // Every mute control on the microphone line is set; the cast expects
                            // them all to be boolean controls.
                            foreach (BooleanMixerControl control in myXPMicroLine.Controls.Where(c => c.ControlType == MixerControlType.Mute))
                                control.Value = mute;
                        }
                    }
                    isMicroMute = mute;
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Impossible to set micro mute - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }

        }

        /// <summary>
        /// Sets wave mute attribute
        /// </summary>
        /// <param name="mute">Boolean value</param>
        public void setWavMute(bool mute)
        {
            if (isWavDetected)
            {
                // The choice is stored even when no MediaElement exists, and PlayerMuted is raised
                // with the new state.
                isPlayerMuted = mute;
                if (myMediaElement != null)
                    myMediaElement.IsMuted = mute;

                if (PlayerMuted != null)
                {
                    PlayerMuted(this, new BoolEventArgs(mute));
                }
            }
        }

        public void playerMute()
        {
            // Mutes the player without touching isPlayerMuted, so restoreWavMute later returns to
            // the user's choice.
            if (isWavDetected)
            {
                if (myMediaElement != null)
                    myMediaElement.IsMuted = true;

                if (PlayerMuted != null)
                {
                    PlayerMuted(this, new BoolEventArgs(true));
                }
            }
        }

        public void restoreWavMute()
        {
            if (isWavDetected)
            {
                if (myMediaElement != null)
                    myMediaElement.IsMuted = isPlayerMuted;

                if (PlayerMuted != null)
                {
                    PlayerMuted(this, new BoolEventArgs(isPlayerMuted));
                }
            }
        }

        /// <summary>
        /// Sets Micro Volume attribute
        /// </summary>
        /// <param name="vol">Float value</param>
        public void setMicroVolume(float vol)
        {
            try
            {
                if (isMicroDetected)
                {
                    // The range check throws inside the try, so an out-of-range value is only
                    // logged and never reaches the caller.
                    if (vol < 0.0 || vol > 1.0)
                        throw new Exception("Microphone volume value is out of range :(");

                    if (vistaOrAfter)
                    {
                        myMicro.AudioEndpointVolume.MasterVolumeLevelScalar = vol;
                    }
                    else
                    {
                        // The USB path updates the volume stage, initialises waveOut with it again
                        // and drops buffered audio. The mixer path scales the value: 0.5 becomes
                        // Convert.ToUInt32(32767.5) = 32768, with the half rounded to even.
                        if (Convert.ToBoolean(myApp.settings.USBMicro))
                        {
                            volumeWaveProvider.Volume = vol;
                            waveOut.Init(volumeWaveProvider);
                            clearUSBBuffer();
                        }
                        else
                        {
                            // The scalar is scaled to the mixer range 0..65535
                            getVolumeControl(myXPMicroLine).Value = Convert.ToUInt32((vol * 65535f));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                myLogs.addLogEntry("Impossible to set micro volume - " + PlatinumTools.getEntireExceptionMessage(ex), EventTypes.error);
            }
        }



        /// <summary>
        /// Volume control of a winmm mixer line
        /// </summary>
        private static UnsignedMixerControl getVolumeControl(MixerLine line)
        {
            // First throws InvalidOperationException when the line has no volume control; the cast
            // expects an unsigned control.
            return (UnsignedMixerControl)line.Controls.First(c => c.ControlType == MixerControlType.Volume);
        }

        /// <summary>
        /// Gets Micro Volume attribute
        /// Returns value between 0 and 65535 and converts it for an easy use
        /// </summary>
        /// <returns>Float value</returns>
        public float getMicroVolume()
        {
            if (isMicroDetected)
            {
                if (vistaOrAfter)
                {
                    return myMicro.AudioEndpointVolume.MasterVolumeLevelScalar;
                }
                else
                {
                    // Reverses the scaling of setMicroVolume: a stored 32768 reads back as 32768 /
                    // 65535 ≈ 0.50002.
                    if (Convert.ToBoolean(myApp.settings.USBMicro))
                        return volumeWaveProvider.Volume;
                    else
                        return Convert.ToSingle(getVolumeControl(myXPMicroLine).Value / 65535.0);
                }
            }
            // Without a detected microphone the reported volume is 0.
            return 0;
        }

        /// <summary>
        /// Sets Wave Volume attribute
        /// </summary>
        /// <param name="vol">Float value</param>
        public void setWavVolume(float vol)
        {
            if (isWavDetected)
            {
                // Unlike setMicroVolume, an out-of-range value here throws to the caller; with no
                // MediaElement the value is dropped.
                if (vol < 0.0 || vol > 1.0)
                    throw new Exception("Wave volume value is out of range :(");

                if (myMediaElement != null)
                    myMediaElement.Volume = vol;
            }
        }

        /// <summary>
        /// Gets Wave Volume attribute
        /// </summary>
        /// <returns>Double value</returns>
        public double getWavVolume()
        {
            // Reports 0 when player sound was not detected or no MediaElement exists.
            if (isWavDetected && (myMediaElement != null))
                return myMediaElement.Volume;
            return 0;
        }
    }
}
