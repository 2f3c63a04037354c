/*
 * Wraps native calls from plotting libraries, the CAD host executable and Windows system DLLs
 * behind the IDllImportHandle interface, so the rest of the plugin can call them through an
 * instance. Most wrappers forward their arguments and return the native result unchanged;
 * Addcustompaper also chooses which plotting library export to call from the configured CAD
 * version.
 */
using EplotPlugin_Cad_Core;
using EplotPlugin_Cad_Core.Design;
using EplotPlugin_Cad_Core.Interface;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CadTableExport
{
    public class NativeCadInterop : IDllImportHandle
    {
        /// <summary>
        /// Both paper imports take a device name, a media name, plot width and height, four margins
        /// and a units code, and CharSet.Unicode sends the names as UTF-16 strings.
        /// </summary>
        [DllImport("gplt.dll", EntryPoint = "AddCustomPaper", CharSet = CharSet.Unicode)]
        public static extern int AddCustomPaper(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units);
        [DllImport("gplot.dll", EntryPoint = "AddCustomPaper23", CharSet = CharSet.Unicode)]
        public static extern int AddCustomPaper23(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units);

        public int Addcustompaper(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units)
        {
            // CadVersion is parsed as an integer on every call, so a non-numeric value throws
            // FormatException; a value of 24 goes to AddCustomPaper in gplt.dll, while 25 or
            // higher goes to AddCustomPaper23 in gplot.dll.
            if (int.Parse(Singleton<Config>.Instance.CadVersion) < 25)
                return AddCustomPaper(sDeviceName, sMediaName, dbPlotWidth, dbPlotHeight, dbTopMargin, dbBottomMargin, dbLeftMargin, dbRightMargin, Units);
            return AddCustomPaper23(sDeviceName, sMediaName, dbPlotWidth, dbPlotHeight, dbTopMargin, dbBottomMargin, dbLeftMargin, dbRightMargin, Units);
        }

        /// <summary>
        /// Always calls the gplot.dll export, with no version check.
        /// </summary>
        public int Addcustompaper23(string sDeviceName, string sMediaName, double dbPlotWidth, double dbPlotHeight, double dbTopMargin, double dbBottomMargin, double dbLeftMargin, double dbRightMargin, int Units)
        {

            return AddCustomPaper23(sDeviceName, sMediaName, dbPlotWidth, dbPlotHeight, dbTopMargin, dbBottomMargin, dbLeftMargin, dbRightMargin, Units);
        }

        /// <summary>
        /// Declared with the Cdecl calling convention; the double arrays are pinned and passed by
        /// pointer, so values the native code writes into pResult are visible to the caller after
        /// the call.
        /// </summary>
        [DllImport(@"gced.dll", EntryPoint = "gcedTrans", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GcedTrans(double[] ptFrom, IntPtr fromPt, IntPtr toPt, int desc, double[] pResult);

        public int CedTrans(double[] ptFrom, IntPtr fromPt, IntPtr toPt, int desc, double[] pResult)
        {
            return GcedTrans(ptFrom, fromPt, toPt, desc, pResult);
        }

        [DllImport("User32.dll", EntryPoint = "SetFocus")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// SetFocus returns the handle of the window that previously had keyboard focus, or zero on
        /// failure.
        /// </summary>
        public IntPtr Setfocus(IntPtr hWnd)
        {
            return SetFocus(hWnd);

        }

        /// <summary>
        /// Returns whether the Windows Internet API reports a connection, with description flags
        /// written to lpdwFlags and dwReserved passed through.
        /// </summary>
        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        public static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        public bool Internetgetconnectedstate(out int lpdwFlags, int dwReserved)
        {
            return InternetGetConnectedState(out lpdwFlags, dwReserved);

        }

        /// <summary>
        /// The kernel32 INI functions are declared without a CharSet, so their strings use the
        /// default ANSI marshaling.
        /// </summary>
        [DllImport("kernel32")]
        private extern static long WritePrivateProfileString(string section,
        string key, string val, string filePath);

        /// <summary>
        /// The two profile wrappers are explicit interface implementations, reachable only through
        /// an IDllImportHandle reference, not through a NativeCadInterop variable.
        /// </summary>
        long IDllImportHandle.Writeprivateprofilestring(string section, string key, string val, string filePath)
        {
            return WritePrivateProfileString(section, key, val, filePath);
        }


        [DllImport("kernel32")]
        private extern static int GetPrivateProfileString(string section,
        string key, string def, StringBuilder retVal,
        int size, string filePath);

        /// <summary>
        /// GetPrivateProfileString copies at most size characters into retVal, uses def when the
        /// key is absent, and returns the number of characters copied.
        /// </summary>
        int IDllImportHandle.Getprivateprofilestring(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            return GetPrivateProfileString(section, key, def, retVal, size, filePath);
        }

        /// <summary>
        /// 设置 CAD 目录（相当于 AutoCAD 的 acedSetEnv）
        /// </summary>
        [DllImport(@"ZWCAD.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int zcedSetEnv(string mPath, string fPath);

        /// <summary>
        /// 获取 CAD 目录（相当于 AutoCAD 的 acedGetEnv）
        /// </summary>
        [DllImport(@"ZWCAD.exe", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern int zcedGetEnv(string varName, StringBuilder retPath);

        /// <summary>
        /// Both environment functions are exported by the CAD host executable itself, so they
        /// resolve only when the code runs inside ZWCAD.exe.
        /// </summary>
        public int CadSetEnv(string mPath, string fPath)
        {
            return zcedSetEnv(mPath, fPath);
        }
        public int CadGetEnv(string varName, StringBuilder retPath)
        {
            return zcedGetEnv(varName, retPath);
        }

    }
}
