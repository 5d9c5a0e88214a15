/*
 * Answers GET requests for one named ratings configuration with XML; other methods fall to the
 * base class. ProcessGetRequest takes the single segment after the entity name, URL-decodes it and
 * looks in the cache under a key built from it. On a miss it reads the settings through
 * RatingsFieldHelper.GetConfigData, renders them with ToXml and caches the result. A failure while
 * reading is logged and rethrown as a RatingServiceException wrapping it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.Caching;
using Microsoft.Security.Application;

namespace Microsoft.MSIT.Ratings.Web.WebService
{
    /// <summary>
    /// The "config" entity: GET config/{configurationName} gives that ratings configuration (the
    /// default settings when it has none) as XML, kept in the cache for the store's
    /// ConfigCacheTimeout minutes.
    /// </summary>
    internal class EntityConfigs : Entity
    {
        public EntityConfigs(HttpContext context) : base(context)
        {
        }

        protected override string ProcessGetRequest()
        {
            // Empty segments from doubled or trailing slashes are dropped, so "Default/" passes
            // the check below while "a/b" does not.
            string[] tokens = _extension.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length != 1)
            {
                throw new MalformedServiceCallException(GlobalConstants.BadAddressError, 3000);
            }
            string configurationName = HttpUtility.UrlDecode(tokens[0]);
            string cacheKey = GlobalConstants.ConfigName + "|" + configurationName;
            string xml = _context.Cache[cacheKey] as string;
            if (xml != null)
            {
                return xml;
            }

            int timeout;
            try
            {
                xml = ToXml(configurationName, RatingsFieldHelper.GetConfigData(configurationName));
                timeout = Utility.ConfigCacheTimeout;
            }
            catch (Exception e)
            {
                Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, string.Format(CultureInfo.InvariantCulture, GlobalConstants.ConfigRetrievalFaliure_LogMsg, e.Message, e.StackTrace));
                throw new RatingServiceException(GlobalConstants.ConfigRetrievalFaliure_UserMsg, e);
            }
            // A timeout of zero or less keeps the result out of the cache, so every request
            // rebuilds it; otherwise the entry expires that many minutes after insertion, however
            // often it is read.
            if (timeout > 0)
            {
                _context.Cache.Insert(cacheKey, xml, null, DateTime.UtcNow.AddMinutes(timeout), Cache.NoSlidingExpiration);
            }
            return xml;
        }

        private static string ToXml(string configurationName, Dictionary<string, string> configData)
        {
            StringBuilder xml = new StringBuilder();
            // The name, keys and values are XML-encoded so that characters such as < or & in a
            // setting cannot break the element structure.
            xml.AppendFormat(CultureInfo.InvariantCulture, "<Configuration><name>{0}</name><settings>", AntiXss.XmlEncode(configurationName));
            foreach (KeyValuePair<string, string> setting in configData)
            {
                xml.AppendFormat(CultureInfo.InvariantCulture, "<setting key=\"{0}\">{1}</setting>", AntiXss.XmlEncode(setting.Key), AntiXss.XmlEncode(setting.Value));
            }
            xml.Append("</settings></Configuration>");
            return xml.ToString();
        }
    }
}
