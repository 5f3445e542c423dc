/*
 * Drives SM3DeviceManager and ISM3Device against devices from StandIn, each with its own serial
 * number. A lookup by serial keeps the open device: the same instance comes back until it is
 * closed, reset or lost, and after that the next lookup opens a new one. The tests cover version
 * refusal, device type, chunked partition and firmware transfer, and the exceptions mapped from
 * negative result codes queued with answerNextWith.
 */
using System;
using System.Linq;
using seldelio.sm3.productionmode;
using SM3StandIn;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void a_known_serial_gives_an_open_device_and_an_unknown_one_null()
        {
            StandInDevice standIn = StandIn.add();

            ISM3Device device = SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber());

            Assert.Equal(standIn.GetSerialNumber(), device.getSerialNumber());
            // A second lookup must return the same open instance rather than open the device
            // again.
            Assert.Same(device, SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber()));
            Assert.Null(SM3DeviceManager.getDeviceByUSBSerialNumber("no such serial"));
            device.close();
        }

        [Fact]
        public void software_older_than_00_15_is_incompatible_and_not_registered()
        {
            StandInDevice standIn = StandIn.add(DeviceType.ANALOG, "00.14");

            Assert.Throws<DeviceIncompatibleException>(() => SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber()));
            // The repeat shows a refused device is not kept: the second lookup checks the version
            // again and throws again.
            Assert.Throws<DeviceIncompatibleException>(() => SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber()));
        }

        [Theory]
        [InlineData(DeviceType.ANALOG)]
        [InlineData(DeviceType.CAN)]
        public void the_device_tells_its_type(DeviceType deviceType)
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn, deviceType);

            Assert.Equal(deviceType, device.getDeviceType());
            device.close();
        }

        [Fact]
        public void a_partition_of_several_chunks_reads_back_and_firmware_lands_in_its_partition()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            // 3000 bytes span several chunks. writePartition returns the count written, and the
            // StandInDevice's own copy must match byte for byte.
            byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            byte[] firmware = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();

            Assert.Equal(3000, device.writePartition(PartitionType.RECORDING_1, data));
            device.writeFirmware(firmware);

            Assert.Equal(data, device.readPartition(PartitionType.RECORDING_1, 3000));
            Assert.Equal(data, standIn.getPartition(PartitionType.RECORDING_1));
            Assert.Equal(firmware, standIn.getPartition(PartitionType.FIRMWARE));
            // a reply with no bytes ends the read
            standIn.answerNextWith(0xC08A, 0);
            // The result is still 3000 bytes long and all zero, so the buffer is sized by the
            // request and left zero where nothing was read.
            Assert.Equal(new byte[3000], device.readPartition(PartitionType.RECORDING_1, 3000));
            device.close();
        }

        [Fact]
        public void reset_gives_a_new_open_device_and_closes_the_old()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            // These bytes are read back through the new instance below, so reset keeps the
            // device's partitions.
            device.writePartition(PartitionType.RECORDING_0, new byte[] { 1, 2, 3 });

            ISM3Device newDevice = device.reset();

            Assert.NotSame(device, newDevice);
            Assert.Equal(standIn.GetSerialNumber(), newDevice.getSerialNumber());
            Assert.Equal(new byte[] { 1, 2, 3 }, newDevice.readPartition(PartitionType.RECORDING_0, 3));
            // Reset closes the old instance, so it refuses commands.
            Assert.Throws<DeviceDisconnectedException>(() => device.getDeviceType());
            newDevice.close();
        }

        [Fact]
        public void a_closed_device_refuses_commands_and_the_next_lookup_opens_it_again()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);

            device.close();

            Assert.Throws<DeviceDisconnectedException>(() => device.getDeviceType());
            Assert.Throws<DeviceDisconnectedException>(() => device.readPartition(PartitionType.FIRMWARE, 4));
            // close also drops the device from the lookup, so a new instance comes back.
            ISM3Device found = SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber());
            Assert.NotSame(device, found);
            Assert.Equal(DeviceType.ANALOG, found.getDeviceType());
            found.close();
        }

        [Fact]
        public void a_device_that_stops_answering_is_closed_and_dropped()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);

            // With answering off, the read gets no reply and ends in DeviceDisconnectedException.
            standIn.setAnswering(false);

            Assert.Throws<DeviceDisconnectedException>(() => device.readPartition(PartitionType.FIRMWARE, 4));
            standIn.setAnswering(true);
            // Turning answering back on does not revive the instance: it stays closed, and the
            // lookup gives a new one.
            Assert.Throws<DeviceDisconnectedException>(() => device.getDeviceType());
            ISM3Device found = SM3DeviceManager.getDeviceByUSBSerialNumber(standIn.GetSerialNumber());
            Assert.NotSame(device, found);
            found.close();
        }

        [Fact]
        public void a_bare_result_code_becomes_its_exception()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);

            // Each queued code replaces a single answer only, so the plain call after four
            // failures succeeds and shows none of them closed the device.
            standIn.answerNextWith(0xC084, -1);
            Assert.Throws<CommandFailedException>(() => device.getDeviceType());
            standIn.answerNextWith(0xC084, -9);
            Assert.Throws<USBInUseException>(() => device.getDeviceType());
            standIn.answerNextWith(0xC084, -99);
            Assert.Throws<CommandUnknownException>(() => device.getDeviceType());
            standIn.answerNextWith(0xC084, -10);
            Assert.Throws<RecordingRunningException>(() => device.getDeviceType());
            Assert.Equal(DeviceType.ANALOG, device.getDeviceType());
            device.close();
        }
    }
}
