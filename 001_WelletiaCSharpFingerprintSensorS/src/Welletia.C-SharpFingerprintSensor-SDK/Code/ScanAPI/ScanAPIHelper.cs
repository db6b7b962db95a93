/*
 * Wraps a native fingerprint scanner API in a managed Device class, together with the enums,
 * structs and exception it exchanges with callers. A Device holds one native handle: Open obtains
 * it, the option setters, finger check and diode control require it, and Close or Dispose releases
 * it. Failing native calls are turned into a ScanAPIException carrying the native last-error code,
 * which the instance members also store for LastErrorCode. BaseInterface and
 * SetLoggingFacilityLevel are static and work without an open device.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Globalization;
using FTR;

namespace ScanAPIHelper
{
    /// <summary>
    /// Carries the native error code of a failed scanner call; the one-argument constructor leaves
    /// the base message at its default.
    /// </summary>
    public class ScanAPIException : Exception
    {
        protected int m_ErrorCode;
        public ScanAPIException(int errorCode, string message)
                        : base(message)
        {
            m_ErrorCode = errorCode;
        }
        public ScanAPIException(int errorCode)
        {
            m_ErrorCode = errorCode;
        }
        public int ErrorCode { get { return m_ErrorCode; } }
    }

    /// <summary>
    /// Bit flags, so outputs combine: for example to_file | timestamp is 0x5, passed to the native
    /// logger as one uint.
    /// </summary>
    [Flags]
    public enum LogMask
    {
        off = 0,
        to_file = 0x00000001,
        to_aux = 0x00000002,
        timestamp = 0x00000004,
    }
    public enum LogLevel
    {
        minimum = 0,
        optimal,
        full
    }
    public enum FTRSCAN_INTERFACE_STATUS
    {
        FTRSCAN_INTERFACE_STATUS_CONNECTED = 0x00,
        FTRSCAN_INTERFACE_STATUS_DISCONNECTED = 0x01
    };

    /// <summary>
    /// Member values go straight to the native diode call through a byte cast in SetDiodesStatus.
    /// </summary>
    public enum DiodesStatus : byte
    {
        turn_off = 0x00,
        turn_on_period = 0x01,
        turn_on_permanent = 0xFF
    }

    public struct DeviceInfo
    {
        public byte DeviceCompatibility;
        public System.Drawing.Size imageSize;

        /// <summary>
        /// Every field is zero here, including an imageSize of 0 by 0.
        /// </summary>
        public static readonly DeviceInfo Empty = new DeviceInfo { DeviceCompatibility = 0x00 };
    }

    public struct Version
    {
        public Int16 wMajorVersionHi;
        public Int16 wMajorVersionLo;
        public Int16 wMinorVersionHi;
        public Int16 wMinorVersionLo;

        public static readonly ScanAPIHelper.Version Empty = new ScanAPIHelper.Version { wMajorVersionHi = 0x00 };

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (wMajorVersionHi != -1)
            {
                sb.Append(wMajorVersionHi.ToString(CultureInfo.InvariantCulture.NumberFormat));
                if (wMajorVersionLo != -1)
                {
                    sb.Append(".");
                    sb.Append(wMajorVersionLo.ToString(CultureInfo.InvariantCulture.NumberFormat));
                    if (wMinorVersionHi != -1)
                    {
                        sb.Append(".");
                        sb.Append(wMinorVersionHi.ToString(CultureInfo.InvariantCulture.NumberFormat));
                        if (wMinorVersionLo != -1)
                        {
                            sb.Append(".");
                            sb.Append(wMinorVersionLo.ToString(CultureInfo.InvariantCulture.NumberFormat));
                        }
                    }
                }
            }
            return sb.ToString();
        }
    }

    public struct VersionInfo
    {
        public ScanAPIHelper.Version APIVersion;
        public ScanAPIHelper.Version HardwareVersion;
        public ScanAPIHelper.Version FirmwareVersion;

        /// <summary>
        /// Only APIVersion is named, but the other two versions are all zero by default as well.
        /// </summary>
        public static readonly VersionInfo Empty = new VersionInfo { APIVersion = Version.Empty };
    }


    public class Device : IDisposable
    {
        /// <summary>
        /// Each option is a separate bit. A setter passes its bit as the mask of the option to
        /// change, and either the same bit or zero as its new state.
        /// </summary>
        private const uint OptionDetectFakeFinger = 0x01;
        private const uint OptionFastFingerDetectMethod = 0x02;
        private const uint OptionReceiveLongImage = 0x04;

        /// <summary>
        /// Set only on the disposing path; once it is true, every member that calls CheckDispose
        /// throws ObjectDisposedException.
        /// </summary>
        protected bool m_bDispose;
        protected int m_LastErrorCode;
        /// <summary>
        /// Native device handle; zero means no device is open, which members check before their
        /// native calls.
        /// </summary>
        protected IntPtr m_hDevice;

        #region Constructor/Destructor/Dispose

        public Device()
        {
            m_bDispose = false;
            m_hDevice = IntPtr.Zero;
            m_LastErrorCode = 0;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Dispose(true) closes the handle and marks the object disposed, so a second Dispose
            // does nothing. Dispose(false) only closes the handle and leaves m_bDispose false, so
            // a later Open still runs.
            if (disposing)
            {
                devDispose();
            }
            else
            {
                devSufaceDispose();
            }
        }

        private void devDispose()
        {
            if (m_bDispose == false)
            {
                devSufaceDispose();

                m_bDispose = true;
                System.GC.SuppressFinalize(this);
            }
        }

        private void devSufaceDispose()
        {
            if (m_bDispose == false)
            {
                // The handle is zeroed right after closing, so a repeated call finds nothing to
                // close.
                if (m_hDevice != IntPtr.Zero)
                {
                    ScanAPI.ftrScanCloseDevice(m_hDevice);
                    m_hDevice = IntPtr.Zero;
                }
            }
        }

        protected void CheckDispose()
        {
            if (m_bDispose)
                throw new ObjectDisposedException(this.GetType().FullName);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region User methods
        public void Open(int interfaceNumber)
        {
            CheckDispose();
            // Open on an already open device throws; Close must come first.
            if (m_hDevice != IntPtr.Zero)
                throw new System.InvalidOperationException();

            // Checked before any native call, so a number outside 0..127 never reaches the scanner
            // API.
            if (interfaceNumber < 0 || interfaceNumber > 127)
                throw new System.ArgumentOutOfRangeException("interfaceNumber");

            m_LastErrorCode = 0;
            var hDevice = ScanAPI.ftrScanOpenDeviceOnInterface(interfaceNumber);
            // A zero handle means failure. The last error is stored and thrown, but m_hDevice
            // stays zero, so LastErrorCode would throw here and the code can only be read from the
            // exception's ErrorCode.
            if (IntPtr.Zero.Equals(hDevice))
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }

            // save handle
            m_hDevice = hDevice;
        }

        public void Open()
        {
            CheckDispose();
            if (m_hDevice != IntPtr.Zero)
                throw new System.InvalidOperationException();

            m_LastErrorCode = 0;
            var hDevice = ScanAPI.ftrScanOpenDevice();
            if (IntPtr.Zero.Equals(hDevice))
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }

            // save handle
            m_hDevice = hDevice;
        }

        public void Close()
        {
            CheckDispose();
            IntPtr hDevice = m_hDevice;
            if (hDevice == IntPtr.Zero)
                throw new System.InvalidOperationException();

            ScanAPI.ftrScanCloseDevice(hDevice);
            m_hDevice = IntPtr.Zero;
        }

        public bool DetectFakeFinger
        {
            set
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                // Only the fake-finger bit is changed: true sends 0x01 as the new state, false
                // sends 0.
                if (ScanAPI.ftrScanSetOptions(hDevice, OptionDetectFakeFinger,
                    value ? OptionDetectFakeFinger : 0) == 0)
                {
                    uint last_error_code = ScanAPI.GetLastError();
                    m_LastErrorCode = (int)last_error_code;
                    throw new ScanAPIException((int)last_error_code);
                }
            }
        }

        public bool FastFingerDetectMethod
        {
            set
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                if (ScanAPI.ftrScanSetOptions(hDevice, OptionFastFingerDetectMethod,
                    value ? OptionFastFingerDetectMethod : 0) == 0)
                {
                    uint last_error_code = ScanAPI.GetLastError();
                    m_LastErrorCode = (int)last_error_code;
                    throw new ScanAPIException((int)last_error_code);
                }
            }
        }

        public bool ReceiveLongImage
        {
            set
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                if (ScanAPI.ftrScanSetOptions(hDevice, OptionReceiveLongImage,
                    value ? OptionReceiveLongImage : 0) == 0)
                {
                    uint last_error_code = ScanAPI.GetLastError();
                    m_LastErrorCode = (int)last_error_code;
                    throw new ScanAPIException((int)last_error_code);
                }
            }
        }

        public bool IsFingerPresent
        {
            get
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                // A zero result returns false whether the device reported no finger or the call
                // failed; the stored error code is the only way to tell these apart.
                if (ScanAPI.ftrScanIsFingerPresent(hDevice, 0) == 0)
                    m_LastErrorCode = (int)ScanAPI.GetLastError();
                else
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Readable only while a device is open; each instance call to the scanner resets it to
        /// zero first.
        /// </summary>
        public int LastErrorCode { get { CheckDispose(); if (m_hDevice == IntPtr.Zero) throw new System.InvalidOperationException(); return m_LastErrorCode; } }

        public void SetDiodesStatus(DiodesStatus green, DiodesStatus red)
        {
            CheckDispose();
            IntPtr hDevice = m_hDevice;
            if (hDevice == IntPtr.Zero)
                throw new System.InvalidOperationException();

            m_LastErrorCode = 0;
            // Each colour is set on its own: for example green turn_on_permanent with red turn_off
            // sends 0xFF and 0x00.
            if (ScanAPI.ftrScanSetDiodesStatus(hDevice, (byte)green, (byte)red) == 0)
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }
        }

        /// <summary>
        /// Static and aimed at the native library as a whole, so it needs no open device and never
        /// touches m_LastErrorCode.
        /// </summary>
        static public int BaseInterface
        {
            get
            { return ScanAPI.ftrGetBaseInterfaceNumber(); }
            set
            {
                // Uses the same 0..127 range as Open(int); a failed native set is thrown with the
                // native last error.
                if (value < 0 || value > 127)
                    throw new System.ArgumentOutOfRangeException("value");

                if (ScanAPI.ftrSetBaseInterface(value) == 0)
                    throw new ScanAPIException((int)ScanAPI.GetLastError());
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static public bool SetLoggingFacilityLevel(LogMask mask, LogLevel level, string fileName)
        {
            // The name is copied into an unmanaged ANSI buffer for the native call and freed after
            // it returns; a non-zero native result is reported as true.
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            int result = ScanAPI.ftrSetLoggingFacilityLevel((uint)mask, (uint)level, (sbyte*)fileNamePtr.ToPointer());
            Marshal.FreeHGlobal(fileNamePtr);
            return result != 0 ? true : false;
        }
        #endregion
    }

}
