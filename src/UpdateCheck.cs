/*
 * Checks an Atom feed for a release newer than the running assembly, and returns either that
 * release's first link or a fixed message. Entry titles must parse as versions, and entry
 * categories name ReleaseStatus values that are matched against a bit mask taken from
 * UpdateFilter. Among the qualifying entries, the most recently updated one wins.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Syndication;
using System.Xml;

namespace TerrariForm
{
    class UpdateCheck
    {
        public string CheckForUpdates(string feedUrl, UpdateFilter filter)
        {

            Version currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            XmlReader reader = XmlReader.Create(feedUrl);
            var formatter = new Atom10FeedFormatter();
            try
            {
                // If the feed cannot be read, the method reports no updates instead of failing.
                // The reader is closed either way, after the feed has been loaded into memory.
                formatter.ReadFrom(reader);
            }
            catch { return "No Updates Available"; }
            finally { reader.Close(); }
            var latestRelease = formatter.Feed.Items
                .Where(i =>
                {
                    Version entryVersion;
                    // With filter Beta (3), a category "alpha" parses to 4, and 3 & 4 = 0, so the
                    // entry is excluded; "stable" gives 1 and passes. Category names are matched
                    // ignoring case.
                    return Version.TryParse(i.Title.Text, out entryVersion) && entryVersion > currentVersion &&
                        i.Categories.Any(c => ((int)filter & (int)Enum.Parse(typeof(ReleaseStatus), c.Name, true)) != 0);
                })
                .OrderByDescending(i => i.LastUpdatedTime)
                .FirstOrDefault();
            // An entry may carry several links, the release's own first, or none to offer.
            if (latestRelease != null && latestRelease.Links.Count > 0)
            {
                return latestRelease.Links[0].Uri.ToString();
            }
            return "No Updates Available";

        }

        /// <summary>
        /// Each level also sets the bits of every more stable status, so Alpha is 7 and accepts all
        /// three statuses.
        /// </summary>
        public enum UpdateFilter
        {
            Stable = ReleaseStatus.Stable,
            Beta = ReleaseStatus.Beta | ReleaseStatus.Stable,
            Alpha = ReleaseStatus.Alpha | ReleaseStatus.Beta | ReleaseStatus.Stable,
        }
        public enum ReleaseStatus
        {
            Stable = 1,
            Beta = 1 << 1,
            Alpha = 1 << 2
        }
    }
}
