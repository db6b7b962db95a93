/*
 * Manages one native scanner handle: Open acquires it, the option setters, finger check and diode
 * control act on it, and Close or Dispose gives it back. The setters, diode control and finger
 * check first reject use after disposal or without an open handle and clear the stored error code.
 * When the native call fails they record the native last error, and all but the finger check then
 * throw it as a ScanAPIException. The static BaseInterface and SetLoggingFacilityLevel members
 * call the native library without a device.
 */
using System;
using System.Runtime.InteropServices;
using FTR;

namespace ScanAPIHelper
{
    public class Device : IDisposable
    {
        /// <summary>
        /// Option bits: a setter sends its bit as the mask of the option to change, and either the
        /// bit or zero as the new state.
        /// </summary>
        private const uint OptionDetectFakeFinger = 0x01;
        private const uint OptionFastFingerDetectMethod = 0x02;
        private const uint OptionReceiveLongImage = 0x04;

        /// <summary>
        /// Zero means closed: Open refuses to run unless it is zero, and the other device members
        /// refuse to run if it is.
        /// </summary>
        unsafe protected IntPtr m_hDevice;
        /// <summary>
        /// Becomes true only through Dispose(true); after that CheckDispose throws
        /// ObjectDisposedException.
        /// </summary>
        protected bool m_bDispose;
        protected int m_LastErrorCode;

        #region Constructor/Destructor/Dispose
        public Device()
        {
            m_bDispose = false;
            unsafe { m_hDevice = IntPtr.Zero; }
            m_LastErrorCode = 0;
        }

        unsafe private void devDispose()
        {
            if (m_bDispose == false)
            {
                devSufaceDispose();

                m_bDispose = true;
                System.GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Zeroing the handle after closing makes a repeat call a no-op.
        /// </summary>
        unsafe private void devSufaceDispose()
        {
            if (m_bDispose == false)
            {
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

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                devDispose();
            }
            else
            {
                devSufaceDispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion

        #region User methods
        unsafe public void Open(int interfaceNumber)
        {
            CheckDispose();
            if (m_hDevice != IntPtr.Zero)
                throw new System.InvalidOperationException();

            // Interface numbers outside 0..127 are rejected before the native open; for example
            // 128 throws ArgumentOutOfRangeException.
            if (interfaceNumber < 0 || interfaceNumber > 127)
                throw new System.ArgumentOutOfRangeException("interfaceNumber");
            
            m_LastErrorCode = 0;
            IntPtr hDevice = ScanAPI.ftrScanOpenDeviceOnInterface(interfaceNumber);
            // On failure the handle field keeps its zero value, so the error code comes from the
            // exception, since LastErrorCode throws without an open device.
            if (hDevice == IntPtr.Zero)
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }

            // save handle
            m_hDevice = hDevice;
        }

        unsafe public void Open()
        {
            CheckDispose();
            if (m_hDevice != IntPtr.Zero)
                throw new System.InvalidOperationException();

            m_LastErrorCode = 0;
            IntPtr hDevice = ScanAPI.ftrScanOpenDevice();
            if (hDevice == IntPtr.Zero)
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }

            // save handle
            m_hDevice = hDevice;
        }

        unsafe public void Close()
        {
            CheckDispose();
            IntPtr hDevice = m_hDevice;
            if (hDevice == IntPtr.Zero)
                throw new System.InvalidOperationException();

            // The field is zeroed after the native close so that a later Open can run.
            ScanAPI.ftrScanCloseDevice(hDevice);
            m_hDevice = IntPtr.Zero;
        }

        unsafe public bool DetectFakeFinger
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                // The mask 0x01 limits the change to this option: true sends 0x01 and false sends
                // 0.
                if (ScanAPI.ftrScanSetOptions(hDevice, OptionDetectFakeFinger,
                    value ? OptionDetectFakeFinger : 0) == 0)
                {
                    uint last_error_code = ScanAPI.GetLastError();
                    m_LastErrorCode = (int)last_error_code;
                    throw new ScanAPIException((int)last_error_code);
                }
            }
        }
        unsafe public bool FastFingerDetectMethod
        {
            [param: MarshalAs(UnmanagedType.U1)]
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

        unsafe public bool ReceiveLongImage
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                // Same pattern with bit 0x04: true sends 0x04 and false sends 0.
                if (ScanAPI.ftrScanSetOptions(hDevice, OptionReceiveLongImage,
                    value ? OptionReceiveLongImage : 0) == 0)
                {
                    uint last_error_code = ScanAPI.GetLastError();
                    m_LastErrorCode = (int)last_error_code;
                    throw new ScanAPIException((int)last_error_code);
                }
            }
        }

        unsafe public bool IsFingerPresent
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                CheckDispose();
                IntPtr hDevice = m_hDevice;
                if (hDevice == IntPtr.Zero)
                    throw new System.InvalidOperationException();

                m_LastErrorCode = 0;
                // A non-zero result returns true. A zero result stores the native last error and
                // returns false, so callers read LastErrorCode to learn why.
                if (ScanAPI.ftrScanIsFingerPresent(hDevice, 0) == 0)
                    m_LastErrorCode = (int)ScanAPI.GetLastError();
                else 
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Returns the code recorded by the most recent option, diode or finger call; throws when
        /// no device is open.
        /// </summary>
        public int LastErrorCode { get { CheckDispose(); if (m_hDevice == IntPtr.Zero) throw new System.InvalidOperationException(); return m_LastErrorCode; } }

        unsafe public void SetDiodesStatus(DiodesStatus green, DiodesStatus red)
        {
            CheckDispose();
            IntPtr hDevice = m_hDevice;
            if (hDevice == IntPtr.Zero)
                throw new System.InvalidOperationException();

            m_LastErrorCode = 0;
            // Enum values are sent as raw bytes, e.g. turn_on_period as 0x01 and turn_on_permanent
            // as 0xFF.
            if (ScanAPI.ftrScanSetDiodesStatus(hDevice, (byte)green, (byte)red) == 0)
            {
                uint last_error_code = ScanAPI.GetLastError();
                m_LastErrorCode = (int)last_error_code;
                throw new ScanAPIException((int)last_error_code);
            }
        }

        unsafe static public int BaseInterface
        {
            // Read from the native library on each access, with no error check and no tie to any
            // Device instance.
            get
            { return ScanAPI.ftrGetBaseInterfaceNumber(); }
            set
            {
                // The range 0..127 matches Open(int) and is checked before the native set.
                if (value < 0 || value > 127)
                    throw new System.ArgumentOutOfRangeException("value");
                
                if (ScanAPI.ftrSetBaseInterface(value) == 0)
                    throw new ScanAPIException((int)ScanAPI.GetLastError());
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        unsafe static public bool SetLoggingFacilityLevel(LogMask mask, LogLevel level, string fileName)
        {
            // The managed string is marshalled to an ANSI buffer for the native logger and freed
            // once the call returns; a non-zero native result becomes true.
            IntPtr fileNamePtr = Marshal.StringToHGlobalAnsi(fileName);
            bool result = ScanAPI.ftrSetLoggingFacilityLevel((uint)mask, (uint)level, 
                (sbyte*) fileNamePtr.ToPointer()) == 0 ? false : true;
            Marshal.FreeHGlobal(fileNamePtr); 
            return result;
        }
        #endregion
    }
}
