/*
 * Groups a plugin BLE device with its appliance id, MTU size and characteristic list.
 * Characteristics stays null until it is assigned.
 */
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Generic;

namespace QuaraRia.Model
{
    public class BleDevice
    {
        public string ApplianceId { get; set; }
        public IDevice TargetBleDevice { get; set; }
        public int MtuSize { get; set; }
        public List<ICharacteristic> Characteristics { get; set; }
    }
}
