/*
 * Holds a three-part version number and orders versions field by field: major first, then minor,
 * then patch. Equals and every comparison operator go through the nested comparer, which handles
 * nulls before it reads any field. GetHashCode hashes the dotted string, so versions that compare
 * equal also hash alike.
 */
using System;
using System.Collections;

namespace InteractiveGameClientWPF.Feature
{
    public class AppVersion
    {
        public int major = 0;
        public int minor = 0;
        public int patch = 0;

        public string Version
        {
            get
            {
                // For example, major 1, minor 2 and patch 10 give "1.2.10".
                return $"{major}.{minor}.{patch}";
            }
        }

        public AppVersion() { }
        public AppVersion(int major, int minor, int patch)
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
        }

        public override bool Equals(object obj)
        {
            return obj is AppVersion appVersion && this == appVersion;
        }

        public override int GetHashCode()
        {
            // Two versions compare equal only when all three parts match, and then they produce
            // the same string, so this hash agrees with Equals.
            return Version.GetHashCode();
        }

        private class DefaultCompare : IComparer
        {
            public int Compare(object inst1, object inst2)
            {
                // A null sorts before any version, and two nulls compare equal, so null == null is
                // true.
                if (inst1 == null || inst2 == null)
                {
                    return inst1 == inst2 ? 0 : (inst1 == null ? -1 : 1);
                }
                // Both parameters are typed object here, so == is reference equality: when both
                // are the same instance, 0 is returned without reading any field.
                if (inst1 == inst2)
                {
                    return 0;
                }
                AppVersion i1 = (inst1 as AppVersion);
                AppVersion i2 = (inst2 as AppVersion);
                // Trace for 1.4.0 against 1.3.9: the majors are equal, the minors 4 and 3 differ,
                // and 4 <= 3 is false, so the result is 1 and the patch is never read.
                if (i1.major == i2.major)
                {
                    if (i1.minor == i2.minor)
                    {
                        if (i1.patch == i2.patch)
                        {
                            return 0;
                        }
                        else if (i1.patch <= i2.patch)
                        {
                            return -1;
                        }
                        return 1;
                    }
                    else if (i1.minor <= i2.minor)
                    {
                        return -1;
                    }
                    return 1;
                }
                else if (i1.major <= i2.major)
                {
                    return -1;
                }
                return 1;
            }
        }
        /// <summary>
        /// Each read creates a new comparer, and the comparer has no state, so any of these
        /// instances gives the same results.
        /// </summary>
        public static IComparer DefaultAppCompare
        {
            get
            {
                return new DefaultCompare();
            }
        }

        /// <summary>
        /// The comparer checks for null first, so a == null does not throw and is true only when a
        /// is null.
        /// </summary>
        public static bool operator ==(AppVersion a, AppVersion b)
        {
            return DefaultAppCompare.Compare(a, b) == 0;
        }

        public static bool operator !=(AppVersion a, AppVersion b)
        {
            return !(a == b);
        }

        public static bool operator >(AppVersion a, AppVersion b)
        {
            // Compare returns only -1, 0 or 1, so testing for == 1 here gives the same result as
            // testing for > 0.
            return DefaultAppCompare.Compare(a, b) == 1;
        }

        public static bool operator <(AppVersion a, AppVersion b)
        {
            return DefaultAppCompare.Compare(a, b) == -1;
        }

        public static bool operator >=(AppVersion a, AppVersion b)
        {
            return DefaultAppCompare.Compare(a, b) >= 0;
        }

        public static bool operator <=(AppVersion a, AppVersion b)
        {
            return DefaultAppCompare.Compare(a, b) <= 0;
        }

        public override string ToString()
        {
            return Version;
        }
    }
}
