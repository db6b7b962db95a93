/*
 * Declares the native entry points of ftrScanAPI.dll used to work a fingerprint scanner. They open
 * and close a device handle, set scan options, test for a finger, drive the diodes and set the
 * base interface and logging. Every import sets SetLastError, so GetLastError can return the code
 * a failing call left behind.
 */
using System;
using System.Runtime.InteropServices;

namespace FTR
{
    internal static class ScanAPI
    {
        private const string DllName = "ftrScanAPI.dll";

        [DllImport(DllName, SetLastError = true)]
        public static extern IntPtr ftrScanOpenDevice();

        [DllImport(DllName, SetLastError = true)]
        public static extern IntPtr ftrScanOpenDeviceOnInterface(int nInterface);

        [DllImport(DllName, SetLastError = true)]
        public static extern void ftrScanCloseDevice(IntPtr ftrHandle);

        [DllImport(DllName, SetLastError = true)]
        public static extern int ftrScanSetOptions(IntPtr ftrHandle, uint dwMask, uint dwFlags);

        [DllImport(DllName, SetLastError = true)]
        public static extern int ftrScanIsFingerPresent(IntPtr ftrHandle, nint pFrameParameters);

        [DllImport(DllName, SetLastError = true)]
        public static extern int ftrScanSetDiodesStatus(IntPtr ftrHandle, byte byGreenDiodeStatus, byte byRedDiodeStatus);

        [DllImport(DllName, SetLastError = true)]
        public static extern int ftrGetBaseInterfaceNumber();

        [DllImport(DllName, SetLastError = true)]
        public static extern int ftrSetBaseInterface(int nBaseInterface);

        [DllImport(DllName, SetLastError = true)]
        unsafe public static extern int ftrSetLoggingFacilityLevel(uint dwLogMask, uint dwLogLevel, sbyte* szFileName);

        /// <summary>
        /// Read this right after the native call it explains, before any other P/Invoke call
        /// replaces the saved code.
        /// </summary>
        public static uint GetLastError()
        {
            return (uint)Marshal.GetLastWin32Error();
        }
    }
}
