/*
 * Handles each ratings web service request: it picks the entity from the URL, lets it process the
 * request and writes its XML with no-cache headers. Exceptions become HTTP statuses: 400 for
 * malformed calls, 404 for a missing item, 405 for other rating errors and 500 for anything else.
 * Each error response gets a RatingServiceError XML body, and unexpected errors are also written
 * to the event log.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Web;
using System.Web.Caching;
using Microsoft.MSIT.Ratings.Business;
using Microsoft.MSIT.Ratings.Configuration;
using Microsoft.Security.Application;
namespace Microsoft.MSIT.Ratings.Web.WebService
{
    public class HttpHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            //Determine which Entity was requested, after the web's path so that sub-webs are served too.
            string webUrl = Microsoft.SharePoint.SPContext.Current.Web.ServerRelativeUrl;
            // Removing the current web's server-relative path gives sub-webs the same segment
            // layout; the root web '/' is skipped because replacing '/' would strip every slash
            // from the URL.
            Uri requestedUrl = webUrl == "/" ? context.Request.Url : new Uri(context.Request.Url.ToString().Replace(webUrl, string.Empty));
            // With the web path removed, '/_layouts/Service.Ratings/rateditems/src/42' gives
            // segments '/', '_layouts/', 'Service.Ratings/' and 'rateditems/', so index 3 holds
            // the entity name; its trailing slash is dropped and it is lower-cased.
            string entityName = requestedUrl.Segments[3].Replace("/", string.Empty).ToLower(CultureInfo.InvariantCulture);

            IEntity entity = EntityFactory.GetEntity(entityName, context);

            // Clearing first removes anything already buffered, so the body holds only this
            // handler's XML.
            context.Response.Clear();

            // Set the Content-Type header.
            context.Response.ContentType = "text/xml";

            //Set the cachability
            context.Response.Cache.SetCacheability(HttpCacheability.NoCache);

            //Process the request using the Actionable Message from the Logic layer and set the status accordingly.
            string xmlResponse = string.Empty;
            try
            {
                // If this call throws, xmlResponse stays empty, so the final Write adds nothing
                // after the error XML.
                xmlResponse = entity.Process();
                context.Response.StatusCode = 200;
            }
            catch (MalformedServiceCallException malformedServiceCallException)
            {
                SetErrorStatus(context, malformedServiceCallException, 400);
            }
            catch (RatingWebServiceException ratingWebServiceException)
            {
                SetErrorStatus(context, ratingWebServiceException, 405);
            }
            catch(RatingServiceException ratingServiceException)
            {
                int errorCode;

                // Only the item-not-found number maps to 404; every other number gets 405.
                if (ratingServiceException.RatingErrorNumber == (int)RatingServiceException.ExceptionNumber.ItemNotFound)
                {
                    errorCode = 404;
                }
                else
                {
                    errorCode = 405;
                }
                SetErrorStatus(context, ratingServiceException, errorCode);
            }
            catch (Exception e)
            {
                Microsoft.MSIT.Ratings.Utility.Log(EventLogEntryType.Error, string.Format(CultureInfo.InvariantCulture, GlobalConstants.GenericError, e.Message, e.StackTrace));
                // Generic Error
                SetErrorStatus(context, e, 500);
            }

            //Write the output
            context.Response.Write(xmlResponse);
        }

        private static void SetErrorStatus(HttpContext context, Exception e, int status)
        {
            string errorString = string.Empty;
            if (e is RatingServiceException)
            {
                RatingServiceException ratingServiceException = e as RatingServiceException;

                // General-exception errors keep their number but replace the message with the
                // generic text; other numbers pass their own message to the client.
                if (ratingServiceException.RatingErrorNumber == (int)RatingServiceException.ExceptionNumber.GeneralException)
                {
                    errorString = JSError(ratingServiceException.RatingErrorNumber, 
                        GlobalConstants.GenericServiceError, 
                        context.Request.Url.ToString());
                }
                else
                {
                    errorString = JSError(ratingServiceException.RatingErrorNumber, 
                        ratingServiceException.Message, 
                        context.Request.Url.ToString());
                }
            }
            else
            {
                errorString = JSError((int)RatingServiceException.ExceptionNumber.GeneralException,
                    GlobalConstants.GenericServiceError, 
                    context.Request.Url.ToString());
            }

            context.Response.StatusCode = status;
            // The status description carries the raw exception message even when the body shows
            // the generic one.
            context.Response.StatusDescription = e.Message;
            context.Response.Write(errorString);
        }

        private static string JSError(int errorNumber, string errorMsg, string url)
        {
            // The message and URL are XML-encoded so their text cannot alter the error element's
            // structure.
            return string.Format(CultureInfo.InvariantCulture, "<RatingServiceError><number>{0}</number><message>{1}</message><url>{2}</url></RatingServiceError>",
                errorNumber, AntiXss.XmlEncode(errorMsg), AntiXss.XmlEncode(url));
        }
        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler instance for each request.
            get { return false; }
        }

        #endregion
    }
}
