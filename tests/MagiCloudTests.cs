/*
 * Drives the AutoCAD add-in through its ribbon, commands and helpers, using scripted command-line
 * input and captured output. The constructor swaps Application.Output for a buffer, opens a
 * drawing and initializes the add-in for every test, and Dispose puts the saved writer and reader
 * back. Placed parts are found again by pulling their handles out of the captured output and
 * reading their attributes through the part-attribute client. Other tests cover extended data and
 * xrecords on parts, choosing button settings by part class, and reading the interface language
 * from the registry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Windows;
using BelviLix.Plugins.MagiCOMClient;
using MagiCloud.Connect.AutoCAD;
using MagiCloudController.Data;
using MagiCloud.Connect.AutoCAD.Utils;
using Microsoft.Win32;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Tests
{
    // Each test opens its own drawing in the AutoCAD stand-in; the add-in starts from its settings file.
    [Collection("AutoCAD stand-in")]
    public class MagiCloudTests : System.IDisposable
    {
        /// <summary>
        /// Collects everything the add-in and its commands print; the tests search it with regular
        /// expressions.
        /// </summary>
        private readonly StringWriter output = new StringWriter();
        /// <summary>
        /// Field initializers run before the constructor body, so these keep the writer and reader
        /// that were in place before the swap.
        /// </summary>
        private readonly TextWriter previousOutput = Application.Output;
        private readonly TextReader previousInput = Application.Input;

        public MagiCloudTests()
        {
            Application.Output = output;
            Application.DocumentManager.Add("MagiCloudTests.dwg");
            // Initialize runs again for each test, so the ribbon button looked up in the first
            // test exists.
            new MagiCloudConnectApp().Initialize();
        }

        public void Dispose()
        {
            Application.Output = previousOutput;
            Application.Input = previousInput;
        }

        private static void Input(params string[] lines)
        {
            // Each argument becomes one input line and the text ends with a newline, so a call
            // with no arguments leaves a single empty line.
            Application.Input = new StringReader(string.Join("\n", lines) + "\n");
        }

        private static string Duct(string className, string systemId, int systemType, double flow, double pressureDrop)
        {
            // Places a part carrying the class, system ID, system type, sizing flow and pressure
            // drop attributes that the air handling unit selection reads, and returns the part's
            // handle.
            return Part.Place(new Dictionary<string, object>
            {
                { "/Part/Class/Name", className }, { "/Part/System/ID", systemId }, { "/Part/System/Type/ID", systemType },
                { "/Part/qv_SizingFlow/ls", flow }, { "/Part/p_SizingFlow/Pa", pressureDrop }
            });
        }

        [Fact]
        public void RibbonButtonInsertsProductOfItsClassThroughBelviLixInstallCommand()
        {
            RibbonButton button = ComponentManager.Ribbon.Tabs.First(t => t.Title == "MagiCloud").Panels.First(p => p.Source.Title == "MagiCloud Connect")
                .Source.Items.OfType<RibbonButton>().First(b => b.Text == "Silencer");
            Input();
            var drawing = Application.DocumentManager.MdiActiveDocument;
            // The first Execute runs with no active drawing and must not throw; the second, with
            // the drawing back, sends MCINSERTPRODUCT as the next command line.
            Application.DocumentManager.MdiActiveDocument = null;
            button.CommandHandler.Execute(button);
            Application.DocumentManager.MdiActiveDocument = drawing;
            button.CommandHandler.Execute(button);
            Assert.Equal("MCINSERTPRODUCT", Application.Input.ReadLine());
            // The product picker reads its choice from this reader, not from the command line.
            MagiCloudController.SelectionTool.Input = new StringReader("SIL-160\n");

            MagiCloudConnectApp.InsertProduct();

            // The new part's handle is the word after "placed as part" in the output.
            string handle = Regex.Match(output.ToString(), "placed as part (\\w+)").Groups[1].Value;
            MagiComUtils belviLix = MagiComUtils.GetMagiComUtilsInstance();
            Assert.Contains("Command: -MAGIINSTALLNEWPRODUCT", output.ToString());
            Assert.Equal("dSilencer", belviLix.GetPartAttribute<string>(handle, "/Part/Class/Name"));
            Assert.Equal("SIL-160", belviLix.GetPartAttribute<string>(handle, "/Part/Product/ID"));
            Assert.Equal("1 2", belviLix.GetPartAttribute<string>(handle, "/Part/Geometry/Qmodel/Connectionpoint/IDs"));
            // No SIL-160.qpd file may be left in the temp folder after the insert.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "SIL-160.qpd")));
        }

        [Fact]
        public void AirHandlingUnitSelectionGetsSummedAirflowsAndPressuresOfTheDuctsPlacesTheChosenUnitAndEscGivesNone()
        {
            string supply1 = Duct("MAGIPathwaySegment", "1", 1, 120.4, 35.6);
            string supply1Again = Duct("MAGIPathwaySegment", "1", 1, 999, 999);
            string supply4 = Duct("MAGIPathwaySegment", "4", 1, 80, 20);
            string typedConnector = Duct("MAGIPathwayConnector", "5", 1, 999, 999);
            string extract = Duct("MAGIPathwaySegment", "2", 2, 150, 40);

            // The prompts get the class name, two selection lines and a closing empty line. Supply
            // sums count each system ID once and skip connectors: system 1 gives 120.4 and 35.6
            // (its second duct with 999 is ignored) and system 4 adds 80 and 20, so 200.4 and 55.6
            // appear as 200 and 56; extract is system type 2 alone, 150 and 40.
            Input("dAirHandlingUnit", supply1 + " " + supply1Again + " " + supply4, typedConnector + " " + extract, "");
            MagiCloudController.SelectionTool.Input = new StringReader("AHU-10\n");
            TextWriter console = System.Console.Out;
            var selectionTool = new StringWriter();
            // The selection tool prints its query to the console, so Console.Out is redirected and
            // restored in finally even when the insert throws.
            System.Console.SetOut(selectionTool);
            try
            {
                MagiCloudConnectApp.InsertAirHandlingUnit();
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("products of class dAirHandlingUnit for {\"Value\":{\"SupplyAirflow\":\"200\",\"SupplyPressureDrop\":\"56\",\"ExtractAirflow\":\"150\",\"ExtractPressureDrop\":\"40\"}}", selectionTool.ToString());
            string unit = Regex.Match(output.ToString(), "dAirHandlingUnit AHU-10 placed as part (\\w+)").Groups[1].Value;
            Assert.Equal("AHU-10", MagiComUtils.GetMagiComUtilsInstance().GetPartAttribute<string>(unit, "/Part/Product/ID"));

            string json;
            // Answering ESC at the duct selection yields an empty JSON string.
            Input(supply1, "ESC");
            new InputData().GetAirFlowsAndPressuresFromDucts("Select ducts", out json);
            Assert.Equal("", json);
        }

        [Fact]
        public void XDataAndXrecordReadBackAlsoWhenLongerThanOnePartAndXDataFailuresReachTheCaller()
        {
            string handle = Part.Place(new Dictionary<string, object>());
            string key = MagiCloudConnectApp.Settings.XRecordKey;
            // 7000 ten-digit numbers make a 70,000-character value, longer than one stored part,
            // so reading it back has to join the pieces.
            string longValue = string.Concat(Enumerable.Range(0, 7000).Select(i => i.ToString("D10")));

            XDataUtils.SetXrecord(handle, "MagiCloud Connect", key, "{\"UserCode\":\"KH1\"}");
            Assert.Equal("{\"UserCode\":\"KH1\"}", XDataUtils.GetXrecord(handle, "MagiCloud Connect", key));
            XDataUtils.SetXrecord(handle, "MagiCloud Connect", key, longValue);
            Assert.Equal(longValue, XDataUtils.GetXrecord(handle, "MagiCloud Connect", key));
            // A key that was never written reads back as null from the xrecord.
            Assert.Null(XDataUtils.GetXrecord(handle, "MagiCloud Connect", "OtherKey"));

            XDataUtils.SetXData(handle, "MagiCloud Connect", "Hood", longValue.Substring(0, 600));
            Assert.Equal(longValue.Substring(0, 600), XDataUtils.GetXData(handle, "MagiCloud Connect", "Hood"));
            XDataUtils.RemoveXData(handle, "MagiCloud Connect");
            // After RemoveXData the value reads back as an empty string, not null.
            Assert.Equal("", XDataUtils.GetXData(handle, "MagiCloud Connect", "Hood"));
            // Writing or removing XData on handle FFFFFF fails, and the exception reaches the
            // caller.
            Assert.ThrowsAny<System.Exception>(() => XDataUtils.SetXData("FFFFFF", "MagiCloud Connect", "Hood", "KH1"));
            Assert.ThrowsAny<System.Exception>(() => XDataUtils.RemoveXData("FFFFFF", "MagiCloud Connect"));
        }

        [Fact]
        public void TakeActiveSettingsPicksButtonWhosePartClassMatches()
        {
            AutoCADButton button = null;
            // The settings button whose part class matches ID 210 is handed back through ref; here
            // that is the eCableLadder button.
            Assert.True(MCUtils.TakeActiveSettings(MagiCloudConnectApp.Settings, new SelectionToolProductData { PartClassID = 210 }, ref button));
            Assert.Equal("eCableLadder", button.ClassName);
        }

        [Fact]
        public void LanguageComesFromBelviLixRegistryCode()
        {
            const string path = @"SOFTWARE\Welvidor Oy\BelviLix";
            // Expected language for each stored InterfaceLng value: the listed codes map to their
            // culture names, while other numbers and a non-numeric string fall back to en.
            var expected = new Dictionary<object, string> { { 1513, "de" }, { 1515, "fr" }, { 1528, "ru" }, { 1539, "zh-CN" }, { 1512, "en" }, { 1514, "en" }, { 1999, "en" }, { "x", "en" } };
            try
            {
                // With no value written yet, the language is en.
                Assert.Equal("en", MCUtils.GetBelviLixLanguage());
                foreach (var code in expected)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
                        key.SetValue("InterfaceLng", code.Key);
                    Assert.Equal(code.Value, MCUtils.GetBelviLixLanguage());
                }
            }
            finally
            {
                // Deletes the whole parent key tree; false keeps the call from throwing when the
                // tree does not exist.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Welvidor Oy", false);
            }
        }
    }
}
