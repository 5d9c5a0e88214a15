/*
 * Console utility that backs up and restores download counts for every list in the configured
 * SharePoint site that uses the podcast content type. Option 1 copies each podcast item's total
 * and unique download numbers into a companion generic list named "Archivedownloaddata_" plus the
 * podcast list title, storing the item ID as the archive row's Title. Option 2 finds those archive
 * lists, maps each back to its podcast list by the text after the first underscore, and writes the
 * numbers onto items whose ID matches an archive Title. All progress and errors go through
 * LogMessage to the console and a log file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;
using System.Collections;

namespace UpdateDownloadData
{
    class Program
    {
        private static readonly string podcastContentType = "ALTAVEX Podcast";
        /// <summary>
        /// Holds titles of podcast lists found in option 1, filled before any archive list is
        /// created.
        /// </summary>
        static ArrayList arrLists = new ArrayList();
        static void Main(string[] args)
        {
            Console.WriteLine("Utility for Migrate the Download data");
            Console.WriteLine("Enter 1 > For backup the Download data of ALTAVEX Podcasts list(or list of content type 'ALTAVEX Podcast')");
            Console.WriteLine("Enter 2 > For restore the Download data to ALTAVEX Podcasts list(or list of content type 'ALTAVEX Podcast')");

            string options = Console.ReadLine();

            try
            {
                // The site URL comes from the SITEURL app setting; a missing or bad URL lands in
                // the outer catch below.
                using (SPSite site = new SPSite(ConfigurationManager.AppSettings["SITEURL"]))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        if (options == "1")
                        {
                            try
                            {
                                // Titles are gathered first so that archive lists are not created
                                // while web.Lists is being enumerated.
                                foreach (SPList list in web.Lists)
                                {
                                    foreach (SPContentType ct in list.ContentTypes)
                                    {
                                        if (ct.Name == podcastContentType)
                                        {
                                            arrLists.Add(list.Title);
                                        }
                                    }
                                }

                                for (int index = 0; index < arrLists.Count; index++)
                                {
                                    // MigrateDownload has no per-item catch, so an exception there
                                    // skips every remaining list.
                                    MigrateDownload(arrLists[index].ToString(), web);
                                }

                            }
                            catch (Exception ex)
                            {
                                LogMessage("Exception occurred in Main for Option 1. Exception is :" + ex.ToString());
                            }
                        }
                        else if (options == "2")
                        {
                            try
                            {
                                foreach (SPList list in web.Lists)
                                {
                                    // Any list whose title contains this text is treated as an
                                    // archive list.
                                    if (list.Title.Contains("Archivedownloaddata"))
                                    {
                                        ImportDownload(list, web);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessage("Exception occurred in Main for Option 2. Exception is :" + ex.ToString());
                            }
                        }
                        else
                        {
                            Console.WriteLine("You have entered wrong choice!!. Press any key to exit");
                            Console.ReadLine();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessage("Please check Site Url.  Exception is " + ex.ToString());
            }
        }

        /// <summary>
        /// Restores counts onto the podcast list named after the archive list; each item is looked
        /// up and updated in its own try, so one failing item does not stop the rest.
        /// </summary>
        private static void ImportDownload(SPList lst_Archive, SPWeb web)
        {
            string strListTitle = lst_Archive.Title;
            // Splits into at most two parts, so "Archivedownloaddata_My_Podcasts" yields
            // "My_Podcasts" with its own underscores kept.
            string[] lstTitle = strListTitle.Split(new char[] { '_' }, 2);
            SPList lst_Podcast = web.Lists[lstTitle[1]];
            SPListItemCollection itc = lst_Podcast.Items;
            foreach (SPListItem item in itc)
            {
                try
                {
                    string CAMLQuery = "<Where><Eq><FieldRef Name=\"{0}\"/><Value Type=\"Text\">{1}</Value></Eq></Where>";
                    SPQuery qry = new SPQuery();
                    // Matches the archive row whose Title equals the podcast item's ID, as written
                    // by MigrateDownload; only the first match is used.
                    qry.Query = string.Format(CAMLQuery, "Title", item.ID.ToString());
                    // Recursive scope also searches items inside folders of the archive list.
                    qry.ViewAttributes = "Scope=\"Recursive\"";
                    SPListItemCollection archiveItems = lst_Archive.GetItems(qry);
                    if (archiveItems != null && archiveItems.Count > 0)
                    {
                        // Total_x0020_Downloads is the internal name for "Total Downloads", with
                        // _x0020_ encoding the space.
                        item["Total_x0020_Downloads"] = archiveItems[0]["Total Downloads"];
                        // This internal name is cut to 32 characters, SharePoint's internal-name
                        // limit.
                        item["Total_x0020_Unique_x0020_Downloa"] = archiveItems[0]["Unique Downloads"];
                        item.Update();
                        LogMessage("Download data for Item " + item.Title + " is updated Successfully in Podcast List");
                    }
                }
                catch (Exception ex)
                {
                    LogMessage("Exception occurred in ImportDownload for item " + item.Title + " .Exception is :" + ex.ToString());
                }
            }
        }


        /// <summary>
        /// Creates the archive list with two text columns, then adds one row per podcast item.
        /// </summary>
        private static void MigrateDownload(string lstTitle, SPWeb web)
        {
            SPList lstPodcast = web.Lists[lstTitle];
            SPList lstArchive;
            try
            {
                // If this throws, for example because the list already exists, the catch logs it
                // and the existing list is reused.
                web.Lists.Add("Archivedownloaddata_" + lstPodcast.Title, "", SPListTemplateType.GenericList);
                web.Update();
                LogMessage("Archive List has been created for storing the download data");
                lstArchive = web.Lists["Archivedownloaddata_" + lstPodcast.Title];
                SPField fldTotalDownload = lstArchive.Fields.CreateNewField("Text", "Total Downloads");
                SPField fldUniqueDownload = lstArchive.Fields.CreateNewField("Text", "Unique Downloads");
                lstArchive.Fields.Add(fldTotalDownload);
                lstArchive.Fields.Add(fldUniqueDownload);
                lstArchive.Update();
                LogMessage("Columns 'Total Downloads' and 'Unique Downloads'have been addded to Archive List.");
            }
            catch
            {
                LogMessage("Archive List has already been created for storing the download data");
            }
            finally
            {
                // Runs on both paths so lstArchive is set whether the list was just created or
                // already present.
                lstArchive = web.Lists["Archivedownloaddata_" + lstPodcast.Title];
            }

            foreach (SPListItem item in lstPodcast.Items)
            {
                int uniqueDownload;
                int totalDownload = GetDownloadCount(item, out uniqueDownload);
                // Each run adds new rows, so running option 1 twice leaves duplicate rows per
                // item.
                SPListItem newItem = lstArchive.Items.Add();
                newItem["Title"] = item.ID;
                newItem["Total Downloads"] = totalDownload.ToString();
                newItem["Unique Downloads"] = uniqueDownload.ToString();
                newItem.Update();
                LogMessage("Item with Title: " + item.ID.ToString() + "has been created with download data in Archive List.");
            }
        }

        /// <summary>
        /// Returns the total download count and passes the unique count out; a null field counts as
        /// 0.
        /// </summary>
        public static int GetDownloadCount(SPListItem item, out int uniqueDownload)
        {
            uniqueDownload = 0;
            try
            {
                string strUniqueDownload;
                if (item["Total_x0020_Unique_x0020_Downloa"] != null)
                {
                    strUniqueDownload = item["Total_x0020_Unique_x0020_Downloa"].ToString();
                    uniqueDownload = Convert.ToInt32(strUniqueDownload);
                }
                int TotalDownload = 0;
                if (item["Total_x0020_Downloads"] != null)
                { TotalDownload = Convert.ToInt32(item["Total_x0020_Downloads"].ToString()); }
                return TotalDownload;
            }
            catch
            { }
            return 0;
        }

        /// <summary>
        /// Writes the message to the console and appends it with a local timestamp to Upgrade.log
        /// in the current working directory, UTF-8 encoded.
        /// </summary>
        public static void LogMessage(string logMe)
        {
            Console.WriteLine();
            Console.WriteLine(logMe);
            Object locker = new Object();
            lock (locker)
            {
                try
                {
                    string strSource = Directory.GetCurrentDirectory();
                    strSource = strSource + @"\" + "Upgrade.log";
                    StreamWriter w = new StreamWriter(strSource, true, System.Text.Encoding.UTF8);

                    w.WriteLine(DateTime.Now.ToString() + ": " + logMe);
                    w.Flush();
                    w.Close();
                    w.Dispose();
                }
                catch (Exception ex)
                {
                    // Logging failures are only written to the console so they never interrupt the
                    // migration.
                    Console.WriteLine("\nException in Log Message" + ex.ToString());
                }
            }
        }
    }
}
