/*
 * Runs online mode on a device from StandIn. enterOnlineMode takes a sample interval and a
 * callback that gets either an XML string of values or a null string with a status code. The calls
 * arrive on another thread, so Received collects them under a lock and waitFor polls until enough
 * have come. The tests cover the XML content, the end of calls after exit, a low battery, a lost
 * device, and online and production mode excluding each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using seldelio.sm3.onlinemode;
using seldelio.sm3.productionmode;
using SM3StandIn;
using Xunit;

namespace seldelio.sm3.Tests
{
    public class OnlineModeTests
    {
        private class Received
        {
            public readonly List<(string xml, OnlineModeErrorCode code)> calls = new List<(string, OnlineModeErrorCode)>();

            public void callBack(string xml, OnlineModeErrorCode code)
            {
                lock (calls)
                    calls.Add((xml, code));
            }

            public int count(Func<(string xml, OnlineModeErrorCode code), bool> which)
            {
                lock (calls)
                    return calls.Count(which);
            }

            /// <summary>
            /// Polls every 50 ms, 20 tries per second, for up to the given seconds. It returns
            /// without failing on timeout, and the assertions that follow then report the
            /// shortfall.
            /// </summary>
            public void waitFor(Func<(string xml, OnlineModeErrorCode code), bool> which, int count, int seconds = 5)
            {
                for (int i = 0; i < seconds * 20 && this.count(which) < count; i++)
                    Thread.Sleep(50);
            }
        }

        [Fact]
        public void online_values_come_as_xml_until_online_mode_is_exited()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            Received received = new Received();

            device.enterOnlineMode(TimeSpan.FromMilliseconds(100), received.callBack);
            // At 100 ms per sample, two XML calls should arrive well within the five-second wait.
            received.waitFor(call => call.xml != null, 2);
            device.exitOnlineMode();
            // The count taken right after exit must not grow during a 300 ms pause, three sample
            // intervals, and the device's interval must read 0.
            int calls = received.calls.Count;
            Thread.Sleep(300);

            Assert.Equal(0, standIn.getOnlineInterval());
            Assert.Equal(calls, received.calls.Count);
            Assert.Equal((null, OnlineModeErrorCode.ONLINE_MODE_EXITED), received.calls.Last());
            Assert.DoesNotContain(received.calls, call => call.code == OnlineModeErrorCode.DEVICE_DISCONNECTED);
            // Each XML holds SMOnlineValue elements with inputType, unit and value children. The
            // first value rises from 12.5 to 12.75 between the first two samples.
            List<XmlElement[]> values = received.calls.Where(call => call.xml != null).Select(call =>
            {
                XmlDocument document = new XmlDocument();
                document.LoadXml(call.xml);
                return document.DocumentElement.GetElementsByTagName("SMOnlineValue").Cast<XmlElement>().ToArray();
            }).ToList();
            Assert.True(values.Count >= 2);
            Assert.Equal(new[] { "IN1 bar", "IN1T °C", "IN2 %" }, values[0].Select(value => value["inputType"].InnerText + " " + value["unit"].InnerText));
            Assert.Equal("12.5", values[0][0]["value"].InnerText);
            Assert.Equal("12.75", values[1][0]["value"].InnerText);
            device.close();
        }

        [Fact]
        public void a_low_battery_reaches_the_callback()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            Received received = new Received();
            // The state is set before online mode is entered, and the BATTERY_LOW call must still
            // carry XML values.
            standIn.setOnlineState(OnlineModeErrorCode.BATTERY_LOW);

            device.enterOnlineMode(TimeSpan.FromMilliseconds(50), received.callBack);
            received.waitFor(call => call.code == OnlineModeErrorCode.BATTERY_LOW, 1);
            device.close();

            Assert.NotNull(received.calls.First(call => call.code == OnlineModeErrorCode.BATTERY_LOW).xml);
        }

        [Fact]
        public void a_device_lost_in_online_mode_reports_disconnected_then_exited()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);
            Received received = new Received();

            device.enterOnlineMode(TimeSpan.FromMilliseconds(100), received.callBack);
            received.waitFor(call => call.xml != null, 2);
            standIn.setAnswering(false);
            // A device that stops answering shows up only through read timeouts, which
            // StandInStream starts at 3000 ms, so the wait allows 60 s.
            received.waitFor(call => call.code == OnlineModeErrorCode.ONLINE_MODE_EXITED, 1, 60);

            // The calls without XML must be exactly DEVICE_DISCONNECTED then ONLINE_MODE_EXITED,
            // in that order, and the device stays closed afterwards.
            Assert.Equal(new[] { OnlineModeErrorCode.DEVICE_DISCONNECTED, OnlineModeErrorCode.ONLINE_MODE_EXITED },
                received.calls.Where(call => call.xml == null).Select(call => call.code));
            Assert.Throws<DeviceDisconnectedException>(() => device.getDeviceType());
        }

        [Fact]
        public void online_and_production_mode_exclude_each_other()
        {
            StandInDevice standIn;
            ISM3Device device = StandIn.open(out standIn);

            device.enterOnlineMode(TimeSpan.FromSeconds(1), (xml, code) => { });
            // While online, entering production mode throws InvalidOperationException. After
            // exitOnlineMode it can be entered, and then online mode is refused the same way.
            Assert.Throws<InvalidOperationException>(() => device.enterProductionMode("factory"));
            device.exitOnlineMode();
            device.enterProductionMode("factory");
            Assert.Throws<InvalidOperationException>(() => device.enterOnlineMode(TimeSpan.FromSeconds(1), (xml, code) => { }));
            device.close();
        }
    }
}
