/*
 * Turns an incoming event into audible alerts: AddAlertToQueue reads the game's alert settings,
 * plays the configured sound file and, when voice alerts are enabled, fills placeholders in the
 * voice text and speaks it. Nothing is queued; each alert plays at once. One sound player and one
 * speech synthesizer are created on first use and then reused, both under one lock, so a new alert
 * cuts off a sound or speech still running. Dispose stops the sound and releases the synthesizer.
 */
using System;

using HelperIO;

using NAudio.Wave;

using InteractiveGameClientWPF.HelperUI;
using InteractiveGameClientWPF.Utility;

namespace InteractiveGameClientWPF.Feature
{
    public class AlertManager : IDisposable
    {
        /// <summary>
        /// Guards lazy creation and reuse of both sound and speech, so two alerts never reconfigure
        /// the same player at once.
        /// </summary>
        private readonly object locker = new object();

        private Sound sound;
        private System.Speech.Synthesis.SpeechSynthesizer speech;

        /// <summary>
        /// Shared instance created when the type is first used; only calls on the same instance cut
        /// each other off.
        /// </summary>
        public static AlertManager Instance = new AlertManager();

        /// <summary>
        /// Add alert to queue
        /// </summary>
        /// <param name="data">event data</param>
        /// <param name="info">IGameInfo - game with parameters</param>
        public void AddAlertToQueue(EventData data, IGameInfo info)
        {
            HelperLog.LogWithConsole($"SoundManager alert for {data}");

            // Read once because both the sound branch and the voice branch below use it.
            int commonSoundAlertVolumeValue = (int)info.AlertParametersModel.Data.CommonSoundAlertVolume;
            if (info.AlertParametersModel.Data.IsEnabledCommonSoundAlert)
            {
                PlaySound(info.AlertParametersModel.Data.CommonSoundAlertPath, commonSoundAlertVolumeValue);
            }

            // Independent of the sound branch: sound and speech use separate players, so both can
            // play together.
            if (info.AlertParametersModel.Data.IsEnabledCommonVoiceAlert)
            {
                if (!info.AlertParametersModel.Data.IsEnabledCommonSoundAlert)
                {
                    var speaker = new WaveOutEvent() { Volume = Math.Min(1.0f, Math.Max(0.0f, commonSoundAlertVolumeValue / 100.0f)) };
                    speaker.Dispose();
                }

                var text = info.AlertParametersModel.Data.CommonVoiceAlertText;
                // An empty or whitespace template becomes an empty string, which is still passed
                // on to PlayVoice.
                text = ProcessVoiceAlertText(data, text);

                // GetValidVoice swaps an unset voice name for the system default.
                PlayVoice(text, (int)info.AlertParametersModel.Data.CommonVoiceAlertVolume, GetValidVoice(info.AlertParametersModel.Data.CommonVoiceAlertSelectedVoice));
            }
        }

        /// <summary>
        /// Play sound if file path is exists
        /// </summary>
        /// <param name="path">sound file path</param>
        /// <param name="volume">sound file volume</param>
        public void PlaySound(string path, int volume)
        {
            HelperLog.LogWithConsole($"Try to play sound at {path}, volume {volume}");
            try
            {
                // A missing file only logs and returns, so a sound already playing keeps playing.
                if (!System.IO.File.Exists(path))
                {
                    HelperLog.LogWithConsole("Play sound warning: file not found");
                    return;
                }

                lock (locker)
                {
                    if (sound == null)
                    {
                        sound = new Sound();
                    }
                    else if (!sound.IsCompleted)
                    {
                        sound.StopSound(false);
                    }
                    sound.Play(path, volume);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so an alert never throws to the caller.
                HelperLog.LogWithConsole($"Play sound error: {ex}");
            }
        }

        /// <summary>
        /// Stop sound
        /// </summary>
        public void StopSound()
        {
            try
            {
                // Does nothing if no sound has been played yet; this call doesn't take the lock.
                sound?.StopSound(false);
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Stop sound error: {ex}");
            }
        }

        /// <summary>
        /// Used only when the event's PlatformEmitter is "tt"; it fills {username}, {event} and
        /// {trigger} but not {count} or the currency placeholders, which stay literal. Example:
        /// "{username} sent {event}" with EventName "Rose" becomes "&lt;validated name&gt; sent
        /// Rose".
        /// </summary>
        private string ProcessTikTokAlertText(EventData data, string text)
        {
            // Runs before the placeholder replacements so any placeholders inside the Lang text
            // are filled by them too.
            text = text.Replace(AlertParameters.CommonVoiceAlertTextDefault, Lang.Instance.CommonVoiceAlertDefaultTriggerText.Trans);
            text = text.Replace("{username}", StringValidator.ValidateUsernameForAlert(data.Username));
            text = text.Replace("{event}", data.EventName);
            text = text.Replace("{trigger}", Lang.GetAlertTikTokTriggerTypeText(data.EventCurrency).Trans);
            return text;
        }

        private string ProcessVoiceAlertText(EventData data, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }
            if (data.PlatformEmitter == "tt")
            {
                return ProcessTikTokAlertText(data, text);
            }
            // Same ordering as the other template path: the stored default text is swapped for the
            // Lang text first, then placeholders are filled.
            text = text.Replace(AlertParameters.CommonVoiceAlertTextDefault, Lang.Instance.CommonVoiceAlertDefaultText.Trans);
            text = text.Replace("{username}", StringValidator.ValidateUsernameForAlert(data.Username));
            text = text.Replace("{count}", data.Cost.ToString());
            text = text.Replace("{event}", data.EventName);

            // The three currency placeholders are aliases and all receive the same text.
            var bitsType = Lang.GetAlertCurrencyTypeText(data.EventCurrency).Trans;
            text = text.Replace("{bits_type}", bitsType);
            text = text.Replace("{currency}", bitsType);
            text = text.Replace("{cur}", bitsType);

            return text;
        }

        /// <summary>
        /// Get voice by name or default
        /// </summary>
        /// <param name="voice">name</param>
        public static string GetValidVoice(string voice)
        {
            try
            {
                // An empty or whitespace name yields the default voice of a new synthesizer; on
                // any error the input is returned unchanged, possibly null.
                return string.IsNullOrWhiteSpace(voice) ? new System.Speech.Synthesis.SpeechSynthesizer().Voice.Name : voice;
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Alert manager unexpected error: {ex}");
                return voice;
            }
        }

        /// <summary>
        /// Play voice (speak)
        /// </summary>
        /// <param name="text">text to speek</param>
        /// <param name="volume">speak volume</param>
        /// <param name="voice">voice name</param>
        public void PlayVoice(string text, int volume, string voice)
        {
            HelperLog.LogWithConsole($"Try to speak text '{text}', volume {volume}, voice {voice}");

            try
            {
                lock (locker)
                {
                    if (speech == null)
                    {
                        speech = new System.Speech.Synthesis.SpeechSynthesizer()
                        {
                            Volume = volume
                        };
                    }
                    else
                    {
                        // Any speech not yet finished is cancelled, so the newest alert replaces
                        // the old one instead of waiting behind it.
                        if (speech.State != System.Speech.Synthesis.SynthesizerState.Ready)
                        {
                            speech.SpeakAsyncCancelAll();
                        }
                        speech.Volume = volume;
                    }
                    // If no installed voice matches, this throws; the catch below logs it and
                    // nothing is spoken.
                    speech.SelectVoice(voice);

                    // Returns immediately; speaking continues after the lock is released.
                    speech.SpeakAsync(text);
                }
            }
            catch (Exception ex)
            {
                HelperLog.LogWithConsole($"Speak text error: {ex}");
            }
        }

        #region IDisposable Support
        private bool isDisposed = false;

        /// <summary>
        /// isDisposed makes repeated calls no-ops. The synthesizer is released only on the Dispose
        /// path, not from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                StopSound();
                sound = null;
                if (disposing)
                {
                    speech?.Dispose();
                    speech = null;
                }

                isDisposed = true;
            }
        }

        ~AlertManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
