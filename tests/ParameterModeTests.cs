/*
 * Tests ParameterMode on devices opened by StandIn.open: reading the user settings XML, writing
 * edited settings back, refusing invalid edits, listing and reading measurements, and writing a
 * custom language. Each test opens its own device and enters parameter mode on it. Results are
 * checked through the returned XML or through the raw partition bytes that StandInDevice exposes.
 * The helpers csOf and withCs let a test edit the XML and then store a matching check sum, because
 * writeUserSettings refuses text whose sum does not match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using seldelio.sm3.intern.archive.jcar;
using seldelio.sm3.intern.archive.tlv;
using seldelio.sm3.parametermode;
using seldelio.sm3.productionmode;
using SM3StandIn;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class ParameterModeTests
    {
        /// <summary>
        /// Check sum of the text as ParameterMode.calcCS computes it over the UTF-8 bytes.
        /// </summary>
        private static ulong csOf(string xml)
        {
            return ParameterMode.calcCS(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        /// <summary>
        /// Replaces the content of the last cs element with csOf of the whole text, so the text
        /// must contain a cs element. The sum is taken over the text while it still holds the old
        /// value, the same way the first test compares a document with its own stored sum.
        /// </summary>
        private static string withCs(string xml)
        {
            // The 4 skips past the characters of "<cs>" to where the old value starts.
            int cs = xml.LastIndexOf("<cs>") + 4;
            return xml.Substring(0, cs) + csOf(xml) + xml.Substring(xml.IndexOf("</cs>", cs));
        }

        private static XmlDocument load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document;
        }

        [Fact]
        public void user_settings_carry_the_device_settings_its_inputs_and_their_cs()
        {
            StandInDevice standIn;
            // A CAN device reports the CAN1, CAN1T and CAN2 inputs checked below.
            ISM3Device device = StandIn.open(out standIn, DeviceType.CAN);
            CultureInfo culture = CultureInfo.CurrentCulture;
            // a decimal comma culture: the XML keeps the decimal point
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");

            string xml;
            // Only the read runs under the decimal-comma culture. The finally block restores the
            // culture even if the read throws, so later tests are not affected.
            try
            {
                xml = device.enterParameterMode().readUserSettings();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            XmlElement settings = load(xml).DocumentElement;
            Assert.Equal("1", settings["deviceVersion"].InnerText);
            Assert.Equal("4", settings["maxCountSensors"].InnerText);
            Assert.Equal("50", settings["contrast"].InnerText);
            Assert.Equal("30", settings["autopowerTime"].InnerText);
            // pressure and temperature give their min and max, the mA input its aux range
            Assert.Equal(new[] { "CAN1 bar -1 600", "CAN1T °C -20.5 120", "CAN2 % 0 100" },
                settings["SMInputDescriptions"].ChildNodes.Cast<XmlElement>().Select(input =>
                    input["inputType"].InnerText + " " + input["unit"].InnerText + " " + input["lowerRange"].InnerText + " " + input["upperRange"].InnerText));
            // The stored sum must equal the sum computed over the returned text itself.
            Assert.Equal(csOf(xml).ToString(), settings["cs"].InnerText);
            device.close();
        }

        [Fact]
        public void changed_user_settings_are_written_and_read_back()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ParameterMode mode = device.enterParameterMode();
            string xml = mode.readUserSettings();

            // Both edits are made first and the sum is stored afterwards; without withCs the write
            // is refused as a check sum mismatch.
            mode.writeUserSettings(withCs(xml.Replace("<contrast>50</contrast>", "<contrast>75</contrast>")
                .Replace("<dispLine2>2</dispLine2>", "<dispLine2>6</dispLine2>")));

            XmlElement settings = load(mode.readUserSettings()).DocumentElement;
            Assert.Equal("75", settings["contrast"].InnerText);
            Assert.Equal("6", settings["dispLine2"].InnerText);
            device.close();
        }

        [Fact]
        public void invalid_user_settings_are_refused_and_nothing_is_written()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ParameterMode mode = device.enterParameterMode();
            string xml = mode.readUserSettings();
            // Snapshot of the partition bytes, used to show that every refused write below leaves
            // the device untouched.
            byte[] stored = standIn.getPartition(PartitionType.USER_SETTINGS);

            Assert.Contains("contrast", Assert.Throws<ArgumentException>(() => mode.writeUserSettings(withCs(xml.Replace("<contrast>50", "<contrast>101")))).Message);
            Assert.Contains("check sum", Assert.Throws<ArgumentException>(() => mode.writeUserSettings(xml.Replace("<contrast>50", "<contrast>51"))).Message);
            // The default ANALOG device reports version 0, unlike the CAN device in the first
            // test, so claiming version 1 is taken as another device.
            Assert.Throws<WrongDeviceException>(() => mode.writeUserSettings(withCs(xml.Replace("<deviceVersion>0", "<deviceVersion>1"))));
            // two sensors: line value 9 is the third sensor's first channel
            Assert.Contains("disp line1", Assert.Throws<ArgumentException>(() => mode.writeUserSettings(withCs(xml.Replace("<dispLine1>1", "<dispLine1>9")))).Message);
            // two sensors allow calculations 1, 4, 13 and 19 only
            Assert.Contains("calculation", Assert.Throws<ArgumentException>(() => mode.writeUserSettings(withCs(xml.Replace("<calc>0", "<calc>5")))).Message);
            // Five refused writes, and the partition is still byte for byte the snapshot.
            Assert.Equal(stored, standIn.getPartition(PartitionType.USER_SETTINGS));
            // Calculation 4 is one of the allowed values, so this write goes through and changes
            // the partition.
            mode.writeUserSettings(withCs(xml.Replace("<calc>0", "<calc>4")));
            Assert.NotEqual(stored, standIn.getPartition(PartitionType.USER_SETTINGS));
            device.close();
        }

        [Fact]
        public void measurements_are_listed_with_their_dates_and_read_whole()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ParameterMode mode = device.enterParameterMode();

            // The dictionary and the XML directory are both compared against
            // StandInDevice.MEASUREMENTS in its order, with dates formatted as "s" to the second.
            IDictionary<string, DateTime> measurements = mode.readMeasurementsAsDictionary();
            XmlElement directory = load(mode.readMeasurements()).DocumentElement;

            Assert.Equal(StandInDevice.MEASUREMENTS.Select(m => m.name + " " + m.date.ToString("s")),
                measurements.Select(m => m.Key + " " + m.Value.ToString("s")));
            Assert.Equal(StandInDevice.MEASUREMENTS.Select(m => m.name + " " + m.date.ToString("s")),
                directory["directoryEntries"].ChildNodes.Cast<XmlElement>().Select(entry => entry.GetAttribute("name") + " " + entry.GetAttribute("dateTime")));
            // M0001 returns entry 0 and M0003 returns entry 2; an unknown name such as M9999 fails
            // on the device side.
            Assert.Equal(StandInDevice.MEASUREMENTS[0].text, mode.readMeasurementDetail("M0001"));
            Assert.Equal(StandInDevice.MEASUREMENTS[2].text, mode.readMeasurementDetail("M0003"));
            Assert.Throws<CommandFailedException>(() => mode.readMeasurementDetail("M9999"));
            device.close();
        }

        [Fact]
        public void a_custom_language_lands_as_an_archive_of_its_mapped_texts()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            ParameterMode mode = device.enterParameterMode();

            mode.writeCustomLanguage("<language locale=\"nl-NL\"><string name=\"contrast\" value=\"Contrast\"/><string name=\"language\" value=\"Taal\"/></language>");

            // The partition holds a JCAR5 archive, and the texts are in its
            // LanguageResourceSM_5.tlv entry.
            IDictionary<string, Stream> entries = new JCAR5Archive().extractArchive(new MemoryStream(standIn.getPartition(PartitionType.CUSTOM_LANGUAGE)), null);
            Stream tlv = entries["/LanguageResourceSM_5.tlv"];
            // The first 20 bytes of the entry are skipped before the two-byte TLV container is
            // read.
            tlv.Position = 20;
            TLVContainer texts = new TLVContainer(TLVTypeLength.TWO_BYTE);
            texts.read(tlv);
            // The name contrast is stored under tag 0x0003 and language under 0x0010.
            Assert.Equal(new[] { "Contrast" }, texts.getString(0x0003));
            Assert.Equal(new[] { "Taal" }, texts.getString(0x0010));
            // Only the two given names produce entries, and nothing else is added.
            Assert.Equal(2, texts.getEntries().Count);
            // A name with no mapping makes the whole file refused.
            Assert.Throws<ArgumentException>(() => mode.writeCustomLanguage("<language locale=\"nl-NL\"><string name=\"colour\" value=\"Kleur\"/></language>"));
            device.close();
        }
    }
}
