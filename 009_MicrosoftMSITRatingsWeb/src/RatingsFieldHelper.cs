/*
 * Static helpers that read and write entries in the "Content Rating Configuration Settings" store
 * through a ConfigurationManager, and that add or remove the rating columns on SharePoint lists. A
 * list's entry is named "{webId}@{listId}". Its single key is the chosen configuration name and
 * its value is the list's default view URL. Enabling ratings writes that entry and disabling
 * overwrites it with an empty one. Reads and writes of list entries run with elevated privileges
 * against the site reopened by id, while GetConfigData and GetAllConfigurations use the caller's
 * context. The rendering helpers load a user control, render it to a string and prefix it with a
 * script block built from the named configuration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.JScript;
using Microsoft.MSIT.AjaxCommentBoard;
using Microsoft.MSIT.Ratings;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.MSIT.Ratings.Configuration;
using Microsoft.MSIT.Ratings.Web.WebService;
using Microsoft.MSIT.Ratings.Web.WebParts;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Navigation;

namespace Microsoft.MSIT.Ratings.Web
{
    /// <summary>
    /// Every member is static and depends on SPContext.Current, so callers need a SharePoint
    /// request context.
    /// </summary>
    public class RatingsFieldHelper
    {
        /// <summary>
        /// GetWebResponse compares this with Uri.UriSchemeHttps to tell URLs from file paths.
        /// </summary>
        const string SCHEME = "http";
        /// <summary>
        /// Created once in the static constructor and shared by GetConfigData and SetConfiguration,
        /// while other methods create their own manager.
        /// </summary>
        private static ConfigurationManager _configurationManager;

        static RatingsFieldHelper()
        {
            _configurationManager = new ConfigurationManager();
        }
        

        public static Dictionary<string, string> GetConfigData(string configurationName)
        {
            Dictionary<string, string> configData = _configurationManager.GetConfiguration(SPContext.Current.Site,
                                                                              "Content Rating Configuration Settings",
                                                                              configurationName);
            if (configData.Count == 0)
            {
                configData = _configurationManager.GetConfiguration(SPContext.Current.Site,
                                                                    "Content Rating Configuration Settings", "@DefaultSettings$");
            }
            return configData;
        }

        /// <summary>
        /// Returns the first key of the list's "{webId}@{listId}" entry, which EnableRatingsForList
        /// sets to the configuration name. The braces are added around the Guid text. Returns null
        /// when the entry is empty, as after DisableRatingsForList.
        /// </summary>
        public static string GetCurrentListConfiguration(SPList sPList)
        {
            Dictionary<string, string> configuration = GetConfigurationDictionary("Content Rating Configuration Settings",
                                                                                  "{" + sPList.ParentWeb.ID + "}@{" +
                                                                                  sPList.ID + "}");
            // The loop exits on its first key, so only one key is ever read. An entry written by
            // EnableRatingsForList holds exactly one key.
            foreach (string key in configuration.Keys)
            {
                return key;
            }
            return null;
        }

        /// <summary>
        /// Reads with elevated privileges so users without rights on the configuration list can
        /// still load settings; the site is opened again by its id inside the elevated block, so it
        /// carries the system account, and the result comes back through the closure variable.
        /// </summary>
        private static Dictionary<string, string> GetConfigurationDictionary(string configurationListName,
                                                                                string configurationName)
        {
            Dictionary<string, string> configurationDictionary = null;
            Guid siteId = SPContext.Current.Site.ID;
            SPSecurity.RunWithElevatedPrivileges(delegate
                                                            {
                                                                using (SPSite site = new SPSite(siteId))
                                                                {
                                                                    var configurationManager = new ConfigurationManager();
                                                                    configurationDictionary =
                                                                        configurationManager.GetConfiguration(site,
                                                                                                                configurationListName,
                                                                                                                configurationName);
                                                                }
                                                            });
            return configurationDictionary;
        }

        /// <summary>
        /// DeleteItemsNotInUpdate mode replaces the stored entry, so passing an empty dictionary clears a list's
        /// settings.
        /// </summary>
        private static void SetConfiguration(Dictionary<string, string> configuration, string configurationName)
        {
            Guid siteId = SPContext.Current.Site.ID;
            SPSecurity.RunWithElevatedPrivileges(delegate
            {
                using (SPSite site = new SPSite(siteId))
                {
                    // Writes through the shared static manager, while GetConfigurationDictionary
                    // reads through a fresh one.
                    _configurationManager.SetConfiguration(site, "Content Rating Configuration Settings", configurationName, ConfigurationUpdateMode.DeleteItemsNotInUpdate, configuration);
                }
            });
        }

        /// <summary>
        /// Lists only the files directly inside the root-web folder at filesPath, not its
        /// subfolders, and sorts them with the default string comparer. The capacity is preset to
        /// the file count.
        /// </summary>
        public static List<string> GetFileNames(string filesPath)
        {
            // The root web belongs to the context's site, which disposes it.
            SPWeb thisWeb = null;
            thisWeb = SPContext.Current.Site.RootWeb;
            SPFolder spFolder = thisWeb.GetFolder(filesPath);
            SPFileCollection spFiles = spFolder.Files;

            List<string> fileNames = new List<string>(spFiles.Count);
            foreach (SPFile file in spFiles)
                fileNames.Add(file.Name);
            fileNames.Sort();
            return fileNames;
        }

        /// <summary>
        /// Opens the web by id within the current site and looks up the list by its Guid. It then
        /// returns that list's configuration name, or null when ratings are not enabled on it.
        /// </summary>
        public static string FetchListConfigurationName(Guid webId, Guid listGuid)
        {
            SPList list = null;
            using (SPWeb web = SPContext.Current.Site.OpenWeb(webId))
            {
                list = web.Lists[listGuid];
            }
            string configurationName = GetCurrentListConfiguration(list);
            return configurationName;
        }


        /// <summary>
        /// Replaces any earlier entry for the list with one key, configurationName, whose value is
        /// the default view URL. The three site columns are taken from the root web. They are added
        /// only when "Rating" is absent, and all three are added together in that case.
        /// </summary>
        public static void EnableRatingsForList(SPList list, bool enableTotalRatings, bool enableAverageRating, string configurationName)
        {
            Dictionary<string, string> dictConfig = new Dictionary<string, string>();
            dictConfig.Add(configurationName, list.DefaultViewUrl);
            SetConfiguration(dictConfig, "{" + list.ParentWeb.ID + "}@{" + list.ID + "}");
            if (!list.Fields.ContainsField("Rating"))
            {
                // The root web belongs to the context's site, which disposes it.
                SPWeb thisWeb = null;
                thisWeb = SPContext.Current.Site.RootWeb;
                SPField ratingField = thisWeb.Fields.GetFieldByInternalName("Rating");
                list.Fields.Add(ratingField);
                SPField averageRatingField = thisWeb.Fields.GetFieldByInternalName("AverageRating");
                list.Fields.Add(averageRatingField);
                SPField totalRatingField = thisWeb.Fields.GetFieldByInternalName("TotalRatings");
                list.Fields.Add(totalRatingField);

                // The list changes are saved first. The default view then gets the three columns
                // and is saved separately through view.Update.
                list.Update();
                SPView view = list.DefaultView;
                view.ViewFields.Add(ratingField);
                view.ViewFields.Add(averageRatingField);
                view.ViewFields.Add(totalRatingField);
                view.Update();
            }

        }

        /// <summary>
        /// The empty dictionary, written in DeleteItemsNotInUpdate mode, clears the list's entry,
        /// so GetCurrentListConfiguration returns null afterwards. Each column is deleted only if
        /// present, so calling this on a list without ratings still succeeds.
        /// </summary>
        public static void DisableRatingsForList(SPList list, bool enableTotalRatings, bool enableAverageRating)
        {
            Dictionary<string, string> dictConfig = new Dictionary<string, string>();
            SetConfiguration(dictConfig, "{" + list.ParentWeb.ID + "}@{" + list.ID + "}");
            if (list.Fields.ContainsField("Rating"))
            {
                list.Fields.Delete("Rating");
            }
            if (list.Fields.ContainsField("AverageRating"))
            {
                list.Fields.Delete("AverageRating");
            }
            if (list.Fields.ContainsField("TotalRatings"))
            {
                list.Fields.Delete("TotalRatings");
            }
            list.Update();
        }

        /// <summary>
        /// Path.GetDirectoryName drops the last segment and turns '/' into '\', and the Replace
        /// turns it back. For example, "/sites/a/page.aspx" becomes "\sites\a" and then "/sites/a".
        /// </summary>
        public static string GetPathName(string url)
        {
            return Path.GetDirectoryName(url).Replace('\\', '/');
        }

        #region GetWebResponse


        /// <summary>
        /// A throwaway Page serves as the template control that loads the control at the virtual
        /// path. The control is not added to that page.
        /// </summary>
        public static Control LoadControl(string path)
        {
            Page PageHolder = new Page();
            return PageHolder.LoadControl(path);
        }

        /// <summary>
        /// Renders the control and its children into the StringBuilder and returns the markup as a
        /// string.
        /// </summary>
        public static string GetRenderedControl(Control ctrl)
        {
            StringBuilder controlBuilder = new StringBuilder();
            StringWriter stringWriter = new StringWriter(controlBuilder);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(stringWriter);

            ctrl.RenderControl(htmlWriter);

            return controlBuilder.ToString();
        }

        public static string SplitExtension(Uri url)
        {
            int currentEntityIndex = 3;
            if (url.Segments.Length <= currentEntityIndex)
            {
                currentEntityIndex = url.Segments.Length - 1;
            }
            int lengthRemovalIndex = url.Segments[currentEntityIndex].Length - 1;
            int indexOfWebUrl = url.ToString().IndexOf(url.Segments[currentEntityIndex]) + lengthRemovalIndex;

            return url.ToString().Substring(indexOfWebUrl, url.ToString().Length - indexOfWebUrl);
        }

        public static string GetWebResponse(string resourcePath)
        {
            String response = String.Empty;
            if (!resourcePath.StartsWith(SCHEME + "://") && !resourcePath.StartsWith(Uri.UriSchemeHttps + "://"))
            {
                response = GetFileResponse(resourcePath);
            }
            else
            {
                response = GetUriResponse(resourcePath);
            }
            return response;
        }

        private static string GetFileResponse(string filePath)
        {
            string responseFileString = null;
            // The root web belongs to the context's site, which disposes it.
            SPWeb thisWeb = null;
            thisWeb = SPContext.Current.Site.RootWeb;
            // The path is resolved against the site's root web, whatever web the request is in.
            responseFileString = thisWeb.GetFileAsString(filePath);
            return responseFileString;
        }

        private static string GetUriResponse(string url)
        {
            if (SPContext.Current.Web.ServerRelativeUrl != "/")
            {
                url = url.Replace(SPContext.Current.Web.ServerRelativeUrl, String.Empty);
            }
            Uri uri = new Uri(url);
            String[] splitExtension = SplitExtension(uri).Split(new char[] { '/' });

            EntityRatedItems entityRatedItems = new EntityRatedItems(HttpContext.Current);
            return entityRatedItems.GetRatings(splitExtension);
        }
        #endregion

        /// <summary>
        /// Reads the settings through GetConfigData, so the defaults apply when the name is
        /// unknown. A missing key such as "RaterSkin" throws KeyNotFoundException.
        /// </summary>
        public static string GetHtmlControl(string configurationName, string skinPath)
        {
            Dictionary<string, string> configurationDict = GetConfigData(configurationName);
            
            if (String.IsNullOrEmpty(skinPath))
            {
                // TrimEnd keeps a root site's "/" from producing "//" before the skins folder
                // path.
                skinPath = Path.Combine(SPContext.Current.Site.ServerRelativeUrl.TrimEnd('/') + "/ContentRatingResourceFiles/Skins/Raters", configurationDict["RaterSkin"]);
            }

            Control skinControl = LoadControl(skinPath);

            String skinString = GetRenderedControl(skinControl);

            string escapedComment = GlobalObject.escape("<b>he\\''\\\\l\\lo</b>");

            // Each setting is lower-cased so that "True" or "False" becomes a JavaScript boolean
            // literal. The block is placed before the rendered skin markup.
            skinString = @"<###>
                                doDisplayAverageRating = " + configurationDict["RatingDisplayAverageRating"].ToLower() + ";" + @"
                                doDisplayTotalRatings = " + configurationDict["RatingDisplayTotalRatings"].ToLower() + ";" + @"
                                enableRatings = " + configurationDict["EnableRatings"].ToLower() + ";" + @"
                                totalRatings = new Array('124','2342','4523','36','787','9','23','81','22','66');
                                averageRating = new Array('5','4.3','4.6','4.7','4.8','1.1','1.8','4.2','2.2','1.4');
                                commentRatings = new Array('" + escapedComment + @"lo','yo','yo','yo','yo','yo','yo','yo','yo','yo');
                                </###>" + skinString;
            return skinString;
        }

        /// <summary>
        /// Reads the entry named "Namespace" with elevated privileges, using the same path as the
        /// per-list reads.
        /// </summary>
        public static Dictionary<string, string> GetAllNamespaces()
        {
            return GetConfigurationDictionary("Content Rating Configuration Settings", "Namespace");
        }

        /// <summary>
        /// Runs as the current user, without elevation. Per-list entry names contain the "}@{"
        /// marker that is passed here.
        /// </summary>
        public static List<string> GetAllConfigurations()
        {
            ConfigurationManager configMan = new ConfigurationManager();
            List<string> configurations = configMan.GetDistinctConfigurationNames(
                SPContext.Current.Site, "Content Rating Configuration Settings", "}@{");
                  
            return configurations;
        }
    }
}
