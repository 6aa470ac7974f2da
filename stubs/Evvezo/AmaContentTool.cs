// Stand-in for the publisher's Evvezo content SDK (content song list): serves the song list from
// a local catalogue JSON file instead of the publisher's service. The file is
// {"songs": [{"songName", "singer", "urlSong", "urlContent", "lastUpdated", "plays"}, ...]};
// Newest sorts by lastUpdated (a date) descending, Hottest by plays descending. A relative URL
// names a file beside the catalogue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Evvezo.ContentTool
{
    public enum AmaContentSortingType
    {
        Newest = 0,
        Hottest = 1
    }

    public enum AmaContentResultCode
    {
        SUCCESS = 0,
        NOT_INITIALIZED = 1,
        CATALOGUE_NOT_FOUND = 2,
        CATALOGUE_INVALID = 3
    }

    public class AmaInfoWithContent
    {
        public string songName;
        public string singer;
        public string urlSong;
        public string urlContent;
        public string lastUpdated;
    }

    public class AmaContentResult
    {
        public AmaContentResultCode resultCode;
        // Null unless resultCode is SUCCESS.
        public List<AmaInfoWithContent> linkData;
        public string info;
    }

    public static class AmaContentTool
    {
        static string key;
        static AmaContentSortingType sortingType = AmaContentSortingType.Newest;
        static string cataloguePath;

        // Where the catalogue is read from. Unset (or set to null) it is the CONTENT_CATALOGUE
        // environment variable when that is set, else catalogue.json in the application folder.
        public static string CataloguePath
        {
            get
            {
                if (cataloguePath != null)
                {
                    return cataloguePath;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("CONTENT_CATALOGUE");
                if (!string.IsNullOrEmpty(fromEnvironment))
                {
                    return fromEnvironment;
                }
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalogue.json");
            }
            set
            {
                cataloguePath = value;
            }
        }

        public static void InitKey(string contentKey)
        {
            key = contentKey;
        }

        public static void InitSortingType(AmaContentSortingType type)
        {
            sortingType = type;
        }

        // Reads the catalogue and calls onDone synchronously with the sorted song list or a failure.
        public static void LoadDataWithMidiFiles(Action<AmaContentResult> onDone)
        {
            AmaContentResult result = Load();
            onDone?.Invoke(result);
        }

        static AmaContentResult Load()
        {
            if (string.IsNullOrEmpty(key))
            {
                return Failure(AmaContentResultCode.NOT_INITIALIZED, "No key: call InitKey first");
            }
            string path = CataloguePath;
            if (!File.Exists(path))
            {
                return Failure(AmaContentResultCode.CATALOGUE_NOT_FOUND, "Catalogue not found: " + path);
            }

            Catalogue catalogue;
            try
            {
                // Dates stay as written; by default the JSON reader would reformat them.
                var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
                catalogue = JsonConvert.DeserializeObject<Catalogue>(File.ReadAllText(path), settings);
            }
            catch (Exception e)
            {
                return Failure(AmaContentResultCode.CATALOGUE_INVALID, "Catalogue could not be read: " + e.Message);
            }
            if (catalogue == null || catalogue.songs == null)
            {
                return Failure(AmaContentResultCode.CATALOGUE_INVALID, "Catalogue has no songs list: " + path);
            }
            if (catalogue.songs.Any(s => s == null || string.IsNullOrEmpty(s.songName)))
            {
                return Failure(AmaContentResultCode.CATALOGUE_INVALID, "Catalogue has a song without songName: " + path);
            }

            // OrderByDescending is stable, so ties keep the catalogue's order.
            IEnumerable<CatalogueSong> sorted = sortingType == AmaContentSortingType.Hottest
                ? catalogue.songs.OrderByDescending(s => s.plays)
                : catalogue.songs.OrderByDescending(s => ParseDate(s.lastUpdated));
            var linkData = sorted.Select(s => new AmaInfoWithContent
            {
                songName = s.songName,
                singer = s.singer,
                urlSong = Resolve(path, s.urlSong),
                urlContent = Resolve(path, s.urlContent),
                lastUpdated = s.lastUpdated
            }).ToList();
            return new AmaContentResult
            {
                resultCode = AmaContentResultCode.SUCCESS,
                linkData = linkData,
                info = "Loaded " + linkData.Count + " songs"
            };
        }

        // A relative URL names a file beside the catalogue.
        static string Resolve(string cataloguePath, string url)
        {
            if (string.IsNullOrEmpty(url) || url.Contains("://") || Path.IsPathRooted(url))
            {
                return url;
            }
            return Path.Combine(Path.GetDirectoryName(Path.GetFullPath(cataloguePath)), url);
        }

        // Dates that do not parse sort last.
        static DateTimeOffset ParseDate(string text)
        {
            return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var date)
                ? date
                : DateTimeOffset.MinValue;
        }

        static AmaContentResult Failure(AmaContentResultCode code, string info)
        {
            return new AmaContentResult { resultCode = code, info = info };
        }

        class Catalogue
        {
            public List<CatalogueSong> songs;
        }

        class CatalogueSong
        {
            public string songName;
            public string singer;
            public string urlSong;
            public string urlContent;
            public string lastUpdated;
            public long plays;
        }
    }
}
