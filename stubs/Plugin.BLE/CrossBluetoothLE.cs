// Stand-in for Plugin.BLE: CrossBluetoothLE.Current, the phone's Bluetooth LE radio, here simulated. It is On at start;
// SwitchRadio lets the host or a test switch it.
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// Entry point of the plugin.
    /// </summary>
    public static class CrossBluetoothLE
    {
        private static readonly BluetoothLE _current = new BluetoothLE();

        public static IBluetoothLE Current => _current;

        /// <summary>
        /// Switches the simulated radio on or off (as the user does in the phone's settings): switching off stops a
        /// scan and loses every connection; StateChanged follows on another thread.
        /// </summary>
        public static void SwitchRadio(bool on)
        {
            _current.Switch(on ? BluetoothState.On : BluetoothState.Off);
        }
    }

    /// <summary>
    /// The simulated radio.
    /// </summary>
    internal class BluetoothLE : IBluetoothLE
    {
        private readonly Adapter _adapter = new Adapter();

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State { get; private set; } = BluetoothState.On;

        public IAdapter Adapter => _adapter;

        internal void Switch(BluetoothState state)
        {
            if (state == State)
            {
                return;
            }
            State = state;
            if (state == BluetoothState.Off)
            {
                _adapter.RadioOff();
            }
            Task.Run(() => StateChanged?.Invoke(this, new BluetoothStateChangedArgs(state)));
        }
    }
}
