/*
 * Wraps System.Version as a firmware version, with a shared Unknown value of 0.0.1 and an optional
 * fourth part. From normalizes a Version to three parts, while Parse keeps as many parts as the
 * text had. Equality and ordering go through Version.CompareTo, so "1.2" and "1.2.0" differ. The
 * upgrade and downgrade checks each exclude Unknown on one side.
 */
using System;
using System.Linq;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    public class FirmwareVersion : IEquatable<FirmwareVersion>
    {
        private readonly Version version;

        public FirmwareVersion(int major, int minor, int build)
            : this(new Version(major, minor, build))
        {
        }

        private FirmwareVersion(Version version)
        {
            this.version = version;
        }
        public static FirmwareVersion From(Version version)
        {
            return version is null 
                ? Unknown 
                : new FirmwareVersion(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        public static FirmwareVersion Parse(string input)
        {
            return Version.TryParse(input, out var output) ? new FirmwareVersion(output) : Unknown;
        }

        public int Major => Version.Major;
        public int Minor => Version.Minor;

        public int Patch => Version.Build;

        public Option<int> Build => Parts >= 4
                         ? Option.Some(Version.Revision)
                         : Option.None<int>();

        public int Parts => Version.Revision >= 0
                            ? 4
                            : 3;

        public Version Version => version;


        /// <summary>
        /// Must stay declared above Unknown, because static fields initialize in order. Otherwise
        /// From would see null and return the still-unset Unknown.
        /// </summary>
        private static readonly Version UnknownVersion = new Version(0, 0, 1);
        public static readonly FirmwareVersion Unknown = From(UnknownVersion);
        /// <summary>
        /// False when this version equals Unknown, so unknown firmware never counts as a downgrade.
        /// For example, 1.2.3 is a downgrade from 1.3.0.
        /// </summary>
        public bool IsDowngradeFrom(FirmwareVersion otherVersion)
        {
            return
                !(otherVersion is null) &&
                this != Unknown &&
                version.CompareTo(otherVersion.version) < 0;
        }

        /// <summary>
        /// Mirrors IsDowngradeFrom but excludes an Unknown baseline instead, so nothing counts as
        /// an upgrade from 0.0.1.
        /// </summary>
        public bool IsUpgradeFrom(FirmwareVersion otherVersion)
        {
            return
                !(otherVersion is null) &&
                otherVersion != Unknown &&
                version.CompareTo(otherVersion.version) > 0;
        }

        public bool IsUnknown => ReferenceEquals(this, Unknown) || version == UnknownVersion;

        public override bool Equals(object obj)
        {
            return Equals(obj as FirmwareVersion);
        }

        public override int GetHashCode()
        {
            return version.GetHashCode();
        }

        public bool Equals(FirmwareVersion other)
        {
            return
                !(other is null) && 
                version.CompareTo(other.version) == 0;
        }

        public static bool operator ==(FirmwareVersion a, FirmwareVersion b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(FirmwareVersion a, FirmwareVersion b)
        {
            return !(a == b);
        }

        public static bool operator <(FirmwareVersion a, FirmwareVersion b)
        {
            return a.Version.CompareTo(b.Version) < 0;
        }
        public static bool operator >(FirmwareVersion a, FirmwareVersion b)
        {
            return a.Version.CompareTo(b.Version) > 0;
        }

        public override string ToString()
        {
            return version.ToString();
        }
    }
}
