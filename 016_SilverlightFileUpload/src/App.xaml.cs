/*
 * Starts the upload control. On startup it reads three named init parameters from the host page
 * and passes them to the Page that becomes the root visual; any parameter that is absent stays
 * null. Unhandled exceptions are shown in a browser alert and then marked handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Silverlight.FileUpload
{
	public partial class App : Application
	{

		public App()
		{
			this.Startup += this.Application_Startup;
			this.Exit += this.Application_Exit;
			this.UnhandledException += this.Application_UnhandledException;

			this.InitializeComponent();
		}

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			string uploadPage = null;
			string nfsXmlBlobHiddenFieldName = null;
            string projectedDestinationFolderLength = null;

			// Keys are matched exactly and case-sensitively, and any other key is ignored.
			foreach (var param in e.InitParams)
			{
				if (param.Key == "uploadPage")
				{
					uploadPage = param.Value;
				}
				if (param.Key == "nfsXmlBlobHiddenFieldName")
				{
					nfsXmlBlobHiddenFieldName = param.Value;
				}
                if (param.Key == "projectedDestinationFolderLength")
                {
                    projectedDestinationFolderLength = param.Value;
                }
			}

			this.RootVisual = new Page(uploadPage, nfsXmlBlobHiddenFieldName, projectedDestinationFolderLength);
		}

		private void Application_Exit(object sender, EventArgs e)
		{
		}

		private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
		{
			System.Windows.Browser.HtmlPage.Window.Alert("Application Error Occured: "
				+ e.ExceptionObject.Message
				+ ". If the error occured while uploading a file please refresh the page and try again.");

			// Marking the exception handled keeps the runtime from shutting the application down
			// after the alert.
			e.Handled = true;
		}
	}
}
