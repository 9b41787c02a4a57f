using System;

namespace FieldUpgrade
{
    /// <summary>
    /// Callback function type
    /// </summary>
    /// <param name="aMask">Event type</param>
    /// <param name="name">String to return as port name</param>
    public delegate void DeviceAction(int aMask, string name);

    /// <summary>
    /// UpgradeForm creates a USBDevice for LantekI and a SerialDevice for LantekII; Unknown gets no
    /// connection at all.
    /// </summary>
    public enum LantekType
    {
        /// <summary>
        /// The form also switches to Unknown after a failed connect or a failed transfer start.
        /// </summary>
        Unknown = 0,
        LantekI = 1,
        LantekII = 2
    }

    /// <summary>
    /// UpgradeForm only ever requests Download.
    /// </summary>
    public enum TransferDirectionT
    {
        Upload = 0,
        Download = 1
    }

    /// <summary>
    /// Common elements and properties of a Lantek device
    /// </summary>
    public interface IDevice
    {
        /// <summary>
        /// Connect to the device
        /// </summary>
        bool Connect(ref string messages);

        /// <summary>
        /// Close connection to the device
        /// </summary>
        void Close(bool reboot);

        /// <summary>
        /// Transfer a file to or from the device
        /// </summary>
        bool Transfer(TransferDirectionT direction, ref string messages);

        /// <summary>
        /// Get/Set the device name
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Get/Set the device type
        /// </summary>
        LantekType Type { get; set; }

        /// <summary>
        /// Get/Set the flag that tells us if the device is opened
        /// </summary>
        bool IsConnected { get; set; }

        /// <summary>
        /// Get/Set the boolean that relates whether or not a file is being tranfered to or from the Lantek
        /// </summary>
        bool TransferInProgress { get; set; }

        /// <summary>
        /// Get/Set current transfer progress expressed as a percentage
        /// </summary>
        int Progress { get; set; }

        /// <summary>
        /// Get/Set message from the device
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Get/Set the error 
        /// </summary>
        int Error { get; set; }
    }
}
