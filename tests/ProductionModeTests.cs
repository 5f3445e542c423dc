/*
 * Tests ProductionMode, which is entered with a password on a device opened by StandIn.open. It
 * covers the factory record, which is written when the mode ends and read on entry, and device
 * settings and readings that go straight to the device. It also covers display values, the intro
 * image, the system language archive and the USB echo. Results are checked through ProductionMode
 * getters or through the StandInDevice parameters and partitions. Refused inputs must throw and
 * leave the stored values as they were.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.productionmode;
using SM3StandIn;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class ProductionModeTests
    {
        /// <summary>
        /// The password the device accepts for production mode; "wrong" fails with
        /// CommandFailedException.
        /// </summary>
        private const string PASSWORD = "factory";

        [Fact]
        public void the_factory_record_is_written_on_dispose_and_read_on_enter()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ProductionMode mode = device.enterProductionMode(PASSWORD);
            mode.setSerialNumber("SN-0001");
            mode.setHardwareVersion("HW 2");
            mode.setProductionDate("20261214");
            mode.setCalibrationDate("20261215");
            mode.setChargeNumber("C-17");
            mode.setName("SM3 Prüfgerät");
            mode.setHostName("host");
            mode.setReserve("r");
            mode.setIntroText(0, "Welcome");
            // Intro text 12 is 21 characters long and is accepted; a 22-character text is refused
            // below.
            mode.setIntroText(12, "123456789012345678901");

            // Dispose both writes the factory record and leaves production mode, so entering again
            // reads the values back from the device.
            mode.Dispose();
            Assert.False(standIn.isInProductionMode());
            mode = device.enterProductionMode(PASSWORD);

            // Intro text 1 was never set and reads back as an empty string.
            Assert.Equal(new[] { "SN-0001", "HW 2", "20261214", "20261215", "C-17", "SM3 Prüfgerät", "host", "r", "Welcome", "", "123456789012345678901" },
                new[] { mode.getSerialNumber(), mode.getHardwareVersion(), mode.getProductionDate(), mode.getCalibrationDate(), mode.getChargeNumber(),
                        mode.getName(), mode.getHostName(), mode.getReserve(), mode.getIntroText(0), mode.getIntroText(1), mode.getIntroText(12) });
            // A 17-character serial number is refused.
            Assert.Throws<ArgumentException>(() => mode.setSerialNumber("12345678901234567"));
            Assert.Throws<ArgumentException>(() => mode.setIntroText(1, "1234567890123456789012"));
            // Intro text indices run 0 to 12, so 13 is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => mode.setIntroText(13, "x"));
            device.exitProductionMode();
            Assert.Throws<CommandFailedException>(() => device.enterProductionMode("wrong"));
            device.close();
        }

        [Fact]
        public void device_settings_go_to_the_device_and_its_values_come_back()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            // Parameter 8 is set before entering, and getKeys reads back this same flag value.
            standIn.setParameter(8, (int)(KeyboardKeys.KEY_OK | KeyboardKeys.KEY_ESC));
            ProductionMode mode = device.enterProductionMode(PASSWORD);

            mode.setBacklightBrightness(70);
            mode.setBacklightTime(20);
            mode.setDisplayContrast(100);
            mode.setKeysEnabled(false);
            mode.setDisplayTestPattern(DisplayTestPattern.ALL_ON);
            mode.setSensorParameter(3, -42);
            mode.resetMinMax();
            mode.setDateTime(new DateTime(2000, 1, 2, 0, 0, 1));

            Assert.Equal(new[] { 70, 20, 100 }, new[] { mode.getBacklightBrightness(), mode.getBacklightTime(), mode.getDisplayContrast() });
            // Values the device reports with no setup in this test.
            Assert.Equal(new[] { 250, 3700, 80 }, new[] { mode.getBatteryChargeCurrent(), mode.getBatteryVoltage(), mode.getBatteryChargeState() });
            Assert.True(mode.isBatteryCharging());
            Assert.Equal((int)(KeyboardKeys.KEY_OK | KeyboardKeys.KEY_ESC), mode.getKeys());
            Assert.Equal(HardwareAssemblyOption.ASSEMBLY_OPTION_SM3, mode.getAssemblyOption());
            Assert.Equal("01.02", mode.getSoftwareVersion());
            // setKeysEnabled(false) shows up as 0 in parameter 7, and the test pattern is stored
            // in parameter 9.
            Assert.Equal(0, standIn.getParameter(7));
            Assert.Equal((int)DisplayTestPattern.ALL_ON, standIn.getParameter(9));
            Assert.Equal(-42, mode.getSensorParameter(3));
            Assert.Equal(1, standIn.getMinMaxResets());
            // 86401000 is 86400000 ms for one day plus 1000 ms for one second. This matches the
            // set time's distance in milliseconds from the first midnight of its year, and an
            // earlier date is refused below.
            Assert.Equal(86401000L, standIn.getDateTime());
            Assert.Throws<ArgumentOutOfRangeException>(() => mode.setDisplayContrast(101));
            Assert.Throws<ArgumentOutOfRangeException>(() => mode.setBacklightBrightness(101));
            Assert.Throws<ArgumentException>(() => mode.setDateTime(new DateTime(1999, 12, 31)));
            // The refused set of 101 leaves the contrast at 100.
            Assert.Equal(100, mode.getDisplayContrast());
            // Once parameter 6 is cleared, isBatteryCharging reports false.
            standIn.setParameter(6, 0);
            Assert.False(mode.isBatteryCharging());
            device.close();
        }

        [Fact]
        public void a_display_value_gets_its_decimal_point_and_sign()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            standIn.setChannelValue(1, -123.45f);
            standIn.setChannelValue(2, 0.05f);
            ProductionMode mode = device.enterProductionMode(PASSWORD);

            // Each value comes back as text with its sign and two decimals, together with its
            // unit. 0.05 keeps its leading zero, and channel 17 is out of range.
            Assert.Equal(new[] { "-123.45", "bar" }, mode.getDisplayValue(1));
            Assert.Equal(new[] { "0.05", "°C" }, mode.getDisplayValue(2));
            Assert.Throws<ArgumentOutOfRangeException>(() => mode.getDisplayValue(17));
            device.close();
        }

        [Fact]
        public void the_intro_image_goes_into_the_factory_record_as_jcif_0005()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ProductionMode mode = device.enterProductionMode(PASSWORD);

            mode.setIntroImage(ConverterTests.createPng(9, 2, (8, 1)));
            // A PNG built with 131 as its first size argument is refused.
            Assert.Throws<ArgumentException>(() => mode.setIntroImage(ConverterTests.createPng(131, 1)));
            // Leaving production mode writes the factory record that is read back below.
            device.exitProductionMode();

            byte[] record = standIn.getPartition(PartitionType.FACTORY_SETTINGS);
            byte[] image = null;
            // Walks the record after its first 8 bytes as entries of a big-endian two-byte tag, a
            // big-endian two-byte length and that many bytes. The last entry with tag 50 is kept.
            for (int i = 8; i < record.Length; )
            {
                int tag = (record[i] << 8) | record[i + 1];
                int length = (record[i + 2] << 8) | record[i + 3];
                if (tag == 50)
                    image = record[(i + 4)..(i + 4 + length)];
                i += 4 + length;
            }
            Assert.Equal(new byte[] { (byte)'J', (byte)'C', (byte)'I', (byte)'F', 0, 5, 0, 6, 0, 9, 0, 2, 0, 0, 0, 0x10, 0, 0, 0, 0x80 }, image);
            device.close();
        }

        private static string languageFile(string locale, string contrast)
        {
            return "<language locale=\"" + locale + "\"><string name=\"contrast\" value=\"" + contrast + "\"/></language>";
        }

        [Fact]
        public void system_languages_land_as_one_archive_of_a_file_per_language()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ProductionMode mode = device.enterProductionMode(PASSWORD);

            mode.writeSystemLanguages(new List<string> { languageFile("en-GB", "Contrast"), languageFile("de-DE", "Kontrast") });
            // Snapshot of the written archive, used to show that the refused writes below change
            // nothing.
            byte[] written = standIn.getPartition(PartitionType.HARDWIRED_LANGUAGES);

            IDictionary<string, Stream> entries = new JCAR5Archive().extractArchive(new MemoryStream(written), null);
            // The archive has its root entry plus one file per language, numbered in the order the
            // languages were given.
            Assert.Equal(new[] { "/", "/LanguageResourceSM_0.tlv", "/LanguageResourceSM_1.tlv" }, entries.Keys.OrderBy(key => key, StringComparer.Ordinal));
            // Latin-1 maps each byte to one character, so the two 0xFF bytes after the last text
            // are checked as raw bytes.
            Assert.EndsWith("Kontrast\xFF\xFF", new StreamReader(entries["/LanguageResourceSM_1.tlv"], System.Text.Encoding.Latin1).ReadToEnd());
            // Six languages are refused, and so is de-DE together with de-CH.
            Assert.Throws<ArgumentException>(() => mode.writeSystemLanguages(Enumerable.Repeat(languageFile("en", "Contrast"), 6).ToList()));
            Assert.Throws<ArgumentException>(() => mode.writeSystemLanguages(new List<string> { languageFile("de-DE", "Kontrast"), languageFile("de-CH", "Kontrast") }));
            Assert.Equal(written, standIn.getPartition(PartitionType.HARDWIRED_LANGUAGES));
            device.close();
        }

        [Fact]
        public void the_usb_test_text_comes_back()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ProductionMode mode = device.enterProductionMode(PASSWORD);

            // Non-ASCII text must come back unchanged, and text of 1025 characters is refused.
            Assert.Equal("USB test äöü 123", mode.testUSB("USB test äöü 123"));
            Assert.Throws<ArgumentException>(() => mode.testUSB(new string('x', 1025)));
            device.close();
        }
    }
}
