/*
 * Sends HTTP GET requests to the update server and returns each answer through IHttpWebResponse.
 * Each URL is resolved against the UpdateServerUrl app setting. A failed request always leaves as
 * WebErrorException. GetError maps a WebException to an error number, using the server's status
 * code when there is a response and the network status when there is none. Any other exception
 * gets WebErrorExceptionThrown. ConnectedToInternet uses the same path with an empty URL.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using Torlalor.UpdateManager.Errors;

namespace Torlalor.UpdateManager.FCL_Wrappers
{
    /// <summary>A response of the update server.</summary>
    public interface IHttpWebResponse : IDisposable
    {
        DateTime LastModified { get; }
        long ContentLength { get; }
        Stream GetResponseStream();
        void Close();
    }

    /// <summary>Talks to the update server.</summary>
    public interface ICommunicationProvider
    {
        /// <summary>Whether the update server can be reached.</summary>
        bool ConnectedToInternet { get; }

        /// <summary>Requests the whole resource at the given URL.</summary>
        IHttpWebResponse GetWebResponse(string url);

        /// <summary>Requests the resource at the given URL from the given byte on.</summary>
        IHttpWebResponse GetWebResponse(string url, int startLocation);
    }

    /// <summary><see cref="IHttpWebResponse"/> over <see cref="HttpWebResponse"/>.</summary>
    public class HttpWebResponseWrapper : IHttpWebResponse
    {
        private readonly HttpWebResponse _response;

        public HttpWebResponseWrapper(HttpWebResponse response)
        {
            _response = response;
        }

        public DateTime LastModified { get { return _response.LastModified; } }
        public long ContentLength { get { return _response.ContentLength; } }

        public Stream GetResponseStream()
        {
            return _response.GetResponseStream();
        }

        public void Close()
        {
            _response.Close();
        }

        /// <summary>
        /// Closes the response, so a using block over the wrapper releases it just as Close does.
        /// </summary>
        public void Dispose()
        {
            _response.Close();
        }
    }

    /// <summary>
    /// HTTP requests to the update server; relative URLs are resolved against the UpdateServerUrl
    /// setting. A failed request throws <see cref="WebErrorException"/>.
    /// </summary>
    public class CommunicationProvider : ICommunicationProvider
    {
        /// <summary>Milliseconds a request may wait for the server.</summary>
        private const int RequestTimeout = 30000;

        public bool ConnectedToInternet
        {
            get
            {
                try
                {
                    // An empty relative URL resolves to the base address itself. The response is
                    // closed at once because only the fact that the server answered matters.
                    GetWebResponse(string.Empty).Close();
                    return true;
                }
                catch (WebErrorException e)
                {
                    // A server that answers, even with an error page, is reachable.
                    return e.ErrorNumber == (int)MinderUpdateErrors.UpdateFileNotExistError || e.ErrorNumber == (int)DownloadManagerErrors.DM_SERVERERROR;
                }
            }
        }

        public IHttpWebResponse GetWebResponse(string url)
        {
            return GetWebResponse(url, 0);
        }

        public IHttpWebResponse GetWebResponse(string url, int startLocation)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(new Uri(ConfigurationManager.AppSettings["UpdateServerUrl"]), url));
                // Timeout bounds the wait for GetResponse. ReadWriteTimeout bounds each read from
                // the returned stream, so a stalled download also fails after 30 seconds.
                request.Timeout = RequestTimeout;
                request.ReadWriteTimeout = RequestTimeout;
                // Zero or a negative start sends no Range header, so the whole resource is
                // requested.
                if (startLocation > 0)
                {
                    // Asks for the bytes from startLocation to the end. For example, 1000 sends
                    // "Range: bytes=1000-". A server rejecting the range answers 416, which
                    // GetError maps to FailedToReceiveExecutableFileSizeError.
                    request.AddRange(startLocation);
                }
                return new HttpWebResponseWrapper((HttpWebResponse)request.GetResponse());
            }
            catch (WebException e)
            {
                throw new WebErrorException(GetError(e), e);
            }
            catch (Exception e)
            {
                // Covers failures before any request is sent as well, such as a missing
                // UpdateServerUrl setting or a malformed URL.
                throw new WebErrorException(UpdateManagerErrors.WebErrorExceptionThrown, e);
            }
        }

        private static Enum GetError(WebException e)
        {
            // A response exists only when the server answered with an error status. Otherwise the
            // failure happened on the way and is read from e.Status.
            HttpWebResponse response = e.Response as HttpWebResponse;
            if (response != null)
            {
                HttpStatusCode status = response.StatusCode;
                // The error response is closed as soon as its status is read, so it is not left
                // open after the exception leaves.
                response.Close();
                if (status == HttpStatusCode.NotFound)
                {
                    return MinderUpdateErrors.UpdateFileNotExistError;
                }
                if (status == HttpStatusCode.RequestedRangeNotSatisfiable)
                {
                    return MinderUpdateErrors.FailedToReceiveExecutableFileSizeError;
                }
                // Any other status, for example 500 or 403, becomes DM_SERVERERROR, which
                // ConnectedToInternet counts as reachable.
                return DownloadManagerErrors.DM_SERVERERROR;
            }
            switch (e.Status)
            {
                case WebExceptionStatus.Timeout:
                    return MinderUpdateErrors.UpdateDownloadTimeOut;
                case WebExceptionStatus.RequestCanceled:
                    return MinderUpdateErrors.UpdateConnectionCancelled;
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.ConnectionClosed:
                    return MinderUpdateErrors.UpdateNoDataRecieved;
                // Covers other transport failures, such as a failed name lookup or a refused
                // connection. ConnectedToInternet reports these as unreachable.
                default:
                    return UpdateManagerErrors.WebErrorExceptionThrown;
            }
        }
    }
}
