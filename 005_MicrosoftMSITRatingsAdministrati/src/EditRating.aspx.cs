using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.Security.Application;

namespace Microsoft.MSIT.Ratings.Administration
{
	public class EditRating : System.Web.UI.Page
	{
		protected Label lblUserName;
		protected Label lblUserNameValue;
		protected Label lblUserJobRole;
		protected Label lblUserJobRoleValue;
		protected Label lblRatingId;
		protected Label lblRatingIdValue;
		protected Label lblNamespace;
		protected Label lblNamespaceValue;
		protected Label lblRating;
		protected Label lblRatingValue;
		protected Label lblItemID;
		protected Label lblItemIDValue;
		protected Label lblCreatedDate;
		protected Label lblCreatedDateValue;
		protected Label lblRatingComment;
		protected TextBox txtRatingCommentValue;
		protected Button btnSubmit;

		protected string PopUpClosure = string.Empty;

		// _ratingId is set to an invalid id because the intial query parm:RatingId represents a string value that may or may not convert to a valid int32 value
		private Int32 _ratingId = -1;

		/// <summary>
		/// Executed on page load by ASP.NET Framework
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void Page_Load(object sender, EventArgs e)
		{
			string ratingIdString = Request.QueryString["RatingId"];
			string ratingNamespace = Request.QueryString["Namespace"];

			if (!string.IsNullOrEmpty(ratingIdString))
			{
				// A non-numeric RatingId makes Convert.ToInt32 throw here, before the range check
				// below runs.
				_ratingId = Convert.ToInt32(ratingIdString);
			}

			// Zero and negative ids, including the -1 default when RatingId is absent, are treated
			// as having no data.
			if (_ratingId > 0)
			{
				// The form is only filled on the first request, so a postback keeps the comment
				// the user typed instead of reloading the stored one.
				if (!Page.IsPostBack)
				{
					GetRatingData(_ratingId, ratingNamespace);
				}
			}
			else
			{
				Response.Write("There is no Rating data available for Ratingid " + _ratingId.ToString());
			}
		}

		/// <summary>
		/// Executed on the user clicking the btnSubmit Button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void btnSubmit_Click(object sender, EventArgs e)
		{

			// Save the data back to the rating store
			if (SaveRatingData(_ratingId, txtRatingCommentValue.Text.Trim()))
			{
				// The script in PopUpClosure is set only on success, so the popup stays open when
				// the save fails.
				PopUpClosure = "ClosePopUp('true');";
			}
			else
			{
				Response.Write("An error occured while updating the comments.");
			}
		}

		protected void btnDelete_Click(object sender, EventArgs e)
		{
			// Delete the rating
			if (DeleteRatingData(_ratingId))
			{
				// The popup closes only after a successful delete; on failure it stays open with
				// the error text.
				PopUpClosure = "ClosePopUp('true');";
			}
			else
			{
				Response.Write("An error occured while deleting the rating.");
			}
		}

		/// <summary>
		/// Saves that data to the rating store
		/// </summary>
		/// <param name="ratingId">The rating store's ratingId to update</param>
		/// <param name="comment">The new commentvalue</param>
		/// <returns>true if successful; false otherwise</returns>
		bool SaveRatingData(int ratingId, string comment)
		{
			try
			{
				// The namespace comes from the label filled on the first load, not from the query
				// string, so a postback reuses what was shown.
				using (Business.Rating theRating = Business.RatingContentSource.GetRating(lblNamespaceValue.Text, ratingId))
				{
					// The form digest is checked before the comment is changed, so a request
					// without a valid digest throws and is logged before Update can run.
					SPUtility.ValidateFormDigest();
					theRating.Comment = comment;
					theRating.Update();
				}
				return true;
			}
			catch (Exception ex)
			{
				// Log this expection and continue theRating
				Utility.Log(System.Diagnostics.EventLogEntryType.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Deletes the rating from the rating store
		/// </summary>
		/// <param name="ratingId"></param>
		/// <returns>true if successful; false otherwise</returns>
		bool DeleteRatingData(int ratingId)
		{
			try
			{
				// The namespace and item id labels only hold values if GetRatingData succeeded on
				// the first load; otherwise the lookup gets their empty or design-time text.
				using (Business.RatedItem item = Business.RatingContentSource.GetItem(lblNamespaceValue.Text, lblItemIDValue.Text))
				{
					// As on save, a request without a valid form digest throws and is logged before
					// the rating is deleted.
					SPUtility.ValidateFormDigest();
					item.Ratings.DeleteById(ratingId);
				}
				return true;
			}
			catch (Exception ex)
			{
				// Log this expection and continue theRating
				Utility.Log(System.Diagnostics.EventLogEntryType.Error, ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Retrieves the data to populate the form
		/// </summary>
		/// <param name="ratingId">the ratingId being modified</param>
		void GetRatingData(int ratingId, string ratingNamespace)
		{
			try
			{
				using (Business.Rating theRating = Business.RatingContentSource.GetRating(ratingNamespace, ratingId))
				{
					// If the rating or its Account is missing, the exception is logged and the
					// labels keep their current text.
					lblRatingIdValue.Text = theRating.RatingId.ToString();
					lblNamespaceValue.Text = theRating.Namespace;
					lblUserNameValue.Text = theRating.Account.DisplayName;
					lblUserJobRoleValue.Text = theRating.Account.JobRole;
					lblRatingValue.Text = theRating.RatingValue.ToString();
					lblItemIDValue.Text = theRating.ItemId;
					lblCreatedDateValue.Text = theRating.CreatedDate.ToShortDateString();
					txtRatingCommentValue.Text = theRating.Comment;
				}
			}
			catch (Exception ex)
			{
				// Log this expection and continue theRating
				Utility.Log(System.Diagnostics.EventLogEntryType.Error, ex.Message);
			}
		}

	}
}
