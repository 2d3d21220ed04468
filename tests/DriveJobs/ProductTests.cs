/*
 * Covers three areas: loading product selections and IP settings at connect, writing product
 * numbers back, and keeping the safety module across a reset. Two tests also round-trip product
 * XML. The static constructor writes two entries per product kind into Custom*.xml, and the core
 * appends these to its list. The instance constructor hooks every change event into the shared
 * queue. It also presets the drive's product-number and IP registers before the core connects, so
 * the connect loads entry 1 of each kind.
 */
using System.Collections.Concurrent;
using item.EvsaLin;
using item.Products;
using Xunit;

namespace item.Tests.DriveJobs
{
    public class ProductTests : DriveFixture
    {
        // The core appends Custom*.xml of the working directory to its product list.
        static ProductTests()
        {
            // Entry n uses sensor "T"+n. Product numbers are a per-kind base plus n: motor 101,
            // sensor 201, linear unit 301, gearbox 401, limit switch 501.
            var data = new itemProductData();
            foreach (int n in new[] { 1, 2 })
            {
                data.MotorList.Add(new MotorData { Name = "M" + n, ProductNumbers = { 100 + n }, SensorName = "T" + n, PolePairs = 4, TorqueConstant = 0.5, MaximumSpeed = 3000 });
                var sensor = new TempSensorData { Name = "T" + n, ProductNumbers = { 200 + n } };
                // Fills every curve point, with resistance 100*i and temperature 10*i.
                for (int i = 0; i < TempSensorData.MAXTEMPPOINTS; i++) sensor.TempCurve[i] = new() { CurveResistance = 100 * i, CurveTemperature = 10 * i };
                data.SensorList.Add(sensor);
                data.LinearUnitList.Add(new LinearUnitData { Name = "L" + n, ProductNumbers = { 300 + n }, MaximumSpeed = 1000 });
                data.GearboxUnitList.Add(new GearboxUnitData { Name = "G" + n, ProductNumbers = { 400 + n } });
                data.LimitSwitchList.Add(new LimitSwitchData { Name = "S" + n, ProductNumbers = { 500 + n } });
            }
            // The same data object is saved once under each of the five file names.
            foreach (var f in new[] { "Motor", "TempSensor", "LinearUnit", "Gearbox", "LimitSwitch" }) data.SerializeToXML($"Custom{f}.xml");
        }

        /// <summary>
        /// It is static because the lambda given to the base constructor runs before this instance
        /// exists. It is cleared on every construction, since each test builds a new instance.
        /// </summary>
        static readonly ConcurrentQueue<string> changed = new();

        /// <summary>
        /// Registers 0x5E0, 0x5E3, 0x5E1, 0x5E2 and 0x5EA hold the motor, sensor, linear unit,
        /// gearbox and limit switch numbers. 0x32A, 0x32C and 0x32D hold the address, mask and
        /// gateway, as the connect test's expectations show.
        /// </summary>
        public ProductTests() : base((d, c) =>
        {
            changed.Clear();
            c.MotorChanged += (_, x) => changed.Enqueue(x?.Name);
            c.TempSensorChanged += (_, x) => changed.Enqueue(x?.Name);
            c.LMUChanged += (_, x) => changed.Enqueue(x?.Name);
            c.GearboxChanged += (_, x) => changed.Enqueue(x?.Name);
            c.LimitSwitchChanged += (_, x) => changed.Enqueue(x?.Name);
            // ControllerChanged queues the series, so "ILMU" shows up among the product names.
            c.ControllerChanged += (_, x) => changed.Enqueue(x?.Series);
            (d[0x5E0, 0], d[0x5E3, 0], d[0x5E1, 0], d[0x5E2, 0], d[0x5EA, 0]) = (101, 201, 301, 401, 501);
            (d[0x32A, 0], d[0x32C, 0], d[0x32D, 0]) = (0x7F000001, unchecked((int)0xFFFFFF00), 0x7F0000FE);
        }) { }

        [Fact]
        public void ConnectLoadsProductsAndIPConfig()
        {
            // Subset allows extra entries, such as the nulls a handler queues when its event
            // carries no product.
            Assert.Subset(changed.ToHashSet(), new HashSet<string> { "M1", "T1", "L1", "G1", "S1", "ILMU" });
            Assert.Equal(("M1", "T1", "L1", "G1", "S1"), (Core.GetCurrentMotorData().Name, Core.GetCurrentTempSensorData().Name,
                Core.GetCurrentLMUData().Name, Core.GetCurrentGearboxData().Name, Core.GetCurrentLimitSwitchData().Name));
            Assert.Equal("ILMU", Core.GetCurrentControllerData().Series);
            // The numbers 10 to 50 come from the shipped list, not the custom files. Motor 10's
            // sensor must be sensor 20, that sensor's curve has 10 points, and each lookup must
            // give back the number it was asked for.
            Assert.Equal((Core.GetTempSensorData(20).Name, 10, 30, 40, 50), (Core.GetMotorData(10).SensorName, Core.GetTempSensorData(20).TempCurve.Count,    // shipped list
                Core.GetLinearUnitData(30)?.ItemNumber, Core.GetGearboxUnitData(40)?.ItemNumber, Core.GetLimitSwitchData(50)?.ItemNumber));
            var ip = Core.GetIPConfig();
            Assert.Equal(("127.0.0.1", "255.255.255.0", "127.0.0.254"), (ip.Address, ip.SubnetMask, ip.Gateway));
        }

        [Fact]
        public void ComponentSetupWritesProductNumbers()
        {
            // The arguments are gearbox, linear unit, motor, 0, limit switch. Even with 0 in the
            // fourth place, the sensor register becomes 202, the sensor that motor M2 names.
            Assert.Equal(LogErrorCodes.OK, Core.SetBasicComponentSetup(402, 302, 102, 0, 502));
            Assert.Equal((102, 202, 302, 402, 502), (Drive[0x5E0, 0], Drive[0x5E3, 0], Drive[0x5E1, 0], Drive[0x5E2, 0], Drive[0x5EA, 0]));
            Assert.Equal("M2", Core.GetCurrentMotorData().Name);
            // Cleared here so the check below sees only events from SetNewLimitSwitch.
            changed.Clear();
            Assert.Equal(LogErrorCodes.OK, Core.SetNewLimitSwitch(501));
            Assert.Equal(501, Drive[0x5EA, 0]);
            Assert.Contains("S1", changed);
        }

        [Fact]
        public void SafetyModuleIsSavedOverReset()
        {
            // After the apply, the core must still be connected and 0x750 must still hold 1.
            Assert.Equal(LogErrorCodes.OK, Core.ApplySafetyModule());
            Assert.True(Core.IsConnected);
            Assert.Equal(1, Drive[0x750, 0]);
        }

        [Fact]
        public void CommentInTranslationsIsSkipped()
        {
            var xml = "<itemProductData><MotorList><MotorData><Name>M</Name><Translations><!-- de --><Translation Language=\"de\" Localized=\"Motor\" /></Translations></MotorData></MotorList></itemProductData>";
            // Runs as a task with a 5 s limit, so a reader that stalls on the comment node fails
            // the test instead of hanging it.
            var load = Task.Run(() => itemProductData.DeserializeFromXML(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml))));
            Assert.True(load.Wait(5000));
            Assert.Equal("Motor", load.Result.MotorList.Single().Translations["de"]);
        }

        [Fact]
        public void FractionalCurvePointIsReadBack()
        {
            var data = new itemProductData();
            // Fractional resistance and temperature must survive the write and read unchanged.
            data.SensorList.Add(new TempSensorData { Name = "F", TempCurve = { [0] = new() { CurveResistance = 1080.5, CurveTemperature = 20.5 } } });
            data.SerializeToXML("FractionalCurve.xml");
            var point = itemProductData.DeserializeFromXML("FractionalCurve.xml").SensorList.Single().TempCurve[0];
            Assert.Equal((1080.5, 20.5), (point.CurveResistance, point.CurveTemperature));
        }
    }
}
