/*
 * Holds one process-wide settings provider, reached through GetInstance, which builds the instance
 * lazily on first use. View models are passed in through the Register methods. CommonInfo reads
 * through the registered ComplexVM, so it stays null until RegisterComplexVM has run.
 * AppVersionData stores a three-part version and orders versions field by field, major first,
 * through one comparer shared by every operator and by Equals.
 */
using InteractiveGameClientWPF.Feature;
using System;
using System.Collections.Generic;

namespace InteractiveGameClientWPF.Service
{
    public class AppSettingsProvider : IAppSettingsProvider
    {
        /// <summary>
        /// Lazy&lt;T&gt; with no factory calls the public parameterless constructor once, on the
        /// first read of Value; by default that creation is thread-safe.
        /// </summary>
        private static readonly Lazy<AppSettingsProvider> instance = new Lazy<AppSettingsProvider>();
        public static AppSettingsProvider GetInstance()
        {
            return instance.Value;
        }

        public ComplexVM ComplexVM { get; private set; }
        public CommonSettingsVM CommonSettings { get; private set; }
        public ICommonInfo CommonInfo
        {
            get
            {
                // Null until a ComplexVM has been registered.
                return ComplexVM?.SettingsVM;
            }
        }

        public void RegisterCommonSettingsVM(CommonSettingsVM vm)
        {
            CommonSettings = vm;
        }

        public void RegisterComplexVM(ComplexVM vm)
        {
            ComplexVM = vm;
        }


        /// <summary>
        /// Reports "2.27.0" through Version and ToString, and only this class can replace the
        /// object.
        /// </summary>
        public AppVersionData AppVersion { get; private set; } = new AppVersionData() { major = 2, minor = 27, patch = 0 };

        public class AppVersionData
        {
            public int major;
            public int minor;
            public int patch;

            public string Version
            {
                get
                {
                    return $"{major}.{minor}.{patch}";
                }
            }

            public AppVersionData()
            {
                
            }

            public AppVersionData(int major, int minor, int patch)
            {
                this.major = major;
                this.minor = minor;
                this.patch = patch;
            }

            public override bool Equals(object obj)
            {
                return (!(obj is AppVersionData d)) ? false : this == d;
            }

            public override int GetHashCode()
            {
                // The hash comes from the "major.minor.patch" string, so versions that compare
                // equal produce the same string and the same hash.
                return Version.GetHashCode();
            }

            private class DefaultCompare : System.Collections.IComparer
            {
                public int Compare(object inst1, object inst2)
                {
                    // A null operand sorts before any version. Because of this, null == null is true and null
                    // < v is true.
                    if (inst1 == null || inst2 == null)
                    {
                        return inst1 == inst2 ? 0 : (inst1 == null ? -1 : 1);
                    }

                    // The parameters are typed object, so this == is a reference check, not the
                    // overloaded AppVersionData operator, which keeps the comparer from calling
                    // itself.
                    if (inst1 == inst2)
                    {
                        return 0;
                    }

                    AppVersionData a = inst1 as AppVersionData;
                    AppVersionData b = inst2 as AppVersionData;

                    // Compares the fields numerically, one at a time: for 2.27.0 against 2.9.5 the
                    // majors are equal, then minor 27 > 9 gives 1, and the patch is never read.
                    if (a.major == b.major)
                    {
                        if (a.minor == b.minor)
                        {
                            if (a.patch == b.patch)
                            {
                                return 0;
                            }

                            return a.patch > b.patch ? 1 : -1;
                        } 

                        return a.minor > b.minor ? 1 : -1;
                    }

                    return a.major > b.major ? 1 : -1;
                }
            }

            public static System.Collections.IComparer DefaultAppCompare
            {
                get
                {
                    return new DefaultCompare();
                }
            }

            /// <summary>
            /// Goes through the comparer, so two nulls are equal and a null never equals a version.
            /// </summary>
            public static bool operator ==(AppVersionData a, AppVersionData b)
            {
                return DefaultAppCompare.Compare(a, b) == 0;
            }

            public static bool operator !=(AppVersionData a, AppVersionData b)
            {
                return !(a == b);
            }

            public static bool operator >(AppVersionData a, AppVersionData b)
            {
                // Compare returns only -1, 0 or 1, so testing for exactly 1 (or -1 below) gives a
                // strict comparison.
                return DefaultAppCompare.Compare(a, b) == 1;
            }

            public static bool operator <(AppVersionData a, AppVersionData b)
            {
                return DefaultAppCompare.Compare(a, b) == -1;
            }

            public static bool operator >=(AppVersionData a, AppVersionData b)
            {
                return DefaultAppCompare.Compare(a, b) >= 0;
            }

            public static bool operator <=(AppVersionData a, AppVersionData b)
            {
                return DefaultAppCompare.Compare(a, b) <= 0;
            }

            public override String ToString()
            {
                return Version;
            }
        }
    }

    
}
