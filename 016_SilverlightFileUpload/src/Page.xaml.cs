/*
 * Runs a browser-side multi-file uploader that keeps its file list as FileXml text in the host
 * page's form. On construction it reads that text and the request digest from the page, lists the
 * files already stored, and then waits for links or a file selection. A selection is validated,
 * added to the list and uploaded one file at a time in Base64 chunks. UploadFile sends a request,
 * request_RequestStreamReady reads the next chunk, and request_ResponseReceived updates progress,
 * adapts the chunk size and calls UploadFile again. The batch ends in SaveXmlBlob. All handlers
 * share the running KB totals and the _isUploading flag, and UI work from the response path is
 * queued through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Silverlight.FileUpload 
{
    public partial class Page : UserControl 
    {
        #region Fields and Properties
        /// <summary>
        /// Names of listed files and URLs of links, used to refuse duplicates; kept in step with
        /// lstFiles.
        /// </summary>
        private List<String> _filesNameList;
        private List<String> _deletedFiles;
        private List<FileListItem> _erroredFiles;
        private String _errorMessage;
        /// <summary>
        /// True while a batch runs; the add, link, upload and delete handlers return early while it
        /// is set.
        /// </summary>
        private Boolean _isUploading;
        /// <summary>
        /// When set, the next file selection picks a main file; it is set again whenever the list
        /// becomes empty.
        /// </summary>
        private Boolean _isFirstFileAdd = true;

        /// <summary>
        /// Count shown after Files: loaded entries plus selected files; links added through the
        /// prompt are not counted.
        /// </summary>
        private Int32 _totalFiles;
        private HttpRequestResponse _request;
        private String _fullUploadUrl;
        private HtmlElement _xmlGetHiddenField;
        internal FileXml _fileXml;
        private String _formDigest;
        private DateTime _startDate;
        private String _uploadPath;
        /// <summary>
        /// Files from the latest selection; _uploadFile indexes the one being sent.
        /// </summary>
        private FileListItem[] _filesUploading;
        private Int32 _uploadFile;
        /// <summary>
        /// Byte offset where the next chunk starts; it moves when a chunk body is built, before the
        /// server answers.
        /// </summary>
        private Int32 _uploadOffset;
        /// <summary>
        /// Start of the last chunk sent, so the response handler credits only that chunk's KB.
        /// </summary>
        private Int32 _lastOffset;
        /// <summary>
        /// KB of files already stored when the page loaded, lowered when one of them is deleted.
        /// </summary>
        private Double _totalUploadKBOverallPrevious;
        /// <summary>
        /// KB of the files selected this session; this is the denominator of the progress bar.
        /// </summary>
        private Double _totalUploadKBOverallCurrent;
        /// <summary>
        /// KB of this session's files the server has answered for, including parts skipped on
        /// resume.
        /// </summary>
        private Double _totalUploadKBProgressive;
        /// <summary>
        /// Characters refused in selected names; the name goes into the request body without URL
        /// encoding, so for example &amp; would split a form field.
        /// </summary>
        private String _illegalCharacters = "~#'%+&";
        /// <summary>
        /// Chunk size in bytes, kept between 4 KB and 2 MB and carried from one file to the next
        /// within a batch.
        /// </summary>
        private Int32 _chunkSize;
        private TimeSpan _chunkSendTime;
        private Queue<Double> _lastKbPerSecond;
        /// <summary>
        /// Open stream of the file being sent; it is reused for each chunk and closed when the file
        /// completes or sending fails.
        /// </summary>
        private Stream _fileStream;
        /// <summary>
        /// Sent as overwrite=true after the user chooses to replace a partially uploaded file;
        /// reset for each file.
        /// </summary>
        private Boolean _overwriteExistingFile;
        private Int32 _projectedDestinationFolderLength;
        #endregion

        public Page(String uploadPageUrl, String nfsXmlBlobFieldName, String projectedDestinationFolderLength) {
            InitializeComponent();
            _fullUploadUrl = uploadPageUrl;
            // An unparsable length leaves this at 0, so only the file name counts toward the 260
            // limit.
            Int32.TryParse(projectedDestinationFolderLength, out _projectedDestinationFolderLength);
            _xmlGetHiddenField = HtmlPage.Document.GetElementById(nfsXmlBlobFieldName);
            // The digest is read once here and sent with every chunk.
            _formDigest = ((ScriptObject)HtmlPage.Document.GetElementById("__REQUESTDIGEST")).GetProperty("value").ToString();

            _filesNameList = new List<String>();
            _deletedFiles = new List<string>();

            cmdAddFiles.Click += cmdAddFiles_Click;
            cmdAddLink.Click += cmdAddLink_Click;

            LoadExistingFiles();
            UpdateTotalKB();
        }

        #region First Run and File Adding
        private void cmdAddLink_Click(Object sender, RoutedEventArgs e) {
            if (_isUploading) { return; }

            String enteredLink = HtmlPage.Window.Prompt("Please enter the URL for the link.");

            if (enteredLink == null || String.IsNullOrEmpty(enteredLink.Trim()) || String.Equals(enteredLink, "undefined", StringComparison.InvariantCultureIgnoreCase)) { return; }

            // Links share the duplicate list with file names, so a URL equal to a listed file name
            // is refused too.
            if (_filesNameList.Contains(enteredLink)) {
                HtmlPage.Window.Alert("The URL already exists in the list.");
                return;
            }

            var item = new FileListItem(this);
            item.IsLink = true;
            item.FileName = enteredLink;
            item.UpdateView();

            item.Deleted += item_Deleted;

            lstFiles.Items.Add(item);
            _filesNameList.Add(enteredLink);

            if (lstFiles.Items.Count > 0) {
                // Links are not uploaded; saving at once records them in the hidden form value.
                SaveXmlBlob(false, false);
            }
        }

        private void LoadExistingFiles() {
            if (_xmlGetHiddenField != null) {
                // The field holds HTML-encoded text, which is decoded before FileXml.Deserialize.
                String value = ((ScriptObject)_xmlGetHiddenField).GetProperty("value").ToString();
                value = HttpUtility.HtmlDecode(value);
                _fileXml = FileXml.Deserialize(value);
                _uploadPath = _fileXml.UploadLocationPrefix;
                _totalFiles = _fileXml.Files.Count;
                Double.TryParse(_fileXml.TotalFilesSizeInKb, out _totalUploadKBOverallPrevious);

                FileListItem item;
                foreach (FileData file in _fileXml.Files) {
                    item = new FileListItem(this);
                    // Loaded items are marked existing, so the upload loop skips them and deleting
                    // one asks for confirmation.
                    item.IsExistingFile = true;
                    item.IsMainFile = file.IsPrimary;
                    item.FileName = file.FileName;
                    item.IsLink = file.FileType == FileType.Reference;
                    // Double.Parse throws if a stored size is not a number, which ends the load at
                    // that file.
                    item.FileSize = Double.Parse(file.FileSize);
                    item.UpdateView();

                    item.Deleted += item_Deleted;
                    lstFiles.Items.Add(item);
                    _filesNameList.Add(file.FileName);
                }
            }
        }

        private void cmdUpload_Click(Object sender, RoutedEventArgs e) {
            if (_isUploading) {
                return;
            }

            _isUploading = true;
            UploadFiles();
        }

        private void getResponse(IAsyncResult ar) {
            HttpWebRequest request = (HttpWebRequest)ar.AsyncState;
            HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar);

            if (response.StatusCode == HttpStatusCode.OK) {
                Stream HTMLStream = response.GetResponseStream();
                var memBytes = new Byte[HTMLStream.Length];
                HTMLStream.Read(memBytes, 0, (Int32)HTMLStream.Length);
                String HTMLData = System.Text.Encoding.GetEncoding("utf-8").GetString(memBytes, 0, (Int32)HTMLStream.Length);
            }
        }

        /// <summary>
        /// Checks every selected file before adding any; the first failure alerts and drops the
        /// whole selection.
        /// </summary>
        private void cmdAddFiles_Click(Object sender, RoutedEventArgs e) {
            if (_isUploading) { return; }

            var openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog() == false) { return; }

            Int32 maxPathLength;
            Char illegalCharacter;

            foreach (FileInfo file in openFileDialog.Files) {
                // Example: with a projected folder length of 200, a 61-character name gives 261
                // and is refused with a stated limit of 61. A 60-character name gives exactly 260
                // and passes.
                if (file.Name.Length + _projectedDestinationFolderLength > 260) {
                    maxPathLength = 261 - _projectedDestinationFolderLength;
                    HtmlPage.Window.Alert("The file " + file.Name + " of " + file.Name.Length
                                          + " characters is too long. The fully qualified file name must be less than " + maxPathLength + " characters.");
                    return;
                }

                // The comparison uses the exact, case-sensitive name.
                if (_filesNameList.Contains(file.Name)) {
                    HtmlPage.Window.Alert(String.Format("A file with the name, {0}, is already in the list.", file.Name));
                    return;
                }

                for (Int32 i = 0; i < _illegalCharacters.Length; i++) {
                    illegalCharacter = _illegalCharacters[i];
                    if (file.Name.IndexOf(illegalCharacter) != -1) {
                        HtmlPage.Window.Alert(String.Format("The file \"{0}\" contains the illegal character \"{1}\"", file.Name, illegalCharacter));
                        return;
                    }
                }
            }

            Int32 fileindex = 0;

            // The batch array is replaced by this selection, so only these files are sent; earlier
            // items stay in the list.
            _filesUploading = new FileListItem[openFileDialog.Files.Count()];

            foreach (FileInfo file in openFileDialog.Files) {
                FileListItem item = new FileListItem(this);
                item.SetProperties(file);

                lstFiles.Items.Add(item);
                _filesNameList.Add(file.Name);

                _filesUploading[fileindex] = item;
                // Selected files add to the progress denominator, not to the size shown, which
                // grows only as chunks are confirmed.
                _totalUploadKBOverallCurrent += item.FileSize;
                _totalFiles++;
                fileindex++;

                item.Deleted += item_Deleted;
            }

            // On the first selection into an empty list, the first item whose name ends in wmv
            // becomes the main file; if there is none, the first list item does.
            if (_isFirstFileAdd) {
                _isFirstFileAdd = false;
                Boolean setWmv = false;
                foreach (FileListItem item in lstFiles.Items.OfType<FileListItem>()) {
                    if (item.FileName.EndsWith("wmv", StringComparison.InvariantCultureIgnoreCase)) {
                        setWmv = true;
                        item.SetMainFile(true);
                        break;
                    }
                }

                if (!setWmv && lstFiles.Items.Count > 0) {
                    ((FileListItem)lstFiles.Items[0]).SetMainFile(true);
                }
            }

            // This is reached only when no batch was running on entry, so the new files start
            // uploading without pressing upload.
            if (_isUploading) {
                return;
            }

            _isUploading = true;
            UploadFiles();
        }
        #endregion

        #region Item and File Manipulation
        /// <summary>
        /// Deleting is refused during a batch, because the batch indexes into _filesUploading and
        /// updates the running totals.
        /// </summary>
        private void item_Deleted(Object sender, EventArgs e) {
            if (_isUploading) {
                return;
            }

            if (sender.GetType() != typeof(FileListItem)) {
                return;
            }

            var item = (FileListItem)sender;

            // Stored files need confirmation and come off the stored KB; new local files come off
            // the session totals; links change no KB total.
            if (item.IsExistingFile) {
                Boolean deleteConfirmed = HtmlPage.Window.Confirm("This item has already been uploaded.\n Click OK to remove it from the server.");

                if (!deleteConfirmed) {
                    return;
                }

                _totalUploadKBOverallPrevious -= item.FileSize;
                _totalFiles--;
            } else if (!item.IsLink) {
                _totalFiles--;
                _totalUploadKBProgressive -= item.FileSize;
                _totalUploadKBOverallCurrent -= item.FileSize;
                UpdateTotalKB();
            }

            FileData toRemove = null;
            // Finds the last XML entry whose name matches, ignoring case, and removes it if there
            // is one.
            foreach (FileData file in _fileXml.Files) {
                if (String.Equals(item.FileName, file.FileName, StringComparison.InvariantCultureIgnoreCase)) {
                    toRemove = file;
                }
            }

            if (toRemove != null) {
                _fileXml.Files.Remove(toRemove);
            }

            _filesNameList.Remove(item.FileName);
            lstFiles.Items.Remove(item);

            // If the main file was removed, the first remaining list item and the first XML entry
            // are marked primary.
            if (_filesNameList.Count > 0 && item.IsMainFile) {
                ((FileListItem)lstFiles.Items[0]).IsMainFile = true;
                ((FileListItem)lstFiles.Items[0]).rdoMainFile.IsChecked = true;
                _fileXml.Files[0].IsPrimary = true;
            }

            // The hidden value is written now, and written again by SaveXmlBlob after it marks
            // stored primaries on the UI thread.
            SaveToHiddenInput();
            SaveXmlBlob(false, true);

            if (_filesNameList.Count == 0) {
                _isFirstFileAdd = true;
            }

            UpdatePercentComplete();
        }

        private void AssignNewPrimaryFile(FileListItem item) {
            if (item.IsMainFile && lstFiles.Items.Count > 0) {
                var itemToMark = (FileListItem)lstFiles.Items[0];
                itemToMark.IsMainFile = true;
                itemToMark.UpdateView();
            }
        }

        private void UpdateTotalKB() {
            txtFiles.Text = "Files: " + _totalFiles;

            // Shows stored KB plus KB confirmed this session, so the size grows as chunks finish,
            // not when files are selected.
            if ((_totalUploadKBOverallPrevious + _totalUploadKBProgressive) != 0) {
                txtSize.Text = "Size: " + (_totalUploadKBOverallPrevious + _totalUploadKBProgressive).ToFileSize();
            } else {
                txtSize.Text = "Size: 0 Bytes";
            }
        }
        #endregion

        #region File Uploading
        /// <summary>
        /// Starts a batch by resetting the file index and offsets, starting with 4 KB chunks and
        /// clearing the overwrite flag before the first send.
        /// </summary>
        private void UploadFiles() {
            _uploadFile = 0;
            _uploadOffset = 0;
            _lastOffset = 0;
            _chunkSize = 4 * 1024;
            _startDate = DateTime.Now;
            _lastKbPerSecond = new Queue<Double>();
            _overwriteExistingFile = false;
            UploadFile();
        }

        private void UploadFile() {
            // Past the last batch file, the batch ends: SaveXmlBlob records the files and shows
            // the completion message.
            if (_uploadFile > _filesUploading.Length - 1) {
                SaveXmlBlob(true, false);
                return;
            }

            // Stored files and links have nothing to send, so the loop moves straight to the next
            // index.
            if (_filesUploading[_uploadFile].IsExistingFile || _filesUploading[_uploadFile].IsLink) {
                _uploadFile++;
                UploadFile();
                return;
            }

            // The round-trip timer starts here and is read in request_ResponseReceived to size the
            // next chunk.
            _chunkSendTime = new TimeSpan(DateTime.Now.Ticks);

            try {
                // One helper is created and reused; each SendRequest issues a new web request
                // whose two events handle one chunk.
                if (_request == null) {
                    _request = new HttpRequestResponse(_fullUploadUrl);
                    _request.ContentType = "application/x-www-form-urlencoded";
                    _request.RequestStreamReady += new EventHandler<HttpResponseArgs>(request_RequestStreamReady);
                    _request.ResponseReceived += new EventHandler<HttpResponseArgs>(request_ResponseReceived);
                }

                _request.SendRequest();
            } catch (Exception e) {
                // Dropping the helper and clearing the flag let the user start a new batch.
                _request = null;
                _isUploading = false;
                // The next upload starts with its own first file, so this file's stream is closed.
                if (_fileStream != null) {
                    _fileStream.Close();
                    _fileStream = null;
                }
                HtmlPage.Window.Alert("There was a problem connecting to the upload page:\n" + e.Message + ".");
            }
        }
        #endregion

        #region Data Saving & Processing
        /// <summary>
        /// Queues two UI-thread actions in order. The first reports failed files and drops them.
        /// The second rebuilds the XML entries and, when showMessage is set, ends the batch. With
        /// onlyExisting set, the second action only marks stored primary files.
        /// </summary>
        internal void SaveXmlBlob(Boolean showMessage, Boolean onlyExisting) {
            Dispatcher.BeginInvoke(() => {
                if (_errorMessage != null) {
                    HtmlPage.Window.Alert(_errorMessage);
                    foreach (FileListItem errored in _erroredFiles) {
                        // Failed files leave the list, the totals and the name list, so they can
                        // be selected again.
                        _totalUploadKBProgressive -= errored.PercentComplete * errored.FileSize;
                        _totalUploadKBOverallCurrent -= errored.FileSize;
                        lstFiles.Items.Remove(errored);
                        _totalFiles--;
                        _filesNameList.Remove(errored.FileName);
                    }

                    UpdatePercentComplete();
                    UpdateTotalKB();
                    _errorMessage = null;
                }
            });

            if(_fileXml == null) {  // Handles link only documents
                _fileXml = new FileXml();
            }

            // This runs after the error action and after _fileXml was created above, so it sees a
            // non-null object with the failed items gone.
            Dispatcher.BeginInvoke(() => {
                FileData fd;
                Int32 i;

                foreach (FileListItem uploaded in lstFiles.Items.OfType<FileListItem>()) {
                    // A stored main file only has its entry marked primary; other stored files are
                    // left as they are.
                    if (uploaded.IsExistingFile && uploaded.IsMainFile) {
                        foreach (FileData existingFile in _fileXml.Files) {
                            if (uploaded.FileName == existingFile.FileName) {
                                existingFile.IsPrimary = true;
                            }
                        }
                        continue;
                    }

                    // New items, local or link, are rewritten on every save; any entry with the
                    // same name is dropped first, so repeated saves do not duplicate it.
                    if (!onlyExisting && !uploaded.IsExistingFile) {
                        fd = new FileData();

                        for (i = 0; i < _fileXml.Files.Count; i++) {
                            if (String.Equals(_fileXml.Files[i].FileName, uploaded.FileName, StringComparison.InvariantCultureIgnoreCase)) {
                                _fileXml.Files.Remove(_fileXml.Files[i]);
                            }
                        }

                        fd.FileAction = FileAction.Save;
                        fd.FileType = uploaded.IsLink ? FileType.Reference : FileType.Local;
                        fd.FileSize = uploaded.FileSize.ToString();
                        fd.FileName = uploaded.FileName;
                        fd.IsPrimary = uploaded.IsMainFile;
                        _fileXml.Files.Add(fd);
                    }
                }

                SaveToHiddenInput();

                if (showMessage) {
                    // Example: if all 3 files of a batch failed, the failed list holds 3 and no
                    // completion message appears; with 2 failures the message appears.
                    if (_erroredFiles == null || (_filesUploading.Length != _erroredFiles.Count)) {  // Only show complete if not all files errored
                        HtmlPage.Window.Alert("Uploading is Complete.\nYou can now continue saving the item.");
                    }

                    // Clearing the flag here, after the queued work, is what reopens adding,
                    // deleting and uploading.
                    _isUploading = false;
                    _erroredFiles = null;

                    if (_filesNameList.Count == 0) {
                        _isFirstFileAdd = true;
                    }
                }
            });
        }
        
        internal void SaveToHiddenInput() {
            // The saved total is the stored KB plus the KB confirmed this session.
            _fileXml.TotalFilesSizeInKb = (_totalUploadKBOverallPrevious + _totalUploadKBProgressive).ToString();
            String serializedXml = FileXml.Serialize(_fileXml);

            // Line breaks are removed and the text is HTML-encoded before it becomes an attribute
            // value.
            serializedXml = serializedXml.Replace("\n", String.Empty).Replace("\r", String.Empty);
            serializedXml = HttpUtility.HtmlEncode(serializedXml);

            HtmlPage.Document.GetElementById("__LASTFOCUS").SetAttribute("value", serializedXml);
        }
        #endregion

        #region HttpRequest Events
        /// <summary>
        /// Builds the form body for the next chunk of the current file; it runs inside the
        /// request-stream callback started by SendRequest.
        /// </summary>
        private void request_RequestStreamReady(Object sender, HttpResponseArgs e) {
            FileListItem fileItem = _filesUploading[_uploadFile];

            var chunkSize = _chunkSize;
            // The chunk start is saved for the response handler, and its offset text is taken
            // before _uploadOffset moves.
            _lastOffset = _uploadOffset;
            var currentOffset = _uploadOffset.ToString();
            var eof = false;
            if (_fileStream == null) {
                _fileStream = fileItem.File.OpenRead();
            }

            // Example: length 10000, offset 8192, chunk 4096 gives 12288, which is past the end,
            // so this is the last chunk and 1808 bytes are sent. An exact fit also sets eof.
            if (_uploadOffset + chunkSize >= _fileStream.Length) {
                eof = true;
                Int32 remainder = (Int32)_fileStream.Length - _uploadOffset;
                chunkSize = chunkSize < remainder ? chunkSize : remainder;
            }

            var data = new Byte[chunkSize];

            _fileStream.Seek(_uploadOffset, SeekOrigin.Begin);
            _fileStream.Read(data, 0, chunkSize);

            // The bytes travel as Base64 text, so each chunk grows by about a third on the wire.
            var result = Convert.ToBase64String(data, 0, chunkSize);
            // The offset moves now, before the server confirms the chunk.
            _uploadOffset += chunkSize;
            e.Body = String.Format("fileName={0}&data={1}&offset={2}&isEof={3}&overwrite={4}&__REQUESTDIGEST={5}",
                                   Path.Combine(_uploadPath, fileItem.FileName), result, currentOffset, eof.ToString().ToLower(),
                                   _overwriteExistingFile.ToString().ToLower(), _formDigest);
        }

        /// <summary>
        /// Handles the server reply to a chunk. It records failures, credits progress, moves to the
        /// next file or resumes, tunes the chunk size and then sends the next chunk.
        /// </summary>
        private void request_ResponseReceived(Object sender, HttpResponseArgs e) {
            Dictionary<String, String> parameters = ParseParameters(e.Body);

            // A missing success key makes the indexer throw; any value other than true counts as a
            // failure.
            if (parameters["success"] == null || parameters["success"] != "true") {
                if (!parameters.ContainsKey("error")) {
                    _errorMessage = "An unkown error occured during upload.";
                } else if (_errorMessage == null) {
                    // Only the first failure that has error text sets the header; each failure
                    // then appends the current file name.
                    _errorMessage = "Upload Error: \n" + HttpUtility.UrlDecode(parameters["error"] + "\nFile(s): ");
                }

                if (_erroredFiles == null) {
                    _erroredFiles = new List<FileListItem>();
                }

                _errorMessage = _errorMessage + "\n" + _filesUploading[_uploadFile].FileName;
                _erroredFiles.Add(_filesUploading[_uploadFile]);
            }

            // nextOffset is the server's offset for this file and is read on success and failure
            // alike.
            var nextOffsetString = parameters["nextOffset"];
            var result = Int32.Parse(nextOffsetString);

            var fileItem = _filesUploading[_uploadFile];
            // Example: after a 4096-byte chunk from offset 8192, _uploadOffset is 12288, so 12 KB
            // count as transferred and 4 KB are added to the session total.
            var kbTransfered = _uploadOffset / 1024.0;
            fileItem.UpdatePercentComplete(kbTransfered / fileItem.FileSize);

            var kbDifference = kbTransfered - (_lastOffset / 1024.0);
            _totalUploadKBProgressive += kbDifference;
            UpdatePercentComplete();

            // Completion compares KB sent with the item's FileSize, so FileSize is treated as KB.
            if (kbTransfered >= fileItem.FileSize) {
                /* The file transfered completely, continue with the next one */
                _uploadFile++;
                _uploadOffset = 0;
                _overwriteExistingFile = false;
                if (_fileStream != null) {
                    _fileStream.Close();
                    _fileStream = null;
                }
            } else if (result > _uploadOffset) {
                Boolean resume = HtmlPage.Window.Confirm(String.Format("The file, {0}, has been partially uploaded. Click OK to resume this upload, or CANCEL to replace it.", 
                                                                       fileItem.FileName));
                if (resume) {
                    _totalUploadKBProgressive += (result - _uploadOffset) / 1024.0;
                    UpdatePercentComplete();
                    _uploadOffset = result;
                } else {
                    _overwriteExistingFile = true;
                    _uploadOffset = 0;
                }
            }

            // Measures the round trip since UploadFile started this chunk.
            TimeSpan timeToSendChunk = new TimeSpan(DateTime.Now.Ticks) - _chunkSendTime;

            // Under 1 s the chunk doubles up to 2 MB; over 2 s it halves down to 4 KB; otherwise
            // it stays the same. Starting at 4 KB, nine fast chunks reach 2 MB. An offset of 0,
            // after a file ends or a replace, leaves the size unchanged.
            if (_uploadOffset > 0 && timeToSendChunk.TotalSeconds < 1) {
                _chunkSize *= 2;
                if (_chunkSize > 2 * 1024 * 1024) {
                    _chunkSize = 2 * 1024 * 1024;
                }
            } else if (_uploadOffset > 0 && timeToSendChunk.TotalSeconds > 2) {
                _chunkSize /= 2;
                if (_chunkSize < 4 * 1024) {
                    _chunkSize = 4 * 1024;
                }
            }

            // Sends the next chunk or, past the last file, ends the batch.
            UploadFile();
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Queued on the UI thread. Progress is session KB confirmed divided by session KB
        /// selected, and the time left extrapolates the average rate so far.
        /// </summary>
        private void UpdatePercentComplete() {
            Dispatcher.BeginInvoke(() => {
                var percentage = _totalUploadKBProgressive == 0 ? 0 : (_totalUploadKBProgressive / _totalUploadKBOverallCurrent);
                recProgBarPercent.Width = recProgBarTotal.Width * percentage;
                txtProgTotal.Text = "Complete: " + (percentage == 0 ? "0%" : percentage.ToString("##%"));

                if (_totalUploadKBProgressive != 0) {
                    // Example: 300 of 1000 KB done in 30 s gives 700 × 30 / 300 = 70 s, shown as 1
                    // minutes 10 seconds; hours are not shown.
                    TimeSpan time = TimeSpan.FromSeconds((_totalUploadKBOverallCurrent - _totalUploadKBProgressive) * (DateTime.Now - _startDate).TotalSeconds / _totalUploadKBProgressive);
                    if (time < TimeSpan.FromMinutes(1)) {
                        txtProgTime.Text = String.Format("Time Left: {0} seconds", time.Seconds);
                    } else {
                        txtProgTime.Text = String.Format("Time Left: {0} minutes {1} seconds", time.Minutes, time.Seconds);
                    }
                }

                UpdateTotalKB();
            });
        }

        /// <summary>
        /// Splits the reply on &amp; and then on =; values are kept as sent, without URL decoding.
        /// </summary>
        private Dictionary<String, String> ParseParameters(String parameters) {
            var list = new Dictionary<String, String>();

            var splitStrings = parameters.Split('&');
            String[] splitKeyValuePair;
            foreach (var param in splitStrings) {
                splitKeyValuePair = param.Split('=');
                // A segment without = makes the [1] index throw, a repeated key makes Add throw,
                // and text after a second = is dropped.
                list.Add(splitKeyValuePair[0], splitKeyValuePair[1]);
            }

            return list;
        }
        #endregion
    }
}
