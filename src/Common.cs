/*
 * Holds the constants and helpers for a wrapper that exchanges '|'-separated key=value strings.
 * GetParameterByKey pulls one value out of such a string. GetSlotNumber turns a slot name into a
 * number from 1 to MAX_SLOT_NUM. The keyword constants and the special-items table are used to
 * recognise and rename entries read from result and limit text files.
 */
using System;
using System.Collections.Generic;

namespace pDotWrapper
{
    class Common
    {
      
        /// <summary>
        /// Highest slot number GetSlotNumber accepts; slot numbers run from 1 to this value
        /// inclusive.
        /// </summary>
        public const int MAX_SLOT_NUM = 32;

        /// <summary>
        /// These two are lower case because the limit parser tests lower-cased keys against them.
        /// mColorGamut is also the suffix of gamut limit and verdict names, such as
        /// "center.colorgamut1".
        /// </summary>
        public const string mLimitsFlag = "passfailcriteria";
        public const string mColorGamut = "colorgamut";

        public const string mMeasurementSetup = "measurementsetup";

        //Result keywords
        public const string mSlotIndexFlag = "positionid";
        /// <summary>
        /// These are matched as case-insensitive regex patterns against parsed item names, so a
        /// name that only contains the text also counts.
        /// </summary>
        public const string mSNFlag = "SerialNumber";
        public const string mOpFlag = "Operator";

        //build resultgroup duringtestprocess
        public const string mBuildFlag = "HiRes";
        /// <summary>
        /// These are matched as regex patterns against item names. Among these items and an exact
        /// "config" item, the first one in file order that yields a value supplies the build data.
        /// </summary>
        public const string mBuildFlag2 = "SummaryCsvPath";
        public const string mBuildFlag3= "MeasurementDatabase";

        // configuration
        public const string mConfigFlag = "config";
      
        /// <summary>
        /// Splits on '|', then splits each piece on '='. Keys are compared trimmed and
        /// case-insensitively, and the loop never stops early, so the last match wins. Only the
        /// text between the first and second '=' is kept. Example: "FUNCTION=Start|SLOTNUM=2" with
        /// key "slotnum" gives "2"; a missing key gives "".
        /// </summary>
        public static string GetParameterByKey(string strParams,string key)
        {
            string result = "";
            string[] strParas = strParams.Split('|');

            if(strParas.Length==0)
            {
                return "";
            }
            foreach (string item in strParas)
            {
                string[] p = item.Split('=');
                if(p.Length> 1)
                {
                    if(p[0].Trim().ToUpper()==key.Trim().ToUpper())
                    {
                        result = p[1].Trim();
                    }
                    
                }
            }
            return result;
        }

        /// <summary>
        /// Skips the first four characters and parses the rest, so "slot7" gives 7. A name shorter
        /// than five characters, a non-numeric tail, or a number outside 1..32 (such as "slot33")
        /// throws.
        /// </summary>
        public static int GetSlotNumber(string strSlot)
        {
            try
            {
                int num = 0;
                if (strSlot.Length < 5)
                {
                    throw new Exception("Slot number parameter setting error!");
                }
                if(int.TryParse(strSlot.Substring(4, strSlot.Length-4), out num))// slot1
                {
                    if(num>0 && num<=MAX_SLOT_NUM)
                    {//the max num of slot MAX_SLOT_NUM
                        return num;
                    }
                    throw new Exception("Slot number not correct!");
                }
                throw new Exception("Slot number parser error!");
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// /////////////////////specialItemsMapping machining start/////////////////////////
        /// </summary>
        // create the dictionary object and initialize the key value pairs 
        public static Dictionary<string, string> mSpecialItemsMapping = new Dictionary<string, string>()
        {
            { "l (cd/m^2)","Luminance"},
            { "l min (cd/m^2)","Min_Luminance"},
            { "l max (cd/m^2)","Max_Luminance"},
            { "u (%)","Uniformity"},
            { "dy (%/cm)","dY"},
            { "dl*min (%/cm)","dLmin"},
            { "dl*max (%/cm)","dLmax"},
            { "demax (%/cm)","dEmax"},
            { "dl_1 (%/cm)","dL_1"}

        };


        /// <summary>
        /// /////////////////////specialItemsMapping machining finish/////////////////////////
        /// </summary>

    }
}
