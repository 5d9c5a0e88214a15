/*
 * A row control for one file in the upload list. SetProperties fills it from a picked local file
 * and gets the size by opening that file. UpdateView refreshes an item whose properties were set
 * directly, and it hides the progress bars for existing files and links. The main-file radio
 * button keeps IsMainFile in step. Its Checked handler marks the matching entry as primary in the
 * parent Page's shared FileXml and saves that back to the hidden input.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.IO;
using System.Windows.Controls.Primitives;

namespace Silverlight.FileUpload
{
	public partial class FileListItem : UserControl
	{
        public string FileName { get; set; }
		public double FileSize { get; set; }
		public FileInfo File { get; set; }
		public bool IsMainFile { get; set; }
		public double PercentComplete { get; set; }
		public bool IsExistingFile { get; set; }
		public bool IsLink { get; set; }

		public event EventHandler<EventArgs> Deleted;

		public FrameworkElement control;
        private Page _parentPage;

        public FileListItem(Page parentPage)
		{
            _parentPage = parentPage;
			this.InitializeComponent();
			this.rdoMainFile.Checked += (sender, e) => this.IsMainFile = true;
			this.rdoMainFile.Unchecked += (sender, e) => this.IsMainFile = false;

			// Deleted is raised without a null check, so a handler must be attached before the
			// delete button is clicked.
			this.cmdDelete.MouseLeftButtonUp += (sender, e) => { this.Deleted(this, e); };
		}

		public void SetProperties(FileInfo fileInfo)
		{
			this.File = fileInfo;
			this.FileName = fileInfo.Name;
			using (var stream = fileInfo.OpenRead())
			{
                // Dividing the byte length by 1024.0 gives kilobytes as a fraction, which is the
                // unit ToFileSize expects; for example, 1536 bytes becomes 1.5.
                this.FileSize = stream.Length / 1024.0;
				stream.Close();
			}

			this.txtName.Text = this.FileName;
            this.txtSize.Text = this.FileSize.ToFileSize();
		}

		public void UpdateView()
		{
			this.txtName.Text = this.FileName;
            // A size of zero is shown as blank rather than formatted.
            this.txtSize.Text = this.FileSize == 0 ? string.Empty : this.FileSize.ToFileSize();

			if (this.IsExistingFile || this.IsLink)
			{
				if (this.IsMainFile)
				{
					this.rdoMainFile.IsChecked = true;
				}

				this.recComplete.Visibility = Visibility.Collapsed;
				this.recTotal.Visibility = Visibility.Collapsed;
			}
		}

		public void UpdatePercentComplete(double percent)
		{
			this.PercentComplete = percent;
			// percent is a fraction from 0 to 1 that scales the total bar's width. BeginInvoke
			// queues the width change on the UI thread, so this method can be called from another
			// thread.
			this.Dispatcher.BeginInvoke(() => this.recComplete.Width = this.recTotal.Width * percent);
		}

		public void SetMainFile(bool value)
		{
			this.rdoMainFile.IsChecked = value;
			this.IsMainFile = value;
		}

		private void rdoMainFile_Checked(object sender, RoutedEventArgs e)
		{
            foreach (var file in _parentPage._fileXml.Files)
            {
                // Names are compared ignoring case, so every entry whose name matches becomes
                // primary and all other entries are cleared.
                if (string.Equals(this.FileName, file.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    file.IsPrimary = true;

                }
                else
                {
                    file.IsPrimary = false;
                }
            }

            this._parentPage.SaveToHiddenInput();
		}

    }
}
