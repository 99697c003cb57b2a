/*
 * Checks how StatusManager lays out per-command status registers in the AO area from 30100 on.
 * Each command gets one register, the devices of an interface are packed in order, and each
 * interface follows the previous one's total.
 */
using ScanEngine;
using SharedMemory;
using Xunit;

public class StatusManagerTests
{
    [Fact]
    public void ASecondInterfaceHasItsOwnDeviceSlotsAndCommandRegisters()
    {
        var status = new StatusManager(false);
        // the command registers of both interfaces start cleared
        new SharedMemOperator().WriteInt16Regs(_RegType.tAO, 30100, 8, new short[8]);
        status.SaveInterfaceTotalServiceCnt(1, 0);
        // interface 0: two devices with 2 and 3 commands; interface 1: one device with 2 commands
        status.SaveInterfaceDeviceCount(0, 2);
        status.SaveInterfaceDeviceServiceStartReg(0, 0, 2);
        status.SaveInterfaceDeviceServiceStartReg(0, 1, 3);
        status.SaveInterfaceTotalServiceCnt(0, 5);
        status.SaveInterfaceDeviceCount(1, 1);
        status.SaveInterfaceDeviceServiceStartReg(1, 0, 2);
        status.SaveInterfaceTotalServiceCnt(1, 2);
        Assert.Equal(30100, status.GetInterfaceDeviceServiceStartReg(0, 0));
        Assert.Equal(30102, status.GetInterfaceDeviceServiceStartReg(0, 1));
        // Interface 0 uses 30100-30104 for its 2+3 commands, so interface 1 starts at 30105.
        Assert.Equal(30105, status.GetInterfaceDeviceServiceStartReg(1, 0));

        short writeStatus = 0, readStatus = 0;
        status.SaveInterfaceDeviceCmdStatus(1, 0, 2, 1, 0, 12);
        status.GetServiceInfo(1, 0, 1, ref writeStatus, ref readStatus);
        Assert.Equal(12, readStatus);
        // A nonzero command status also raises the device status to 1. Interface 0's register for
        // the same device and command index stays 0.
        Assert.Equal(1, status.GetDeviceStatus(1, 0));
        status.GetServiceInfo(0, 0, 1, ref writeStatus, ref readStatus);
        Assert.Equal(0, readStatus);

        // clearing the status clears the device's error count too
        status.SaveInterfaceDeviceCmdStatus(1, 0, 2, 1, 0, 0);
        status.GetServiceInfo(1, 0, 1, ref writeStatus, ref readStatus);
        Assert.Equal(0, readStatus);
        Assert.Equal(0, status.GetDeviceStatus(1, 0));
    }
}
