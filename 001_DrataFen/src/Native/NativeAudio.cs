/*
 * Chooses the audio capture device the app should record from, and keeps the shared device list in
 * App.AudioDevices current as Windows reports endpoint changes. Constructing NativeAudio registers
 * a NotificationClientImplementation with the NAudio device enumerator. On a device being added,
 * removed or changing state, that client re-reads the device names through DirectShowHelper, drops
 * any containing "virtual-audio-capturer", and raises the app's devices-updated event.
 * GetDefaultInputDevice then picks a name from that list, trying the configured device first, then
 * the system default communications capture device, then the first entry.
 */
using DrataFen.Config;
using DrataFen.Helpers;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Linq;
using System.Runtime.InteropServices;

namespace DrataFen.Native
{
    public class NativeAudio
    {
        /// <summary>
        /// The one enumerator behind the constructor's registration and the Register/UnRegister
        /// wrappers, kept for this object's lifetime.
        /// </summary>
        MMDeviceEnumerator deviceEnum = new MMDeviceEnumerator();

        /// <summary>
        /// Both fields hold the same instance; the interface-typed one is what the constructor
        /// hands to the enumerator.
        /// </summary>
        NotificationClientImplementation notificationClient;
        IMMNotificationClient notifyClient;

        public NativeAudio()
        {
            notificationClient = new NotificationClientImplementation();
            notifyClient = notificationClient;
            deviceEnum.RegisterEndpointNotificationCallback(notifyClient);
        }

        public int RegisterEndpointNotificationCallback([In, MarshalAs(UnmanagedType.Interface)] IMMNotificationClient client)
        {
            return this.deviceEnum.RegisterEndpointNotificationCallback(client);
        }

        public int UnRegisterEndpointNotificationCallback([In, MarshalAs(UnmanagedType.Interface)] IMMNotificationClient client)
        {
            return this.deviceEnum.UnregisterEndpointNotificationCallback(client);
        }

        /// <summary>
        /// Returns only names present in App.AudioDevices, or null when that list is empty.
        /// Example: configured "Mic A" is missing from the list and the default device "Headset" is
        /// in it, so "Headset" is returned.
        /// </summary>
        public string GetDefaultInputDevice()
        {
            //ha audio ok?
            if (!string.IsNullOrEmpty(AppConfig.audio_input_device) && App.AudioDevices.Contains(AppConfig.audio_input_device))
            {
                return AppConfig.audio_input_device;
            }

            //nope, try grab the default
            try
            {
                // The default is taken for the Communications role. Any exception from the
                // enumerator falls back to the first listed device.
                if (deviceEnum.HasDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.Role.Communications))
                {
                    var device = deviceEnum.GetDefaultAudioEndpoint(NAudio.CoreAudioApi.DataFlow.Capture, NAudio.CoreAudioApi.Role.Communications);
                    if (App.AudioDevices.Contains(device.FriendlyName))
                    {
                        return device.FriendlyName;
                    }
                }

            }
            catch
            {
                return App.AudioDevices.FirstOrDefault();
            }
            //ok, none?, just get the first.. 
            return App.AudioDevices.FirstOrDefault();
        }
    }

    /// <summary>
    /// Receives Windows audio endpoint callbacks. Default-device and property changes are ignored,
    /// and the other three callbacks rebuild the list.
    /// </summary>
    public class NotificationClientImplementation : IMMNotificationClient
    {
        public void OnDefaultDeviceChanged(NAudio.CoreAudioApi.DataFlow dataFlow, NAudio.CoreAudioApi.Role deviceRole, string defaultDeviceId)
        {
        }
        public void OnDeviceAdded(string deviceId)
        {
            // The whole list is rebuilt and the deviceId is not used, so all three handlers give
            // the same result whatever changed.
            App.AudioDevices = DirectShowHelper.GetAudioDevices().Where(x => !x.Contains("virtual-audio-capturer")).ToList();
            App.CallAudioDevicesUpdatedEventHandler();
        }

        public void OnDeviceRemoved(string deviceId)
        {
            App.AudioDevices = DirectShowHelper.GetAudioDevices().Where(x => !x.Contains("virtual-audio-capturer")).ToList();
            App.CallAudioDevicesUpdatedEventHandler();
        }

        public void OnDeviceStateChanged(string deviceId, NAudio.CoreAudioApi.DeviceState newState)
        {
            App.AudioDevices = DirectShowHelper.GetAudioDevices().Where(x => !x.Contains("virtual-audio-capturer")).ToList();
            App.CallAudioDevicesUpdatedEventHandler();
        }

        public void OnPropertyValueChanged(string deviceId, NAudio.CoreAudioApi.PropertyKey propertyKey)
        {

        }
    }
}
