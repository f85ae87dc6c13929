/*
 * Tests cParamListHandling over HTTP: reading all settings with and without calibration, writing
 * them back, saving to and loading from a zip file, and failing on an older device version.
 * Operations finish asynchronously, so Run attaches an OperationCompleted handler, starts the
 * operation and pumps the UI queue until it fires. Param finds a setting by the third byte of its
 * read id, which the tests use as the setting's number.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using TorsaRen.Data;
using TorsaRen.Parametr;
using Xunit;

namespace TorsaRen.Tests
{
    public class ParamTests
    {
        static cParamListHandling Handling(cStandIn dev)
        {
            return new cParamListHandling(dev.Open(cStandIn.Http(dev.HttpPort)));
        }

        static void Run(cStandIn dev, cParamListHandling plh, Action Start)
        {
            bool done = false;
            // Detached again after the wait, so a later Run on the same object is not ended by
            // this run's completion.
            cParamListHandling.GenericEventHandler<EventArgs> h = (s, a) => done = true;
            plh.OperationCompleted += h;
            Start();
            Assert.True(dev.Ui.Pump(() => done, 15000), "no OperationCompleted");
            plh.OperationCompleted -= h;
        }

        static cParametr Param(cParamListHandling plh, byte Id)
        {
            // Single throws when no setting or more than one has that id, so a missing or
            // duplicated id fails the test here.
            return plh.ParamList.Single(p => p.ReadCid.Cmd3 == Id);
        }

        [Fact]
        public void ReadAll_WithAndWithoutCalib()
        {
            using (cStandIn dev = new cStandIn())
            {
                cParamListHandling plh = Handling(dev);
                int changed = 0;
                plh.ParamChanged += (s, a) => changed++;
                // Checked inside the action, right after ReadAll returns, so progress is reset to
                // 0 at the start and reaches 100 only at the end.
                Run(dev, plh, () => { plh.ReadAll(false); Assert.Equal(0, plh.PercentageOfCompletion); });
                // Without calibration, the ids read match GetParamZestaw for the device version
                // with false, compared in sorted order.
                Assert.Equal(cParamList.GetParamZestaw(new Version("0.0.2.10"), false), plh.ParamList.Select(p => p.ReadCid.Cmd3).OrderBy(b => b));
                Assert.Equal(100, plh.PercentageOfCompletion);
                // There are more change events than settings, so at least one setting raises
                // ParamChanged more than once during a read.
                Assert.True(changed > plh.ParamList.Count);

                Run(dev, plh, () => plh.ReadAll(true));
                Assert.All(plh.ParamList, p => Assert.Equal(eParamStatus.Loaded, p.Status));
                // With calibration the list has six settings, including 0x20, whose device value
                // is 3200.
                Assert.Equal(6, plh.ParamList.Count);
                Assert.Equal("Wartość: 41, Min: 10, Max: 90, Def: 50", Param(plh, 0x01).Data.ToString());
                Assert.Equal("Wartość: 3", Param(plh, 0x03).Data.ToString());
                Assert.Equal("Wartość: 3200, Min: -500, Max: 5000, Def: 100", Param(plh, 0x20).Data.ToString());
                Assert.Equal(new Version("0.0.2.10"), plh.ParamList.Info.Wersja);
            }
        }

        [Fact]
        public void WriteAll_StoresSkipsAndRefuses()
        {
            using (cStandIn dev = new cStandIn())
            {
                cParamListHandling plh = Handling(dev);
                Run(dev, plh, () => plh.ReadAll(true));
                ((data_P_byte)Param(plh, 0x01).Data).Value = 77;
                ((data_P_short)Param(plh, 0x04).Data).Value = 6000; // above the maximum
                ((data_P_short)Param(plh, 0x20).Data).Value = 5;    // calibration, not sent without calib
                // Status Saved on 0x20 does not mean the device took the value 5: the reread below
                // still shows 3200. The out-of-range 6000 on 0x04 is refused and marked Error.
                Run(dev, plh, () => plh.WriteAll(false));
                Assert.Equal(eParamStatus.Saved, Param(plh, 0x01).Status);
                Assert.Equal(eParamStatus.Error, Param(plh, 0x04).Status);
                Assert.Equal(eParamStatus.Saved, Param(plh, 0x20).Status);

                Run(dev, plh, () => plh.ReadAll(true));
                // The reread shows what the device kept: 77 was stored, while 0x04 still holds its
                // old 400.
                Assert.Equal("77", Param(plh, 0x01).Data.ValueText);
                Assert.Equal("400", Param(plh, 0x04).Data.ValueText);
                Assert.Equal("3200", Param(plh, 0x20).Data.ValueText);
            }
        }

        [Fact]
        public void SaveLoadAndInfo()
        {
            using (cStandIn dev = new cStandIn())
            {
                cParamListHandling plh = Handling(dev);
                Run(dev, plh, () => plh.ReadAll(true));
                string file = Path.Combine(dev.Dir, "ustawienia.zip");
                plh.SaveToFile(file);
                string[] saved = plh.ParamList.Select(p => p.Data.ToString()).ToArray();

                // GetInfoFromFile reads the version back from the file alone, and LoadFromFile
                // restores each setting's text and the list's Info.
                Assert.Equal(new Version("0.0.2.10"), plh.GetInfoFromFile(file).Value.Wersja);
                plh.LoadFromFile(file);
                Assert.Equal(saved, plh.ParamList.Select(p => p.Data.ToString()));
                Assert.Equal(new Version("0.0.2.10"), plh.ParamList.Info.Wersja);

                // For a file that is not a zip, GetInfoFromFile returns null rather than throwing.
                File.WriteAllText(file, "to nie jest zip");
                Assert.Null(plh.GetInfoFromFile(file));

                // Classes that are not the library's are not built from a file, nor taken as a setting's type.
                using (ZipOutputStream zip = new ZipOutputStream(File.Create(file)) { Password = "123" })
                {
                    // Builds a password-protected zip whose info entry holds a cObcy from this
                    // test assembly. GetInfoFromFile must return null without running its
                    // OnDeserialized hook.
                    zip.PutNextEntry(new ZipEntry("info"));
                    new BinaryFormatter().Serialize(zip, new cObcy());
                }
                Assert.Null(plh.GetInfoFromFile(file));
                // The first setting gets a cObcy value and the second a type from outside the
                // library. After saving and loading, both are dropped and the list holds only the
                // remaining settings, in order.
                plh.ParamList[0].Data = new cObcy();
                plh.ParamList[1].DataType = typeof(StringBuilder);
                plh.SaveToFile(file);
                plh.LoadFromFile(file);
                Assert.Equal(saved.Skip(2), plh.ParamList.Select(p => p.Data.ToString()));
                // Created stays false only if no cObcy was deserialized from either file.
                Assert.False(cObcy.Created);
            }
        }

        [Serializable]
        public class cObcy : data_P_string
        {
            /// <summary>
            /// Static, so it records a deserialization anywhere in the process; the OnDeserialized
            /// hook sets it when a formatter builds a cObcy.
            /// </summary>
            public static bool Created;

            [OnDeserialized]
            void Done(StreamingContext Context) { Created = true; }
        }

        [Fact]
        public void ReadAll_OldFirmware_Error()
        {
            using (cStandIn dev = new cStandIn("0.0.1.80"))
            {
                cParamListHandling plh = Handling(dev);
                bool error = false;
                plh.Error += (s, a) => error = true;
                plh.ReadAll(false);
                Assert.True(dev.Ui.Pump(() => error, 10000));
            }
        }
    }
}
