/*
 * Base class for the API controllers. It gives each controller a logger named after its concrete
 * type, plus helpers that turn a status code and body into an HttpResponseMessage. The
 * string-message helpers build an error-shaped body through Request.CreateErrorResponse. The list
 * and generic helpers serialize the given value through Request.CreateResponse. Every helper reads
 * Request, so it only works while an action is handling a request.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CALNELIA.Utility.Exception;
using NLog;

namespace CALNELIA.Web.Controllers.API
{
    public class BaseApiController : ApiController
    {
        protected Logger Log { get; private set; }

        protected BaseApiController()
        {
            // GetType() returns the derived controller's type, so each subclass logs under its own
            // full name rather than under this base class.
            Log = LogManager.GetLogger(GetType().FullName);
        }

        #region Http Request Responses


        protected HttpResponseMessage InternalServerErrorResponse(string message = "Internal Server Error", Exception ex = null)
        {
            return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, message);
        }

        protected HttpResponseMessage InternalServerErrorResponse(IList<string> message, Exception ex = null)
        {
            return Request.CreateResponse(HttpStatusCode.InternalServerError, message);
        }

        /// <summary>
        /// The Unauthorized, BadRequest, NotFound, string Forbidden and string SuccessRequest
        /// helpers all route through here, so their bodies hold the message wrapped in an
        /// HttpError.
        /// </summary>
        protected HttpResponseMessage ClientRequestErrorResponse(HttpStatusCode statusCode, string message = "40X Error Request")
        {
            return Request.CreateErrorResponse(statusCode, message);
        }

        protected HttpResponseMessage UnauthorizedResponse(string message = "401 Unauthorized")
        {
            return ClientRequestErrorResponse(HttpStatusCode.Unauthorized, message);
        }

        protected HttpResponseMessage BadRequestResponse(string message = "400 BadRequest")
        {
            return ClientRequestErrorResponse(HttpStatusCode.BadRequest, message);
        }

        /// <summary>
        /// The status is 200, but the body is built by the error helper, so it is an HttpError
        /// object holding the message, which is empty by default.
        /// </summary>
        protected HttpResponseMessage SuccessRequestResponse(string message = "")
        {
            return ClientRequestErrorResponse(HttpStatusCode.OK, message);
        }

        protected HttpResponseMessage SuccessRequestResponse(IList<string> message)
        {
            return Request.CreateResponse(HttpStatusCode.OK, message);
        }

        protected HttpResponseMessage NotFoundResponse(string message = "404 Resource Not Found")
        {
            return ClientRequestErrorResponse(HttpStatusCode.NotFound, message);
        }

        protected HttpResponseMessage ForbiddenResponse(string message = "403 Forbidden")
        {
            return ClientRequestErrorResponse(HttpStatusCode.Forbidden, message);
        }

        protected HttpResponseMessage ForbiddenResponse(IList<string> message)
        {
            return Request.CreateResponse(HttpStatusCode.Forbidden, message);
        }

        protected HttpResponseMessage SuccessResponse<T>(T value)
        {
            return Request.CreateResponse(HttpStatusCode.OK, value);
        }

        protected HttpResponseMessage SuccessAcceptedResponse<T>(T value)
        {
            return Request.CreateResponse(HttpStatusCode.Accepted, value);
        }

        /// <summary>
        /// Delete and update both answer 204 with no body; creation answers 201, also without a
        /// body.
        /// </summary>
        protected HttpResponseMessage SuccessDeleteResponse()
        {
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }

        protected HttpResponseMessage SuccessCreatedResponse()
        {
            return Request.CreateResponse(HttpStatusCode.Created);
        }

        protected HttpResponseMessage SuccessUpdateResponse()
        {
            return Request.CreateResponse(HttpStatusCode.NoContent);
        }
        #endregion
    }
}
