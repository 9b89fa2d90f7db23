/*
 * Describes a failed request as a message key, a status code and flags marking it retriable,
 * fatal, silent or ignorable, with static factories for common failures. TimedOut and NoConnection
 * differ only in message key: by default retriable and fatal, or with forceNonFatal silent,
 * non-retriable and status -1.
 */
namespace BELNEZA.Client
{
	public class ResponseError
	{
		public string message;
		public int statusCode;
		public bool retriable;
		public bool fatal;
		public bool silent;
		public bool ignore;
		/// <summary>
		/// Starts at the client-wide default; no factory here changes it.
		/// </summary>
		public int retryDelaySeconds = Client.DEFAULT_DELAY_RETRY_SECONDS;
		public ResponseError()
		{
		}
		public ResponseError(string message)
		{
			this.message = message;
		}
		public static ResponseError ParsingError()
		{
			return new ResponseError
			{
				message = "ID_ERROR_PARSING_RESPONSE",
				statusCode = 0,
				retriable = true
			};
		}
		public static ResponseError TimedOut(bool forceNonFatal = false)
		{
			ResponseError result = new ResponseError
			{
				message = "ID_ERROR_CANNOT_CONNECT",
				statusCode = 0
			};
			if (forceNonFatal)
			{
				result.retriable = false;
				result.fatal = false;
				result.silent = true;
				// -1 sets the forced non-fatal case apart from the default status of 0.
				result.statusCode = -1;
			}
			else
			{
				result.retriable = true;
				result.fatal = true;
			}
			return result;
		}
		public static ResponseError NoConnection(bool forceNonFatal = false)
		{
			ResponseError result = new ResponseError
			{
				message = "ID_ERROR_CONNECTION_NOT_AVAIL",
				statusCode = 0
			};
			if (forceNonFatal)
			{
				result.retriable = false;
				result.fatal = false;
				result.silent = true;
				result.statusCode = -1;
			}
			else
			{
				result.retriable = true;
				result.fatal = true;
			}
			return result;
		}
		/// <summary>
		/// Unlike the forced non-fatal connection errors, this stays retriable and keeps status 0.
		/// </summary>
		public static ResponseError SilentSocketIOError()
		{
			return new ResponseError
			{
				message = "ID_ERROR_CONNECTION_NOT_AVAIL",
				statusCode = 0,
				retriable = true,
				fatal = false,
				silent = true
			};
		}
		public static ResponseError ServerUnavailable(int statusCode)
		{
			return new ResponseError
			{
				message = "ID_ERROR_SERVER_UNAVAIL",
				statusCode = statusCode,
				retriable = true,
				fatal = true
			};
		}
		/// <summary>
		/// Fatal is left at its default of false.
		/// </summary>
		public static ResponseError Aborted()
		{
			return new ResponseError
			{
				message = "ID_ERROR_ABORTED",
				statusCode = 0,
				retriable = false,
				silent = true
			};
		}
	}
}
