/*
 * Receives a chunked file upload into the server's temporary folder, answering only form-encoded
 * requests that pass a SharePoint form digest check. A request with action=getFiles lists finished
 * uploads. A request with no action carries one base64 chunk, which UploadFile appends to a
 * name.tmp file until the client marks the end; the file is then copied to its final name. Each
 * chunk reply is either success=true&nextOffset=N or success=false&error=message. GetTempFilePath
 * keeps every name inside the temp folder.
 */
using Microsoft.MSIT.NetworkFileStore.Global;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Microsoft.MSIT.NetworkFileStore.UploadHandler
{
    public class SilverLightUpload : System.Web.UI.Page
    {
        #region Page Events


        /// <summary>
        /// Logs the innermost exception's full text, stack trace included, through the
        /// environment's error logger.
        /// </summary>
        protected void Page_Error(object sender, EventArgs e)
        {
            Exception objErr = Server.GetLastError().GetBaseException();

            string entry = objErr.ToString();

            EnvironmentFactory.GetEnvironment().ErrorLogger.Write(EventLogEntryType.Error, entry);

        }
        protected void Page_Load(object sender, EventArgs e)
        {
            Microsoft.SharePoint.Utilities.SPUtility.ValidateFormDigest();

            if (string.Equals(HttpContext.Current.Request.ContentType, "application/x-www-form-urlencoded", StringComparison.InvariantCultureIgnoreCase))
            {
                // An action value other than getFiles produces an empty response.
                if (HttpContext.Current.Request.QueryString["action"] != null)
                {
                    string action = HttpContext.Current.Request.QueryString["action"];
                    if (action == "getFiles")
                    {
                        GetFiles();
                    }
                }
                else
                {
                    UploadFile();
                }

                // Ending the response here stops the page from rendering its markup after the
                // plain-text reply.
                Response.Flush();
                Response.End();
            }
        }
        #endregion

        #region Private Methods


        private void GetFiles()
        {
            string fileNames = string.Empty;
            string path = HttpContext.Current.Request.QueryString["path"];

            // The path value is resolved inside the temp folder. Names still ending in .tmp are
            // unfinished uploads and are left out; the rest go back as one comma-separated list of
            // full paths.
            string[] fileList = Directory.GetFiles(GetTempFilePath(path));

            foreach (string f in fileList)
            {
                if (!f.EndsWith(".tmp"))
                {
                    if (fileNames.Length == 0)
                    {
                        fileNames += f;
                    }
                    else
                    {
                        fileNames = fileNames + "," + f;
                    }
                }
            }
            Response.Write(fileNames);
        }


        private void UploadFile()
        {
            string content;

            // File parameters
            string tempFilePath = string.Empty;
            string data = string.Empty;
            string offsetBlock = string.Empty;
            string isEof = string.Empty;
            string overwrite = string.Empty;

            try
            {
                using (Stream stream = System.Web.HttpContext.Current.Request.InputStream)
                {
                    // The whole request body is read in one call and decoded as UTF-8 name=value
                    // text.
                    byte[] buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, (int)stream.Length);
                    content = Encoding.UTF8.GetString(buffer);
                }

                Dictionary<string, string> Parameters = ParseParameters(content);
                foreach (KeyValuePair<string, string> param in Parameters)
                {
                    string key = param.Key;
                    string value = param.Value;

                    switch (key)
                    {
                        case "fileName":
                            // The name is resolved at once, so a name outside the temp folder
                            // throws before anything is written.
                            tempFilePath = GetTempFilePath(value);
                            break;
                        case "data":
                            data = value;
                            break;
                        case "offset":
                            offsetBlock = value;
                            break;
                        case "isEof":
                            isEof = value;
                            break;
                        case "overwrite":
                            overwrite = value;
                            break;
                    }
                }

                // offset is the byte count the client believes is stored; a missing or non-numeric
                // value throws and is reported as success=false.
                int fileSize = int.Parse(offsetBlock);
                tempFilePath = tempFilePath + ".tmp";

                if (!Directory.Exists(Path.GetDirectoryName(tempFilePath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(tempFilePath));
                }

                FileStream fs = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write);
                using (fs)
                {
                    // Appends when the stored length does not exceed the client's offset: with
                    // 4096 bytes stored, offset 4096 and a 1024-byte chunk, the reply is
                    // nextOffset=5120. If more is stored, only overwrite=true with offset 0
                    // restarts the file; otherwise nothing is written, and the stored length lets
                    // the client resume.
                    if (fs.Length <= fileSize)
                    {
                        byte[] d = Convert.FromBase64String(data);
                        fs.Write(d, 0, d.Length);
                        fs.Flush();
                    }
                    else if (overwrite == "true" && fileSize == 0)
                    {
                        fs.Close();
                        System.IO.File.Delete(tempFilePath);
                        fs = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write);

                        byte[] d = Convert.FromBase64String(data);
                        fs.Write(d, 0, d.Length);
                        fs.Flush();
                    }

                    // The reply offset is the real file length after this step, not the value the
                    // client sent.
                    fileSize = (int)fs.Length;

                    fs.Close();
                }

                if (isEof == "true")
                {
                    // Cutting at the first .tmp turns report.doc.tmp into report.doc, and an
                    // existing final file is overwritten.
                    System.IO.File.Copy(tempFilePath, tempFilePath.Substring(0, tempFilePath.IndexOf(".tmp")), true);
                    System.IO.File.Delete(tempFilePath);
                }

                Response.Write("success=true&nextOffset=" + fileSize);
            }
            catch (Exception ex)
            {
                // IIS returns a 501 error if an exception occurs so the Silverlight client doesn't know a 
                // problem occurred.  This code resolves that problem by returning a success indicator
                // and an error message.

                try
                {
                    // Any failure discards the whole partial upload, so the client has to start
                    // again from offset 0.
                    if (!string.IsNullOrEmpty(tempFilePath) && System.IO.File.Exists(tempFilePath))
                    {
                        System.IO.File.Delete(tempFilePath);
                    }
                }
                catch
                {
                    // do nothing.  this is a hack resolution but I can't imagine what
                    // an exception here would mean.
                }

                Response.Write("success=false&error=" + HttpUtility.UrlEncodeUnicode(ex.Message));
            }

        }

        /// <summary>
        /// Both paths are made absolute and the base ends with a separator, so the prefix test
        /// rejects names like ..\x that resolve outside the temp folder, as well as sibling folders
        /// whose names only begin with the temp folder's name.
        /// </summary>
        private static string GetTempFilePath(string fileName)
        {
            string basePath = Path.GetFullPath(Path.GetTempPath());
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("The file name must refer to a location inside the temporary folder.", "fileName");
            }

            return fullPath;
        }

        private Dictionary<string, string> ParseParameters(string parameters)
        {
            Dictionary<string, string> Params = new Dictionary<string, string>();
            // Values are not URL-decoded. Every pair needs an '=' and a unique key: an empty body,
            // a pair without '=' or a repeated key throws, and UploadFile reports that as an
            // error.
            string[] pairs = parameters.Split('&');
            foreach (string pair in pairs)
            {
                string key = pair.Substring(0, pair.IndexOf('='));
                string value = pair.Substring(pair.IndexOf('=') + 1);
                Params.Add(key, value);
            }
            return Params;
        }
        #endregion
    }
}
