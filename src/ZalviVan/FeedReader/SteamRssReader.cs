/*
 * Parses an RSS document in the constructor and fills rowNews with one entry per item element, at
 * any depth of the document. A missing title or link becomes an empty string. The date goes
 * through parseDate, and the picture goes through imageOf, which prefers an image enclosure's URL
 * over the description's first img tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ZalviVan.FeedReader
{
    /// <summary>
    /// Reads a store news feed (RSS 2.0): each item's title, link, publication date and picture,
    /// taken from its enclosure or else from the first image of its description.
    /// </summary>
    public class SteamRssReader
    {
        public class RssItem
        {
            public string title;
            public string link;
            public DateTime pubDate;
            public string image;
        }

        public class RssChannel
        {
            public List<RssItem> items = new List<RssItem>();
        }

        public RssChannel rowNews { get; private set; } = new RssChannel();

        public SteamRssReader(TextReader reader)
        {
            // XDocument.Load throws on malformed XML, so a broken feed makes the constructor fail.
            XDocument doc = XDocument.Load(reader);
            foreach (XElement item in doc.Descendants("item"))
            {
                rowNews.items.Add(new RssItem()
                {
                    title = (string)item.Element("title") ?? string.Empty,
                    link = (string)item.Element("link") ?? string.Empty,
                    pubDate = parseDate((string)item.Element("pubDate")),
                    image = imageOf(item)
                });
            }
        }

        /// <summary>
        /// The date in local time; a missing or unreadable one gives DateTime.MinValue.
        /// </summary>
        private static DateTime parseDate(string text)
        {
            DateTimeOffset date;
            if (text != null && DateTimeOffset.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date.LocalDateTime;
            return DateTime.MinValue;
        }

        private static string imageOf(XElement item)
        {
            // An enclosure without a type attribute counts as an image, and the first matching one
            // wins; if it has no url, the description is searched instead.
            XElement enclosure = item.Elements("enclosure").FirstOrDefault(e => ((string)e.Attribute("type") ?? "image").StartsWith("image"));
            if (enclosure != null && enclosure.Attribute("url") != null)
                return (string)enclosure.Attribute("url");

            // Takes the src of the first img tag in the description's HTML, quoted with either
            // kind of quote, ignoring case; no match gives null.
            Match img = Regex.Match((string)item.Element("description") ?? string.Empty, "<img[^>]*\\ssrc=[\"']([^\"']+)[\"']", RegexOptions.IgnoreCase);
            return img.Success ? img.Groups[1].Value : null;
        }
    }
}
