/*
 * A serializable set of plain settable properties: a product name, two integer parameters, control
 * and operation modes, a light flag, power, a sequence mode and a cycle count.
 */
using System;
using Thorlabs.Device.Plugin.Common;

namespace Thorlabs.Device.Plugin.Model
{
    [Serializable]
    public class DeviceProfileModel
    {
        public string ProductName { get; set; }
        public int Parameter1 { get; set; }
        public int Parameter2 { get; set; }
        public ControMode DeviceControlMode { get; set; }
        public OperationMode DeviceOperation { get; set; }
        public bool IsLightOn { get; set; }
        public double Power { get; set; }
        public ushort SeqMode { get; set; }
        public uint CycleNumber { get; set; }
    }
}
