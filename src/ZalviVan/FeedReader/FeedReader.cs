/*
 * Builds the news RSS feed address for an app id, asking for French region and text when the
 * language is French and English for any other language.
 */
namespace ZalviVan.FeedReader
{
    public class FeedReader
    {
        public static string GetRssUrl(int appId, UnityEngine.SystemLanguage language)
        {
            if (language == UnityEngine.SystemLanguage.French)
            {
                return string.Format("https://store.steampowered.com/feeds/news/app/{0}/?cc=FR&l=french", appId);
            }
            return string.Format("https://store.steampowered.com/feeds/news/app/{0}/?cc=EN&l=english", appId);
        }
    }
}
