/*
 * Drives pDotWrapper.AME_Function end to end the way a sequencer would, with a fresh temporary
 * LOGPATH folder for each test. Run performs the required order of calls: Start, then writing one
 * result file, then WaitForRunDone, and only after that do InitContext, Result, ResultAll and End
 * have parsed data to answer from. Each reply is a pipe-separated string that the tests match
 * exactly or by its prefix.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// pDotWrapper keeps its state in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace pDotWrapper.Tests
{
    /// <summary>
    /// Calls AME_Function as the sequencer does, on result files written into a LOGPATH of each
    /// test's own. Start acts once per process, so each test resets mInitialApp first.
    /// </summary>
    public class AmeFunctionTests : IDisposable
    {
        /// <summary>
        /// One slot's result file, shared by the Result, ResultAll and End tests; its White
        /// criteria give four u;v corners.
        /// </summary>
        const string Sample = "SerialNumber=SN123\nOperator=op1\n" +
            "HiRes=\\P1 SDP_#20181225.32_OSR_Sustaining 73001046-A010_C\\hires.bmp\n" +
            "Max.L (cd/m^2)=312.5\nMeasurementSetup=White\n" +
            "White.PassFailCriteria=colorgamut;0.18;0.44;0.22;0.44;0.22;0.48;0.18;0.48\n" +
            "White.u Avg1=0.20\nWhite.v Avg1=0.46\n";

        /// <summary>
        /// The trailing slash is required because file paths below are built as log + name and the
        /// LOGPATH value is passed exactly as written.
        /// </summary>
        readonly string log = Path.Combine(Path.GetTempPath(), "pdot-" + Guid.NewGuid().ToString("N")) + "/";
        readonly pDotWrapper wrapper = new pDotWrapper();

        public AmeFunctionTests()
        {
            // The field is private and static, so reflection sets it with a null target.
            typeof(pDotWrapper).GetField("mInitialApp", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Directory.CreateDirectory(log);
        }

        public void Dispose()
        {
            // The recursive delete also removes the Backup subfolder that Start and End create.
            Directory.Delete(log, true);
        }

        string Call(string paramsIn)
        {
            // LOGPATH always comes first, so any parameter that paramsIn adds follows it in the
            // same line.
            return wrapper.AME_Function("LOGPATH=" + log + "|" + paramsIn);
        }

        /// <summary>Start, then one result file for slot 0, then the WaitForRunDone reply.</summary>
        string Run(string fileText)
        {
            Assert.StartsWith("Result=PASS", Call("FUNCTION=Start|SLOTNUM=1"));
            // The file name is arbitrary but fixed, so the End test can look for it under Backup.
            File.WriteAllText(log + "r.txt", fileText);
            return Call("FUNCTION=WaitForRunDone|SLOTNUM=1");
        }

        [Fact]
        public void Start_moves_leftover_txt_files_to_Backup()
        {
            // Start is expected to fail when the parameter line also names a LOGPATH folder that
            // does not exist.
            Assert.StartsWith("Result=FAIL|Msg=pDotStart fail", Call("FUNCTION=Start|SLOTNUM=1|LOGPATH=" + log + "none/"));

            File.WriteAllText(log + "old.txt", "SerialNumber=OLD");
            Assert.StartsWith("Result=PASS|Msg=OK, dll version: ", Call("FUNCTION=Start|SLOTNUM=1"));
            Assert.True(File.Exists(log + "Backup/old.txt"));
            Assert.False(File.Exists(log + "old.txt"));
        }

        [Fact]
        public void WaitForRunDone_waits_for_one_file_per_slot_and_each_slot_reads_its_own()
        {
            // With SLOTNUM=2, WaitForRunDone is expected to keep returning WAIT until two files
            // exist, and positionid in each file selects the slot it fills.
            Assert.StartsWith("Result=PASS", Call("FUNCTION=Start|SLOTNUM=2|SLOTNAME=slot1"));
            File.WriteAllText(log + "a.txt", "positionid=1\nSerialNumber=A1\n");
            Assert.Equal("Result=WAIT|Msg=OK", Call("FUNCTION=WaitForRunDone|SLOTNUM=2|SLOTNAME=slot1"));
            File.WriteAllText(log + "b.txt", "positionid=2\nSerialNumber=B2\n");
            Assert.Equal("Result=PASS|Msg=OK", Call("FUNCTION=WaitForRunDone|SLOTNUM=2|SLOTNAME=slot1"));

            // A1's file has no Operator line, so that field is empty and leaves a double pipe
            // before Msg.
            Assert.Equal("Result=PASS|SN=A1||Msg=OK", Call("FUNCTION=InitContext|SLOTNUM=2|SLOTNAME=slot1"));
            // SLOTNAME picks the slot: slot2 reads B2 from the file with positionid=2, and slot3
            // has no results.
            Assert.Equal("Result=B2|Msg=OK", Call("FUNCTION=Result|SLOTNUM=2|SLOTNAME=slot2|ITEM=SerialNumber"));
            Assert.StartsWith("Result=FAIL|Msg=pDotInitContext fail, error:slot3 Results not Exist!",
                Call("FUNCTION=InitContext|SLOTNUM=2|SLOTNAME=slot3"));
            Assert.StartsWith("Result=|Msg=pDotResult fail", Call("FUNCTION=Result|SLOTNUM=2|SLOTNAME=slot3|ITEM=SerialNumber"));
        }

        /// <summary>
        /// Each path form yields build and buildConfg. When a fourth token follows the config, as
        /// in "Final 00206 73001046-A010 GW512-C.csv", buildConfg keeps both tokens and they are
        /// also given separately as buildConfgInfo and AssemblyState.
        /// </summary>
        [Theory]
        [InlineData(@"HiRes=\P1 SDP_#20181225.32_OSR_Sustaining 73001046-A010_C\hires.bmp",
            "build=SDP_#20181225.32_OSR_Sustaining|buildConfg=73001046-A010|")]
        [InlineData(@"SummaryCsvPath=C:\pDat\P1 00206 73001046-A010_C", "build=00206|buildConfg=73001046-A010|")]
        [InlineData(@"MeasurementDatabase=C:\pDat\Final 00206 73001046-A010 GW512-C.csv",
            "build=00206|buildConfg=73001046-A010 GW512-C|buildConfgInfo=73001046-A010|AssemblyState=GW512-C|")]
        [InlineData(@"MeasurementDatabase=C:\pDat\Final 00206 73001046-A010 EVT1.5.csv",
            "build=00206|buildConfg=73001046-A010 EVT1.5|buildConfgInfo=73001046-A010|AssemblyState=EVT1.5|")]
        public void InitContext_gives_SN_Operator_and_the_build_of_each_path_form(string buildLine, string build)
        {
            Assert.Equal("Result=PASS|Msg=OK", Run("SerialNumber=SN123\nOperator=op1\n" + buildLine + "\n"));
            Assert.Equal("Result=PASS|SN=SN123|Operator=op1|" + build + "|Msg=OK", Call("FUNCTION=InitContext|SLOTNUM=1"));
        }

        [Fact]
        public void Result_gives_the_value_of_ITEM()
        {
            Run(Sample);
            // ITEM Max.Luminance is expected to return the value of the file's "Max.L (cd/m^2)"
            // line.
            Assert.Equal("Result=312.5|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=Max.Luminance"));
            Assert.Equal("Result=PASS|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=White.colorgamut"));
            // An unknown ITEM still gets Msg=OK, with an empty value.
            Assert.Equal("Result=|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=NoSuchItem"));
        }

        [Fact]
        public void Gamut_verdict_follows_the_four_corners_in_either_pair_order()
        {
            Run("MeasurementSetup=Red\nRed.v Avg1=0.52\nRed.u Avg1=0.62\n" +
                "MeasurementSetup=Green\nGreen.u Avg1=0.40\nGreen.v Avg1=0.56\n" +
                "MeasurementSetup=Blue\nBlue.u Avg1=0.17\nBlue.v Avg1=0.08\n" +
                "Red.colorgamut=0.60;0.50;0.64;0.50;0.64;0.54;0.60;0.54\n" +
                "Green.colorgamut=0.10;0.50;0.14;0.50;0.14;0.60;0.10;0.60\n" +
                "Blue.colorgamut=0.15;0.05;0.20;0.05;0.20;0.10;0.15;0.10\n");
            // Red lists v before u, and its point (0.62, 0.52) lies inside u 0.60–0.64 and v
            // 0.50–0.54, so it passes. Green's u of 0.40 lies outside 0.10–0.14, so it fails.
            Assert.Equal("Result=PASS|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=Red.colorgamut"));
            Assert.Equal("Result=FAIL|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=Green.colorgamut"));
            Assert.Equal("Result=PASS|Msg=OK", Call("FUNCTION=Result|SLOTNUM=1|ITEM=Blue.colorgamut"));

            // A second pair in the same setup is paired on its own, not with the first pair's value.
            Run("MeasurementSetup=Red\nRed.u Avg1=0.62\nRed.v Avg1=0.52\nRed.u Avg2=0.10\nRed.v Avg2=0.52\n" +
                "Red.colorgamut=0.60;0.50;0.64;0.50;0.64;0.54;0.60;0.54\n");
            // The Avg2 pair (0.10, 0.52) lies outside Red's u range, so the verdict is FAIL even
            // though the Avg1 pair lies inside.
            Assert.Contains("|Red.u_Avg2=0.10|Red.colorgamut=FAIL|", Call("FUNCTION=ResultAll|SLOTNUM=1"));

            // Criteria with six numbers, three corners, are expected to make WaitForRunDone fail.
            Assert.StartsWith("Result=FAIL|Msg=pDotWaitForTestDone fail",
                Run("Red.u Avg1=0.62\nRed.v Avg1=0.52\nRed.colorgamut=0.60;0.50;0.64;0.50;0.64;0.54\n"));
        }

        [Fact]
        public void ResultAll_gives_every_name_and_value()
        {
            Run(Sample);
            // Spaces in names become underscores, and colorgamut gets its verdict. The limits come
            // from the corner list: v lower [0.44;0.44] and upper [0.48;0.48] are the v values of
            // corners one–two and three–four. The u limits [0.18;0.22] and [0.22;0.18] come from
            // the same corners, under lowercase keys.
            Assert.Equal("Result=PASS|SerialNumber=SN123|Operator=op1|" +
                "HiRes=\\P1 SDP_#20181225.32_OSR_Sustaining 73001046-A010_C\\hires.bmp|" +
                "Max.Luminance=312.5|MeasurementSetup=White|" +
                "White.PassFailCriteria=colorgamut;0.18;0.44;0.22;0.44;0.22;0.48;0.18;0.48|" +
                "White.u_Avg1=0.20|White.colorgamut=PASS|" +
                "White.v_Avg1.lowerlimit=[0.44;0.44]|White.v_Avg1.upperlimit=[0.48;0.48]|" +
                "white.u_avg1.lowerlimit=[0.18;0.22]|white.u_avg1.upperlimit=[0.22;0.18]|" +
                "White.v_Avg1=0.46||Msg=OK", Call("FUNCTION=ResultAll|SLOTNUM=1"));
        }

        [Fact]
        public void End_moves_the_parsed_files_to_Backup()
        {
            Run(Sample);
            // End is expected to move the parsed r.txt into Backup, as Start does with files left
            // over from before.
            Assert.Equal("Result=PASS|Msg=OK", Call("FUNCTION=End|SLOTNUM=1"));
            Assert.True(File.Exists(log + "Backup/r.txt"));
            Assert.False(File.Exists(log + "r.txt"));
        }

        [Fact]
        public void Unknown_FUNCTION_or_missing_SLOTNUM_fails()
        {
            Assert.StartsWith("Result=FAIL|Msg=Function parameter invalid!", Call("FUNCTION=Jump|SLOTNUM=1"));
            // Without SLOTNUM only the FAIL prefix is checked, not the message.
            Assert.StartsWith("Result=FAIL|", Call("FUNCTION=Start"));
        }
    }
}
