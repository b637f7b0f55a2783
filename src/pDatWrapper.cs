/*
 * Drives a measurement run through one text command interface. AME_Function reads FUNCTION and the
 * slot keys from a '|'-separated key=value string and dispatches to start, wait, context, result
 * and end steps. Start records the expected file count and the log folder once per process, then
 * archives old .txt files. WaitForRunDone is polled until enough result files exist; it then
 * parses each file's limits and results into a static table keyed "slotN". InitContext, Result and
 * ResultAll read the current slot's entry from that table, and End moves the parsed files to the
 * backup folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Reflection;
using System.Threading;

namespace pDotWrapper
{
    /// <summary>
    /// Records which command is running, so the catch block in AME_Function can choose the shape of
    /// the error reply.
    /// </summary>
    enum FunctionType { Start,InitContext,WaitForRunDone,Result,ResultAll,End,Invalid };

    /// <summary>
    /// One parsed result item: name is the normalized key and result is the value text as read.
    /// </summary>
    struct pDotResultInfo
    {
        public string name;
        public string result;
    };
    /// <summary>
    /// A 2-D point for the gamut test; x carries the u value and y carries the v value.
    /// </summary>
    struct Point
    {
        public double x;
        public double y;
    };

    /// <summary>
    /// One limit entry. For color gamut entries, lsl and usl hold a vertex's x and y instead of
    /// lower and upper bounds. Either field may be empty or unset when the source gave none.
    /// </summary>
    struct pDotLimitInfo
    {
        public string name;
        public string usl;
        public string lsl;
    };

    public class pDotWrapper
    {

        /// <summary>
        /// This flag is static, so the log setup in pDotStart runs once per process across all
        /// instances.
        /// </summary>
        private static bool mInitialApp = false;

        /// <summary>
        /// Holds the limits of the file being parsed, per instance. It is refilled for each file
        /// before that file's results are read.
        /// </summary>
        private List<pDotLimitInfo> mLimitsInfos = new List<pDotLimitInfo>();

        /// <summary>
        /// The log folder is polled for result .txt files; mLogBackupPath is the folder those files
        /// are moved into.
        /// </summary>
        private static string mLogPath = "";
        private static string mLogBackupPath = "";
        /// <summary>
        /// The number of result files WaitForRunDone waits for; it is set from SLOTNUM on the first
        /// successful start.
        /// </summary>
        private static int mSlotNumber = 1;
        /// <summary>
        /// The slot this instance serves, set on every AME_Function call; 0 addresses the "slot0"
        /// results.
        /// </summary>
        private int mSlotIndex;

        /// <summary>
        /// Parsed items per slot key such as "slot2". The table is shared by all instances and
        /// rebuilt by each completed WaitForRunDone.
        /// </summary>
        private static Dictionary<string, List<pDotResultInfo>> mResultSlots = new Dictionary<string, List<pDotResultInfo>>();
        /// <summary>
        /// Names of the files parsed by the last WaitForRunDone, which pDotEnd moves to the backup
        /// folder.
        /// </summary>
        private static List<string> mParsedFileList = new List<string>();

        /// <summary>
        /// The single entry point. It takes a '|'-separated key=value string with FUNCTION,
        /// SLOTNUM, SLOTNAME and command-specific keys, runs the command, and returns a reply of
        /// the form "Result=...|Msg=...". Exceptions are caught here and turned into a reply that
        /// carries the message, the assembly version and the raw input.
        /// </summary>
        public string AME_Function(string paramsIn)
        {
           string result;
            // cmd is set only inside the switch, after slot parsing, so a bad SLOTNUM or SLOTNAME
            // gives Result=FAIL even for a result command.
            FunctionType cmd= FunctionType.Invalid;
            try
            {

                string detailResult;
                 result="";
                string strSlot = Common.GetParameterByKey(paramsIn, "SLOTNAME");
                string function = Common.GetParameterByKey(paramsIn, "FUNCTION");
                // A SLOTNUM of 1 selects slot index 0, matching the "slot0" key used for files
                // without a positionid line. Any other count takes the index from SLOTNAME, such
                // as "slot3". A missing or non-numeric SLOTNUM makes int.Parse throw, and the
                // reply is FAIL.
                if(int.Parse(Common.GetParameterByKey(paramsIn, "SLOTNUM"))==1)
                {
                    this.mSlotIndex = 0;
                }
                else
                {
                    this.mSlotIndex = Common.GetSlotNumber(strSlot);
                }

                string funM = function.Trim().ToLower();
                switch (funM)
                {
                    case "start":
                        cmd = FunctionType.Start;
                        pDotStart(paramsIn);
                        // Start replies PASS with the assembly version whenever pDotStart does not
                        // throw, including later calls that do nothing.
                        result = "Result=PASS|Msg=OK, dll version: " + Assembly.GetExecutingAssembly().GetName().Version + ";";//begin to start task
                        break;
                    case "waitforrundone":
                        cmd = FunctionType.WaitForRunDone;
                        detailResult = pDotWaitForTestDone(paramsIn);
                        result = string.Format("Result={0}|Msg=OK", detailResult);//please wait, doing measurement now
                        break;
                    case "initcontext":
                        cmd = FunctionType.InitContext;
                        detailResult = pDotInitContext();
                        result = string.Format("Result={0}|Msg=OK", detailResult);//SN,Buildetc
                        break;
                    case "result":
                        cmd = FunctionType.Result;
                        string szItem = Common.GetParameterByKey(paramsIn, "ITEM");
                        detailResult = pDotResult(szItem.Trim());
                        result = string.Format("Result={0}|Msg=OK", detailResult);//result=detailresult
                        break;
                    case "resultall":
                        cmd = FunctionType.ResultAll;
                        string allResult = pDotResultAll();//all item paramsout
                        result = string.Format("Result={0}|Msg=OK", allResult);
                        break;
                    case "end":
                        cmd = FunctionType.End;
                        detailResult = pDotEnd(paramsIn);
                        result = string.Format("Result={0}|Msg=OK", detailResult); //please wait cleanup work down
                        break;
                    default:
                        cmd = FunctionType.Invalid;
                        throw new Exception("Function parameter invalid! Please check testplan.");
                }

            }
            catch (Exception e)
            {
                if (cmd == FunctionType.Result)//keep the returning,not write 'fail' in testplan,but record in log
                {
                    result = string.Format("Result=|Msg={0}|Append={1}", e.Message, "dll version: " + Assembly.GetExecutingAssembly().GetName().Version + " Params: " + paramsIn + "; ");
                }
                else
                {
                    result = string.Format("Result=FAIL|Msg={0}|Append={1}", e.Message, "dll version: " + Assembly.GetExecutingAssembly().GetName().Version + " Params: " + paramsIn + "; ");
                }

            }
            return result;

        }
        /// <summary>
        /// Moves each file named by the last WaitForRunDone from the log folder to the backup
        /// folder. It relies on a WaitForRunDone having parsed files first, since the names come
        /// only from mParsedFileList.
        /// </summary>
        private string pDotEnd(string paramsIn)
        {
            try
            {
                foreach (var item in mParsedFileList)
                {
                    // A same-named backup is deleted first, because File.Move throws when the
                    // target already exists.
                    if(File.Exists(mLogBackupPath + "\\" + item))
                    {
                        File.Delete(mLogBackupPath + "\\" + item);
                    }
                    File.Move( mLogPath + "\\" +item, mLogBackupPath + "\\" + item);
                }

                return "PASS";
            }
            catch (Exception e)
            {
                throw new Exception("pDotEnd fail, error:" + e.Message);
                
            }
        }
        /// <summary>
        /// The body runs once per process. mInitialApp becomes true only after every step succeeds,
        /// so a failed start is retried on the next start call, while later starts ignore their
        /// SLOTNUM and LOGPATH. It records how many result files to expect and where the log folder
        /// is, then moves the .txt files already there into the backup folder, so WaitForRunDone
        /// does not parse old results as new ones.
        /// </summary>
        private void pDotStart(string paramsIn)
        {
           
            try
            {
                if (mInitialApp==false)//initial log path and backup log path,erase all file in log dir
                {
                    int sltNum = 0;
                    if (int.TryParse(Common.GetParameterByKey(paramsIn, "SLOTNUM"), out sltNum))
                    {//online station result use
                        mSlotNumber = sltNum;
                    }
                    else
                    {
                        throw new Exception("Pdat start: slotNum pamameter is Invalid!");
                    }
                    mLogPath = Common.GetParameterByKey(paramsIn, "LOGPATH");
              
                    if(!Directory.Exists(mLogPath))
                    {
                        throw new Exception("Pdat start: log path not exist, please check the setting in test sequence!");
                    }
                    
                    // The suffix is appended to LOGPATH as written: "C:\log\" gives
                    // "C:\log\Backup\", while "C:\log" gives "C:\logBackup\".
                    mLogBackupPath = mLogPath + "Backup\\";

                    DirectoryInfo dir = new DirectoryInfo(mLogPath);

                    // Only .txt files are archived; other files stay in the log folder.
                    FileInfo[] files = dir.GetFiles("*.txt");

                    if (files.Length>0)
                    {
                        if (!Directory.Exists(mLogBackupPath))
                        {
                            Directory.CreateDirectory(mLogBackupPath);
                        }
                        foreach (var file in files)
                        {
                            // A same-named older backup is removed first, because File.Move throws
                            // if the target exists.
                            if (File.Exists(mLogBackupPath + file.Name))
                            {
                                File.Delete(mLogBackupPath + file.Name);
                            }
                            File.Move(file.FullName, mLogBackupPath + file.Name);
                        }
                    }
                   

                    mInitialApp = true;
                }
    
            }
            catch (Exception ex)
            {
                throw new Exception("pDotStart fail, error:"+ex.Message);
                
            }
            
        }
        /// <summary>
        /// Meant to be polled: it returns WAIT while the log folder holds fewer .txt files than
        /// mSlotNumber. Once enough exist, it pauses, lists the folder again (so files that arrived
        /// meanwhile are parsed too) and rebuilds the result table. For each file the limits are
        /// read before the results, because the gamut check in ParseResultFile reads mLimitsInfos,
        /// which parseLimitsFromSourceFile refills from that same file.
        /// </summary>
        private string pDotWaitForTestDone(string paramsIn)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(mLogPath);
                FileInfo[] files = dir.GetFiles("*.txt");
                // Every .txt file in the folder counts toward mSlotNumber, whatever its contents.
                if (files.Length < mSlotNumber)
                {
                    return "WAIT";
                }
                else
                {
                    // The 500 ms pause happens once, after the count is reached and before any
                    // file is opened.
                    Thread.Sleep(500);

                }
                if (!Directory.Exists(mLogBackupPath))
                {
                    Directory.CreateDirectory(mLogBackupPath);
                }
                // Both lists are cleared so that results and names from an earlier run are not
                // mixed into this one.
                mParsedFileList.Clear();
                mResultSlots.Clear();
                foreach (var file in dir.GetFiles("*.txt"))
                {
                    parseLimitsFromSourceFile(file.FullName);
                    ParseResultFile(file.FullName);

                    mParsedFileList.Add(file.Name);
                }
                return "PASS";
            }
            catch (Exception ex)
            {
                // On failure the table is emptied, so later InitContext, Result and ResultAll
                // calls throw instead of returning partial data. Names already collected stay in
                // mParsedFileList.
                mResultSlots.Clear();
                throw new Exception("pDotWaitForTestDone fail, error:" + ex.Message);
                
            }
            
        }
        /// <summary>
        /// Builds a '|'-separated list that starts with "PASS|" from the current slot's items. It
        /// adds SN and Operator pairs, plus one build/config set taken from the first item, in file
        /// order, that yields it. The reply then reads like
        /// "Result=PASS|SN=...|build=...|buildConfg=...||Msg=OK". The checks form an else-if chain,
        /// so an item matching the serial-number pattern is not examined as a build source.
        /// </summary>
        private string pDotInitContext()
        {
            try
            {
                string result = "PASS|";
                string strSlot = "slot" + mSlotIndex.ToString();
                // The slot key built from mSlotIndex must have been filled by the last
                // WaitForRunDone.
                if(!mResultSlots.Keys.Contains(strSlot))
                {
                    throw new Exception(strSlot + " Results not Exist!");
                }

                var results = mResultSlots[strSlot];
                bool bBuildFlag = false;
                foreach (var item in results)
                {
                    // Each matching item adds its own pair, so several matching names give
                    // repeated SN= or Operator= entries.
                    if (Regex.IsMatch(item.name, Common.mSNFlag, RegexOptions.IgnoreCase))
                    {
                        result += string.Format("SN={0}|", item.result);
                    }
                    else if (Regex.IsMatch(item.name, Common.mOpFlag, RegexOptions.IgnoreCase))
                    {
                        result += string.Format("Operator={0}|", item.result);
                    }
                    else if (item.name.ToLower().Trim() == Common.mConfigFlag)
                    {
                        // An item named exactly "config" (trimmed, any case) supplies only
                        // buildConfg, but it still blocks every later build source, so no build=
                        // pair appears when it comes first.
                        if (!bBuildFlag)
                        {
                            result += string.Format("buildConfg={0}|", item.result);
                            bBuildFlag = true;
                        }
                    }
                    else if (Regex.IsMatch(item.name, Common.mBuildFlag, RegexOptions.IgnoreCase) && !bBuildFlag)
                    {
                        // Takes the first '\'-separated segment of the value, then its
                        // space-separated words: words[1] is the build, and words[2] up to its
                        // last '_' is the config. Example: "\Run B12 CfgA_v2\img" loses its
                        // leading '\', keeps "Run B12 CfgA_v2", and gives build=B12 and
                        // buildConfg=CfgA. With fewer than three words nothing is added and the
                        // flag stays clear, so a later source can still supply the build.
                        string[] tmp;
                        // An empty value makes item.result[0] throw, which fails the whole call.
                        if (item.result[0]=='\\')
                        {
                            tmp = item.result.Substring(1).Split('\\');
                        }
                        else
                        {
                            tmp = item.result.Split('\\');
                        }
                        if (tmp.Length>0)
                        {
                            //build = SDP_#20181225.32_OSR_Sustaining
                            //buildConfg = 73001046-A010 C
                            string[] words = tmp[0].Split(' ');
                            // Empty entries from repeated spaces are dropped, so word positions
                            // ignore extra spacing.
                            words = words.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                            if (words.Length > 2)
                            {
                                result += string.Format("build={0}|", words[1]);
                                int j = words[2].LastIndexOf("_");
                                string strConf;
                                // A '_' at position 0 keeps the whole word, because only j > 0
                                // cuts.
                                if (j > 0)
                                {
                                    strConf = words[2].Substring(0, j);
                                }
                                else
                                {
                                    strConf = words[2];
                                }
                                result += string.Format("buildConfg={0}|", strConf);
                                bBuildFlag = true;
                            }
                        }                        
                    }
                    else if (Regex.IsMatch(item.name, Common.mBuildFlag2, RegexOptions.IgnoreCase) && !bBuildFlag)
                    {
                        // Uses the last path segment, which is the file name with its extension.
                        // Example: "D:\out\Sum B7 Cfg_x.csv" gives build=B7 and buildConfg=Cfg,
                        // while "Sum B7 CfgA.csv" has no '_' in words[2], so the config keeps
                        // ".csv".
                        string[] tmp1 = item.result.Split('\\');
                        string tmp = tmp1[tmp1.Length-1];
                        if (tmp.Length > 0)
                        {
                            //build = SDP_#20181225.32_OSR_Sustaining
                            //buildConfg = 73001046-A010 C
                            string[] words = tmp.Split(' ');
                            words = words.Where(s => !string.IsNullOrEmpty(s)).ToArray();
                            if (words.Length > 2)
                            {
                                result += string.Format("build={0}|", words[1]);
                                int j = words[2].LastIndexOf("_");
                                string strConf;
                                if (j > 0)
                                {
                                    strConf = words[2].Substring(0, j);
                                }
                                else
                                {
                                    strConf = words[2];
                                }
                                result += string.Format("buildConfg={0}|", strConf);
                                bBuildFlag = true;
                            }
                        }
                    }
                    else if (Regex.IsMatch(item.name, Common.mBuildFlag3, RegexOptions.IgnoreCase) && !bBuildFlag)
                    {
                        //<MeasurementDatabase>C:\pDat\Final_Acceptance_C_ART4_GW83.csv</MeasurementDatabase>
                        string[] tmp1 = item.result.Split('\\');
                        // The last '\'-separated segment, which is the file name.
                        string tmp = tmp1[tmp1.Length-1];
                        // Cuts the extension at the last '.', so a dotted word such as "0.87" stays.
                        int tmpPos = tmp.LastIndexOf('.');
                        if(tmpPos>=0)
                        {
                            tmp = tmp.Substring(0, tmpPos);
                        }
                        if (tmp.Length > 0)
                        {
                            //build = SDP_00206
                            //buildConfg = 73001046-A010   GW512-C 0.87
                            string[] words = tmp.Split(' ');
                            words = words.Where(s => !string.IsNullOrEmpty(s)).ToArray();//remove null string
                            if (words.Length > 2)
                            {
                                result += string.Format("build={0}|", words[1]);// words[1]:00206
                                //buildConfg
                                if (words.Length>3)// 73001046-A010  GW512-C 0.87
                                {
                                    // With four or more words, words[2] and words[3] together form
                                    // buildConfg and are also reported separately; words after the
                                    // fourth are ignored. Example: "Fin B5 CfgA X1.csv" becomes
                                    // "Fin B5 CfgA X1", giving build=B5, buildConfg=CfgA X1,
                                    // buildConfgInfo=CfgA and AssemblyState=X1.
                                    result += string.Format("buildConfg={0}|",words[2].Trim()+" "+words[3].Trim());
                                    result += string.Format("buildConfgInfo={0}|AssemblyState={1}|", words[2].Trim(), words[3].Trim());
                                }
                                else// 73001046-A010
                                {
                                    result += string.Format("buildConfg={0}|", words[2].Trim());
                                }
                                
                                bBuildFlag = true;
                            }
                        }
                    }
                   
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("pDotInitContext fail, error:"+ex.Message);
                
            }
            
        }
        /// <summary>
        /// Returns the value of the first item, in file order, whose name matches itemName used as
        /// a case-insensitive regular expression. The pattern may match inside a longer name, and
        /// characters such as '.' keep their regex meaning. No match returns "", which gives
        /// "Result=|Msg=OK". A slot with no parsed results throws KeyNotFoundException, and its
        /// message is wrapped.
        /// </summary>
        private string pDotResult(string itemName) //itemName sample: MaxLv Pan slot0
        {
            try
            {
                string result = "";
                string strSlot = "slot" + mSlotIndex.ToString();
                var results = mResultSlots[strSlot];
                foreach (var item in results)
                {
                    if (Regex.IsMatch(item.name, itemName, RegexOptions.IgnoreCase))
                    {
                        result = item.result;
                        break;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {

                throw new Exception("pDotResult fail, error:"+ex.Message);
                
            }
            
        }
        /// <summary>
        /// Lists every parsed item of the current slot as name=value pairs in parse order after
        /// "PASS|". Duplicate names are kept as they are.
        /// </summary>
        private string pDotResultAll()
        {
            try
            {
                string result = "PASS|";
                string strSlot = "slot" + mSlotIndex.ToString();
                var results = mResultSlots[strSlot];
                foreach (var item in results)
                {
                    result += string.Format("{0}={1}|", item.name, item.result);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception("pDotResultAll fail, error:" + ex.Message);
                
            }
            

        }
        /// <summary>
        /// Looks up the lower-cased text in the mapping, whose keys are all lower case. So "L
        /// (cd/m^2)" returns true with ret = "Luminance"; on a miss, ret is set to "" and false is
        /// returned.
        /// </summary>
        private bool IsSpecialItems(string src, ref string ret)
        {
            try
            {
                if (Common.mSpecialItemsMapping.ContainsKey(src.ToLower()))
                {
                    ret = Common.mSpecialItemsMapping[src.ToLower()];
                    return true;
                }
                else
                {
                    ret = "";
                    return false;
                }
            }
            catch (Exception ex)
            {

                throw new Exception("IsSpecialItems fail, error:" + ex.Message);
                
            }
            
        }
        /// <summary>
        /// Reads one key=value text file line by line into an ordered item list, then stores the
        /// list in mResultSlots under "slot" plus the file's positionid value, or under "slot0" if
        /// there is none. Keys are renamed, and u/v average pairs are combined into a gamut verdict
        /// plus limit items. Two values carry between lines: strMetricCFG, the name from the last
        /// Metric...Name line, and strMetricResult, the first coordinate of a pending u/v pair. A
        /// line goes to the first branch whose test it passes.
        /// </summary>
        private string ParseResultFile(string path)
        {
            StreamReader sr = null;
            try
            {
                string slotIndex = "";
                List<pDotResultInfo> results = new List<pDotResultInfo>();

                sr = new StreamReader(path, Encoding.Default);
                String line;
                string strMetricCFG = "";
                string strMetricResult = "";
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines without '=' are skipped. Text after a second '=' is dropped, because
                    // only tmp[0] and tmp[1] are used.
                    string[] tmp = line.Split('=');
                   
                    if (tmp.Length >= 2)
                    {
                        // tmpLine joins the trimmed key and value, so the average and positionid
                        // patterns can look at both sides, including the '=' between them.
                        string tmpLine = tmp[0].Trim() + "=" + tmp[1].Trim();
                        pDotResultInfo info = new pDotResultInfo();
                        string[] tmp1 = tmp[0].Trim().Split('.');//tmp1=Max.l/cd
                        string specMapStr = "";//MaxCLS
                      
                        // For mapped unit items, the second dot segment selects the new name and
                        // the first segment is kept as written. Example: "Center.L (cd/m^2) = 350"
                        // becomes "Center.Luminance" = "350".
                        if(tmp1.Length>1 && IsSpecialItems(tmp1[1].Trim(),ref specMapStr))
                        {
                            strMetricCFG = "";
                            info.name = tmp1[0] + "." + specMapStr;
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }
                        else if (Regex.IsMatch(tmp[0].Trim(), "Metric.*?Version", RegexOptions.IgnoreCase))
                        {
                            // Version lines take their prefix from the last Metric...Name line;
                            // neither this branch nor the Result branch clears it. Example:
                            // "MetricName=Gamma" followed by "Metric1 Version=2" yields
                            // "Gamma.Version" = "2". Without a preceding name line, the item
                            // becomes ".Version".
                            info.name = Regex.Replace(tmp[0].Trim(), "Metric.*?Version", strMetricCFG + ".Version", RegexOptions.IgnoreCase).Replace(" ", "_");
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }
                        else if (Regex.IsMatch(tmp[0].Trim(), "Metric.*?Name", RegexOptions.IgnoreCase))
                        {
                            // Name lines are not stored as items. They only set the prefix for the
                            // following Version and Result lines until a branch clears it.
                            strMetricCFG = tmp[1].Trim();
                        }
                        else if (Regex.IsMatch(tmp[0].Trim(), "Metric.*?Result", RegexOptions.IgnoreCase))
                        {
                            
                            info.name = Regex.Replace(tmp[0].Trim(), "Metric.*?Result", strMetricCFG + ".Result", RegexOptions.IgnoreCase).Replace(" ", "_");
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }
                        else if (Regex.IsMatch(tmp[0].Trim(), Common.mMeasurementSetup, RegexOptions.IgnoreCase) || Regex.IsMatch(tmp[0].Trim(), "NinetyDeg.config", RegexOptions.IgnoreCase))
                        {
                            // Setup lines drop any pending u/v coordinate, so a pair cannot span a
                            // setup line.
                            strMetricResult = "";

                            info.name = tmp[0].Trim().Replace(" ", "_");
                            info.result = tmp[1].Trim();
                            results.Add(info);

                        }
                        else if (Regex.IsMatch(tmpLine, @"\bu.*?Avg\d", RegexOptions.IgnoreCase) || Regex.IsMatch(tmpLine, @"NinetyDeg.xAvg=", RegexOptions.IgnoreCase))
                        {
                            // This branch handles u averages (a word starting with u, followed
                            // later by "Avg" and a digit) and NinetyDeg x averages; it is tested
                            // before the v branch. The first line of a pair is stored plainly and
                            // kept in strMetricResult, and the next u or v line completes the
                            // pair. Whichever comes first, x is the u value and y is the v value,
                            // and the verdict is named with the first key segment plus
                            // ".colorgamut".
                            strMetricCFG = "";
                            if (strMetricResult.Length==0)
                            {
                                strMetricResult = tmp[1].Trim();
                                info.name = tmp[0].Trim().Replace(" ", "_");
                                info.result = tmp[1].Trim();
                                results.Add(info);
                            }
                            else
                            {
                                var limitsStr = "";
                                    Point p;
                                    // A value that double.Parse cannot read throws, and the whole
                                    // file fails.
                                    p.y = double.Parse(strMetricResult);
                                    p.x = double.Parse(tmp[1].Trim());
                                    info.name = tmp1[0] + "." + Common.mColorGamut;

                                if (Judge1PointInQuadrangle(info.name, p, ref limitsStr))//check colorgamut
                                {
                                    info.result = "PASS";
                                }
                                else
                                {
                                    info.result = "FAIL";
                                }
                                results.Add(info);
                                // limitsStr holds "x;y;" per vertex, so four vertices give eight
                                // fields plus a trailing empty one: x0,y0,x1,y1,x2,y2,x3,y3. The u
                                // item gets lower [x0;x1] and upper [x2;x3]. The v item, named by
                                // lower-casing the key and turning ".u " into ".v_", gets [y0;y1]
                                // and [y2;y3]. Example: "Center.u Avg1" gives
                                // "Center.u_Avg1.lowerlimit" and "center.v_avg1.lowerlimit". With
                                // no matching limits the string is empty, and no limit items are
                                // added.
                                string[] lims = limitsStr.Split(';');
                                if (lims.Length >= 8)
                                {
                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().Replace(' ', '_') + ".lowerlimit";
                                    info.result = "[" + lims[0] + ";" + lims[2] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().Replace(' ', '_') + ".upperlimit";
                                    info.result = "[" + lims[4] + ";" + lims[6] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().ToLower().Replace(".u ", ".v_") + ".lowerlimit";
                                    info.result = "[" + lims[1] + ";" + lims[3] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().ToLower().Replace(".u ", ".v_") + ".upperlimit";
                                    info.result = "[" + lims[5] + ";" + lims[7] + "]";
                                    results.Add(info);
                                }

                                // The second coordinate's own item goes last, after the verdict
                                // and the limits, and the pending value is cleared for the next
                                // pair.
                                info = new pDotResultInfo();
                                info.name = tmp[0].Trim().Replace(" ", "_");
                                info.result = tmp[1].Trim();
                                results.Add(info);
                                strMetricResult = "";

                            }


                        }
                        else if (Regex.IsMatch(tmpLine, @"v.*?Avg\d", RegexOptions.IgnoreCase) || Regex.IsMatch(tmpLine, @"NinetyDeg.yAvg=", RegexOptions.IgnoreCase))
                        {
                            strMetricCFG = "";
                            if (strMetricResult.Length == 0)
                            {
                                strMetricResult = tmp[1].Trim();
                                info.name = tmp[0].Trim().Replace(" ", "_");
                                info.result = tmp[1].Trim();
                                results.Add(info);
                            }
                            else
                            {
                                var limitsStr = "";
                                Point p;
                                // This mirrors the u branch: here the pending value is the u
                                // coordinate, so it becomes x.
                                p.y = double.Parse(tmp[1].Trim());
                                p.x = double.Parse(strMetricResult);
                                info.name= tmp1[0] + "." + Common.mColorGamut;

                                if (Judge1PointInQuadrangle(info.name,p, ref limitsStr))
                                {
                                    info.result = "PASS";
                                }
                                else
                                {
                                    info.result = "FAIL";
                                }
                                results.Add(info);

                                string[] lims = limitsStr.Split(';');
                                if (lims.Length >= 8)
                                {
                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().Replace(' ', '_') + ".lowerlimit";
                                    info.result = "[" + lims[1] + ";" + lims[3] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    info.name = tmp[0].Trim().Replace(' ', '_') + ".upperlimit";
                                    info.result = "[" + lims[5] + ";" + lims[7] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    // The u-side names come from the v key, lower-cased: NinetyDeg
                                    // keys swap "yavg" for "xavg", and other keys turn ".v " into
                                    // ".u_".
                                    if (Regex.IsMatch(tmpLine, @"NinetyDeg.yAvg=", RegexOptions.IgnoreCase))
                                    {
                                        info.name = tmp[0].Trim().ToLower().Replace("yavg", "xavg") + ".lowerlimit";
                                    }
                                    else
                                    {
                                        info.name = tmp[0].Trim().ToLower().Replace(".v ", ".u_") + ".lowerlimit";

                                    }

                                    info.result = "[" + lims[0] + ";" + lims[2] + "]";
                                    results.Add(info);

                                    info = new pDotResultInfo();
                                    if (Regex.IsMatch(tmpLine, @"NinetyDeg.yAvg=", RegexOptions.IgnoreCase))
                                    {
                                        info.name = tmp[0].Trim().ToLower().Replace("yavg", "xavg") + ".upperlimit";
                                    }
                                    else
                                    {
                                        info.name = tmp[0].Trim().ToLower().Replace(".v ", ".u_") + ".upperlimit";

                                    }

                                    info.result = "[" + lims[4] + ";" + lims[6] + "]";
                                    results.Add(info);
                                }


                                info = new pDotResultInfo();
                                info.name = tmp[0].Trim().Replace(" ", "_");
                                info.result = tmp[1].Trim();
                                results.Add(info);
                                strMetricResult = "";
                            }


                        }
                        else if (tmp1.Length>1 && tmp1[1].Trim().ToLower()=="lv")
                        {
                            // A second dot segment of "lv" (any case) is renamed to the first
                            // segment plus ".luminance", with spaces turned into '_'. A segment of
                            // "u" below is handled the same way, giving ".uniformity".
                            strMetricCFG = "";
                            info.name = tmp1[0].Replace(" ", "_")+".luminance";
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }
                        else if (tmp1.Length > 1 && tmp1[1].Trim().ToLower() == "u")
                        {
                            strMetricCFG = "";
                            info.name = tmp1[0].Replace(" ", "_")+ ".uniformity";
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }
                        else if (Regex.IsMatch(tmpLine, Common.mSlotIndexFlag, RegexOptions.IgnoreCase))
                        {
                            strMetricCFG = "";
                            // The positionid value selects the slot key: "PositionID=3" gives
                            // "slot3", the same form InitContext and Result build from mSlotIndex.
                            // The line itself is not stored as an item.
                            slotIndex = "slot" + tmp[1].Trim();
                        }
                        else
                        {
                            // Any other line is stored with the spaces in its key turned into '_'.
                            strMetricCFG = "";
                            info.name = tmp[0].Trim().Replace(" ", "_");
                            info.result = tmp[1].Trim();
                            results.Add(info);
                        }

                    }
                }


                // A later file with the same slot key replaces the earlier list rather than
                // merging with it.
                if (slotIndex.Length == 0)
                {
                    mResultSlots["slot0"] = results;  //added for fatp station
                }
                else
                {
                    mResultSlots[slotIndex] = results;  //added for online station
                }
                return "PASS";
            }
            catch (Exception ex)
            {
                throw new Exception("ParseResultFile fail, error:"+ex.Message);
                
            }
            finally
            {
                if (sr != null)
                {
                    sr.Close();
                }
            }
            
        }
        /// <summary>
        /// Collects every limit whose name matches name as a case-insensitive regex, reading lsl as
        /// x and usl as y. It reports whether p lies in the quadrilateral formed by the first four
        /// points, and returns all matched pairs in strLimits as "x;y;" per vertex. No matching
        /// limit counts as inside, and one to three points throw. Points past the fourth are
        /// ignored by the test but still appear in strLimits.
        /// </summary>
        private bool Judge1PointInQuadrangle(string name, Point p, ref string strLimits)//limits seq: min max
        {
            try
            {
                List<Point> pts = new List<Point>();
                strLimits = "";
                foreach (var item in mLimitsInfos)
                {
                    if (Regex.IsMatch(item.name, name, RegexOptions.IgnoreCase))
                    {
                        Point tmp;
                        tmp.x = double.Parse(item.lsl);
                        tmp.y = double.Parse(item.usl);
                        pts.Add(tmp);

                        strLimits = strLimits + item.lsl+";" + item.usl + ";";
                    }
                }
                if (pts.Count == 0)
                {
                    return true;
                }

                if (pts.Count <= 3)
                {
                    throw new Exception("The Limit points of Color Gamut != 4!!!");
                }

                // Area test: for a convex shape listed in boundary order, the area s (split along
                // diagonal 0-2) equals the sum of the four triangles that p forms with the edges
                // only when p is inside or on an edge. Example: the unit square
                // (0,0),(1,0),(1,1),(0,1) gives s = 1. p = (0.5,0.5) gives four 0.25 triangles,
                // sum 1, so it is inside; p = (2,0.5) gives 0.25+0.5+0.25+1 = 2, so it is outside.
                var s = TriangleArea(pts[0], pts[1], pts[2]) + TriangleArea(pts[0], pts[2], pts[3]);
                var s1 = TriangleArea(p, pts[0], pts[1]) + TriangleArea(p, pts[1], pts[2]) + TriangleArea(p, pts[2], pts[3]) + TriangleArea(p, pts[0], pts[3]);

                if (Math.Abs(s - s1) > 0.0001)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {

                throw ex;
            }
            

        }

        /// <summary>
        /// Euclidean distance between two points.
        /// </summary>
        private double GetDistanceBy2Points(Point a, Point b)
        {
            double h = Math.Abs(b.x - a.x);
            double w = Math.Abs(b.y - a.y);
            return Math.Sqrt(h * h + w * w);
        }

        /// <summary>
        /// Heron's formula from the three side lengths: a 3-4-5 triangle gives p = 6 and
        /// sqrt(6*3*2*1) = 6.
        /// </summary>
        private double TriangleArea(Point a, Point b, Point c)
        {//S=Sqrt[p(p-a)(p-b)(p-c)]
            double l1 = GetDistanceBy2Points(a, b);
            double l2 = GetDistanceBy2Points(a, c);
            double l3 = GetDistanceBy2Points(b, c);
            double p = (l1 + l2 + l3) / 2;
            return Math.Sqrt(p * (p - l1) * (p - l2) * (p - l3));

        }

        /// <summary>
        /// Looks up a name trimmed and case-insensitively, returning the index or -1. limitInfo is
        /// a struct copy, so callers write the changed value back through the index.
        /// </summary>
        private int findCurrentLimitItem(string testName, ref pDotLimitInfo limitInfo)//find in list
        {
            try
            {
                for (int i = 0; i < mLimitsInfos.Count; i++)
                {
                    if (mLimitsInfos[i].name.Trim().ToLower() == testName.Trim().ToLower())
                    {
                        limitInfo = mLimitsInfos[i];
                        return i;
                    }
                }
                return -1;
            }
            catch (Exception ex)
            {

                throw new Exception("findCurrentLimitItem fail, error:" + ex.Message);
            }
            

        }

        /// <summary>
        /// Rebuilds mLimitsInfos from one file, the same file ParseResultFile then reads. Only
        /// lines with '=' and a '.' in the key count. They come in three forms: passfailcriteria
        /// lines with '/'-separated entries, colorgamut vertex lists, and key.min / key.max bounds
        /// merged into one entry. Bounds are kept as text; Judge1PointInQuadrangle parses the gamut
        /// ones later.
        /// </summary>
        private void parseLimitsFromSourceFile(string path)
        {
            try
            {
                // The list is cleared per file, so a file without gamut limits is treated as
                // passing rather than judged against the previous file's limits.
                mLimitsInfos.Clear();

                StreamReader sr = new StreamReader(path, Encoding.Default);
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] tmp = line.Split('=');
                    //sample: Red.x usl; Green.y usl;Blue.x usl;Blue.y usl;Red.x lls;Red.y lls;Green.x lls;Green.y lls;Blue.x lls;Blue.y lls  
                    //passfailcriteria minmax=Red.x; true; 0.64; 1; 0.64; 1.0001/gate1.x.min=0.037
                    if (tmp.Length >= 2 && tmp[0].IndexOf('.') >= 0)
                    {
                        // This form is checked before the colorgamut form, so a key containing
                        // both words takes this path. The lower-cased prefix before the first '.'
                        // names every entry on the line.
                        if (tmp[0].ToLower().Contains(Common.mLimitsFlag))
                        {
                            int m = tmp[0].IndexOf('.');
                            string name = tmp[0].Substring(0, m).Trim().ToLower();
                            string[] p1 = tmp[1].Split('/');
                            foreach (var p in p1)
                            {
                                pDotLimitInfo info = new pDotLimitInfo();
                                string[] p2 = p.Split(';');
                                //added for colorgamut, sample: passfailcriteria colorgamut=app2_sample_1;0.5000;app2_sample_1;0.5000;app2_sample_1;0.5020/

                                if(p2[0].Trim().ToLower()== Common.mColorGamut)
                                {
                                    // For a gamut entry, the fields after "colorgamut" pair up as
                                    // vertex x;y, numbered from 1. Example:
                                    // "colorgamut;0.1;0.2;0.3;0.4" under prefix "center" adds
                                    // "center.colorgamut1" (0.1, 0.2) and "center.colorgamut2"
                                    // (0.3, 0.4); an odd last field is ignored.
                                    for(int k=1;k<p2.Length;k++)
                                    {
                                        if(k%2==0)
                                        {
                                            info.name = name + "." + Common.mColorGamut+ (k/2).ToString();
                                            info.lsl = p2[k-1];
                                            info.usl = p2[k];
                                            mLimitsInfos.Add(info);
                                        }
                                    }
                                }
                                else
                                {
                                    // A field of "l" (any case) is stored under ".lv"; other
                                    // fields use their own lower-cased text.
                                    if(p2[0].Trim().ToLower()== "l")
                                    {
                                        info.name = name+".lv";
                                    }
                                    else
                                    {
                                        info.name = name + "." + p2[0].Trim().ToLower();
                                    }
                                    
                                    // Entries with fewer than three fields are dropped. Bounds are
                                    // set only when the two differ (case-insensitive), and an
                                    // upper bound of "0" is left unset. So "lv;100;0" gives lower
                                    // 100 with no upper, while "lv;5;5" is added with neither
                                    // bound.
                                    if (p2.Length >= 3)
                                    {
                                        if (p2[1].Trim().ToLower()!=p2[2].Trim().ToLower())
                                        {
                                            info.lsl = p2[1].Trim();
                                            if (p2[2].Trim()!="0")
                                            {
                                                info.usl = p2[2].Trim();
                                            }
                                            

                                        }
                                        mLimitsInfos.Add(info);
                                    }

                                }
                                
                            }
                        }
                        else if (tmp[0].ToLower().Contains(Common.mColorGamut))
                        {
                            // On a standalone gamut line, the value's ';'-separated fields pair up
                            // as vertex x;y, numbered from 0, under the first key segment kept in
                            // its original case. Example: "Center.ColorGamut=0.1;0.2;0.3;0.4" adds
                            // "Center.colorgamut0" and "Center.colorgamut1", and the pattern
                            // "Center.colorgamut" from ParseResultFile matches both.
                            string[] p1 = tmp[1].Trim().Split(';');
                            string[] name = tmp[0].Trim().Split('.');
                            for (int i = 0; i < p1.Length; i++)
                            {
                                if (i % 2 == 1)
                                {
                                    pDotLimitInfo info = new pDotLimitInfo();
                                    info.name = name[0] + "." + Common.mColorGamut + (i / 2).ToString();
                                    info.lsl = p1[i - 1];
                                    info.usl = p1[i];
                                    mLimitsInfos.Add(info);
                                }
                            }
                        }
                        else
                        {
                            string[] p = tmp[0].Trim().Split('.');
                            if (p.Length != 0)
                            {
                                pDotLimitInfo limitInfo = new pDotLimitInfo();
                                string res = p[p.Length - 1];//MIN or MAX
                                // A last dot segment of "min" or "max" sets lsl or usl on the
                                // entry named by everything before it. If no entry of that name
                                // exists yet, one is created with the other bound set to "".
                                // Example: "Center.Lv.Min=100" followed by "Center.Lv.Max=500"
                                // leaves one entry "Center.Lv" with 100 and 500. Other last
                                // segments are ignored.
                                if (res.Trim().ToLower() == "min")
                                {
                                    pDotLimitInfo foundLimitInfo = new pDotLimitInfo();
                                    string findName = tmp[0].Substring(0, tmp[0].LastIndexOf('.')).Trim();//Max.Y

                                    int findIndex = findCurrentLimitItem(findName, ref foundLimitInfo);
                                    if (findIndex == -1)
                                    {
                                        limitInfo.name = findName;
                                        limitInfo.lsl = tmp[1].Trim();
                                        limitInfo.usl = "";
                                        mLimitsInfos.Add(limitInfo);
                                    }
                                    else
                                    {
                                        foundLimitInfo.lsl = tmp[1].Trim();
                                        mLimitsInfos[findIndex] = foundLimitInfo;
                                    }
                                }
                                else if (res.Trim().ToLower() == "max")
                                {
                                    pDotLimitInfo foundLimitInfo = new pDotLimitInfo();
                                    string findName = tmp[0].Substring(0, tmp[0].LastIndexOf('.')).Trim();

                                    int findIndex = findCurrentLimitItem(findName, ref foundLimitInfo);
                                    if (findIndex == -1)
                                    {
                                        limitInfo.name = findName;
                                        limitInfo.usl = tmp[1].Trim();
                                        limitInfo.lsl = "";
                                        mLimitsInfos.Add(limitInfo);
                                    }
                                    else
                                    {
                                        foundLimitInfo.usl = tmp[1].Trim();

                                        mLimitsInfos[findIndex] = foundLimitInfo;
                                    }
                                }
                            }

                        }

                    }
                }
                sr.Close();
            }
            catch (Exception ex)
            {

                throw new Exception("parseLimitsFromSourceFile fail, error:" + ex.Message);
                
            }
            
        }

        
    }
}
