/*
 * Two event-argument types for storage device events: one carries a
 * StorageDeviceSelectorEventResponse value, the other a PromptForDevice flag, each exposed through
 * a plain read-write property.
 */
using System;

namespace Pushy3D
{
    public class StorageDeviceEventArgs : EventArgs
    {
        private StorageDeviceSelectorEventResponse eventResponse;

        public StorageDeviceSelectorEventResponse EventResponse
        {
            get { return eventResponse; }
            set { eventResponse = value; }
        }
    }

    public class StorageDevicePromptEventArgs : EventArgs
    {
        private bool promptForDevice;

        public bool PromptForDevice
        {
            get { return promptForDevice; }
            set { promptForDevice = value; }
        }
    }
}
