/*
 * Turns the presence of marker files in the third-party tools folder into feature switches, and
 * reads one such file's text as custom metric data. The live properties touch the file system on
 * every read. The Cached ones take a single snapshot when the class is first initialized, so files
 * added or removed later change only the live values. Any failure while building a path or
 * checking a file is logged and treated as if the file were absent.
 */
using HelperIO;
using System;
using System.IO;

namespace InteractiveGameClientWPF.Utility
{
    public static class AppContentSettings
    {
        private const string METRIC_FNAME = ".custom_metric";

        public static bool ShowDonationAlertsAuthorize
        {
            get
            {
                return ContentFileExists(".donation_alerts");
            }
        }

        public static bool ShowExperimentalEldenRing
        {
            get
            {
                return ContentFileExists(".experimental_elden_ring");
            }
        }

        public static bool ShowDonationAlertsAuthorizeCached { get; } = ShowDonationAlertsAuthorize;
        public static bool ShowExperimentalEldenRingCached { get; } = ShowExperimentalEldenRing;

        public static bool IsExperimentalAppCached { get { return ShowExperimentalEldenRingCached; } }

        public static bool UseCustomMetrics { get { return ContentFileExists(METRIC_FNAME); } }
        public static string CustomMetricData { get { return ContentFileData(METRIC_FNAME); } }

        private static bool ContentFileExists(string fname)
        {
            try
            {
                string path = HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyToolsFolderName, fname);
                return File.Exists(path);
            }
            catch (Exception e)
            {
                HelperLog.LogConsole(String.Format("ContentFileExists {0}", e));
                return false;
            }
        }

        private static string ContentFileData(string fname)
        {
            try
            {
                string path = HelperUpdater.GetAppPath(HelperUpdater.ThirdPartyToolsFolderName, fname);
                // A missing file and a read error both give an empty string, so callers cannot
                // tell either case apart from an empty file.
                return File.Exists(path) ? File.ReadAllText(path) : "";
            }
            catch (Exception e)
            {
                HelperLog.LogConsole(String.Format("ContentFileData {0}", e));
                return "";
            }
        }
    }
}
