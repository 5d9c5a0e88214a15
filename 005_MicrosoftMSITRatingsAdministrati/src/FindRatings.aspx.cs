using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using System.Diagnostics;
using Microsoft.Security.Application;

namespace Microsoft.MSIT.Ratings.Administration
{
	public class FindRatings : System.Web.UI.Page
	{
		protected TextBox txtCommentData;
		protected TextBox txtUserData;
		protected DataGrid dgReportData;

		bool _needsRefresh = false;

		/// <summary>
		/// Executed on page load by ASP.NET Framework
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			if (Request.Form["hdnSearch"] != null && Request.Form["hdnSearch"] == "1")
			{
				// Search data has cahnged -- need to rebind
				_needsRefresh = true;
				// A new search resets to the first page, since the old page index may be past the
				// end of the new results.
				dgReportData.CurrentPageIndex = 0;
			}
			else if (Request.Form["hdnRatingRefresh"] != null && Request.Form["hdnRatingRefresh"] == "1")
			{
				// The page was closed from the popup -- rebind
				_needsRefresh = true;
			}

			// Needs to be here to handle the down level because data will not otherwise be populated
			if (_needsRefresh)
			{
				// rebind the grid
				BindData();
			}
		}

		/// <summary>
		/// Executed on the user clicking the btnSearch Button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnSearch_Click(object sender, EventArgs e)
		{
			dgReportData.CurrentPageIndex = 0;
			BindData();
		}

		///<summary>
		/// Redisplays the data after the user has searched by clicking on the page number of the result set
		/// </summary>
		/// <param name="sender"></param> 
		/// <param name="e"></param> 
		protected void dgReportData_PageIndexChanged(Object sender, DataGridPageChangedEventArgs e)
		{
			dgReportData.CurrentPageIndex = e.NewPageIndex;
			BindData();
		}

		/// <summary>
		/// Retrieves and displays the datagrid's data
		/// </summary>
		private void BindData()
		{
			try
			{
				Store.RatingStore store = Utility.RatingStoreEnvironment.GetRatingStore(string.Empty);
				Store.RatingDataService ratingDataService = new Store.RatingDataService(store);
				dgReportData.DataSource = ratingDataService.SearchRatings(txtCommentData.Text.Trim(), txtUserData.Text.Trim(), Utility.RatingStoreEnvironment.SitePath);
				dgReportData.DataBind();
			}
			catch (Exception ex)
			{
				// Log this expection and continue theRating
				Utility.Log(System.Diagnostics.EventLogEntryType.Error, ex.Message);
			}
		}

		/// <summary>
		/// Used to truncate long comments in the datagrid, provides a ... indicator that more commnets exist
		/// </summary>
		/// <param name="input"></param>
		/// <param name="characterLimit"></param>
		/// <returns></returns>
		protected string Truncate(string input, int characterLimit)
		{
			// copy the comment for modification
			string retVal = input;

			// A limit of zero or less turns truncation off, so the whole comment is only encoded.
			if (retVal.Length > characterLimit && characterLimit > 0)
			{
				retVal = retVal.Substring(0, characterLimit);

				// if the next character in the original input was not a space the cut fell inside a word
				if (input.Substring(retVal.Length, 1) != " ")
				{
					// remove partial words
					int lastSpace = retVal.LastIndexOf(" ");
					// With no space in the cut text the word is kept cut off rather than left
					// empty.
					if (lastSpace != -1)
					{
						retVal = retVal.Substring(0, lastSpace);
					}
				}

				// Add trailing elipsis
				retVal += "...";
			}

			// Encoding runs after truncation so that an encoded entity is never split by the cut.
			return AntiXss.HtmlEncode(retVal);

		}
	}
}
