/*
 * Defines the contract a cloud phone provider implements so callers can connect, subscribe to
 * events and place outgoing calls, with outcomes reported back through the three delegates rather
 * than through return values.
 */
namespace CloudPhoneSystems.Interfaces
{
    using Entities.CallCenter.Classes;
    using System;
    using System.Windows.Forms;

    public delegate void NotifyDelegate(CallData callData);
    public delegate void ConnectDelegate();
    public delegate void ErrorDelegate();

    public interface ICloudPhoneSystem
    {
        Control Parent { get; set; }
        ConnectDelegate OnConnect { get; set; }
        ErrorDelegate OnError { get; set; }
        NotifyDelegate OnNotify { get; set; }
        Boolean Connected { get; }

        void Connect(String login, String password, String extension, String directNumber, Boolean testConnection);
        void Subscribe();
        void RingOut(String phoneNumber);
        void Dispose();
    }
}
