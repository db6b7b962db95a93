/*
 * Defines the values exchanged with the scanner wrapper: logging flags and levels, interface and
 * diode states, device and version records, and the exception that reports native error codes.
 */
using System;
using System.Text;
using System.Globalization;
using FTR;

namespace ScanAPIHelper
{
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
    /// Backed by byte, so each member casts directly to the byte that the native diode call takes.
    /// </summary>
    public enum DiodesStatus:byte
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
        /// All fields default to zero, so this describes compatibility 0 and a 0 by 0 image.
        /// </summary>
        static public readonly DeviceInfo Empty = new DeviceInfo {DeviceCompatibility = 0x00};
    }

    public struct Version
    {
        public Int16 wMajorVersionHi;
        public Int16 wMajorVersionLo;
        public Int16 wMinorVersionHi;
        public Int16 wMinorVersionLo;

        static public readonly Version Empty = new Version { wMajorVersionHi = 0x00 };

        /// <summary>
        /// A part is printed only if it and every part before it differ from -1. For example 3, 1,
        /// 4, -1 gives "3.1.4" and 3, -1, 4, 1 gives "3".
        /// </summary>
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
        public Version APIVersion;
        public Version HardwareVersion;
        public Version FirmwareVersion;

        /// <summary>
        /// The other two versions are not named but are zero as well, as is every Version field.
        /// </summary>
        static public readonly VersionInfo Empty = new VersionInfo { APIVersion = Version.Empty };
    }

    public class ScanAPIException : Exception
    {
        protected int m_ErrorCode;
        public ScanAPIException(int errorCode, string message)
                        : base(message)
        {
            m_ErrorCode = errorCode;
        }
        /// <summary>
        /// Keeps the native code without message text, so the base Exception default message
        /// applies.
        /// </summary>
        public ScanAPIException(int errorCode)
        {
            m_ErrorCode = errorCode;
        }
        public int ErrorCode { get { return m_ErrorCode; } }
    }
}
