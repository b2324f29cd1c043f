using System.Collections.Generic;
using System.Linq;
using LordeVio.Services;
using NAudio.CoreAudioApi;

namespace LordeVio.Audio
{
    /// <summary>
    /// Lists the sound cards the engine can play through.
    /// </summary>
    public static class AudioDeviceManager
    {
        /// <summary>
        /// The system default first (-1), then every active output endpoint; an endpoint's Index
        /// is its position in that list, which AudioEngine.SetOutputDevice expects. Where the
        /// endpoints can't be listed (no Windows audio), only the default row is returned.
        /// </summary>
        public static List<AudioOutputDeviceItem> GetOutputDevices()
        {
            string defaultLabel = LocalizationService.Instance.IsRussian
                ? "🔊 Выход по умолчанию"
                : (LocalizationService.Instance.IsEnglish ? "🔊 Default Audio Output" : "🔊 Varsayılan Ses Çıkışı");

            var items = new List<AudioOutputDeviceItem> { new AudioOutputDeviceItem(-1, defaultLabel, "") };

            try
            {
                using var enumerator = new MMDeviceEnumerator();
                var devices = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).ToList();
                for (int i = 0; i < devices.Count; i++)
                {
                    items.Add(new AudioOutputDeviceItem(i, "🔊 " + devices[i].FriendlyName, devices[i].ID));
                }
            }
            catch { }

            return items;
        }
    }
}
