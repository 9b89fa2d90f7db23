/*
 * Builds and sends one client request, with retries. Chained setters set options, headers and
 * body, and Get or Post stores the method and calls Send. Send picks a transport (forced socket,
 * forced HTTP, an open socket, else HTTP) and wraps the caller's callback in middleware. That
 * middleware drops ignored errors, reports cancellation, and schedules retries through EasyTimer
 * back onto the main thread. Otherwise it records response time and queues delivery on the main
 * thread after RequestDone and the after-response middleware run. The shared _done flag keeps the
 * caller's callback from running more than once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using BestHTTP.SocketIO.Events;
using Hail.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using OZ;
using UnityEngine;


namespace BELNEZA.Client
{
    /// <summary>
    /// Socket message envelope: the builder's headers and body are serialized together as one JSON
    /// object.
    /// </summary>
    public class Payload
    {
        public object body;

        public Dictionary<string, string> headers = new Dictionary<string, string> ();

        public Payload(Dictionary<string, string> headers, object body)
        {
            this.headers = headers;
            this.body = body;
        }
    }

    public class RequestBuilder
    {

        #region Private Memebers

        private static string GET = "GET";
        private static string POST = "POST";
        private static string PUT = "PUT";
        private static string DELETE = "DELETE";

        /// <summary>
        /// Set once in the constructor as "&lt;unix seconds&gt;-&lt;random&gt;" and exposed as
        /// RequestId.
        /// </summary>
        private string _id;
        private Client _client;
        private string _path;
        private string _method;
        private object _body;

        private bool _background = false;
        private bool _blocking = false;
        private string _rawBody;

        /// <summary>
        /// Number of sends started; Send increments it before each transport call, and it scales
        /// both the retry delay and the timeout growth.
        /// </summary>
        private int _attempt;
        private List<string> _completedAttempts = new List<string>();

        private bool _canceled;
        private bool _forceHttp;
        private bool _forceSocket;
        private OnDownloadProgressDelegate _downloadProgressDelegate = null;
        private bool _rawResponse;

        private Dictionary<string, string> _headers = new Dictionary<string, string>();
        /// <summary>
        /// When _attempt has reached this value, Send reports a timed-out error instead of sending.
        /// </summary>
        private int _maxAttempts = Client.MAX_ATTEMPTS;
        /// <summary>
        /// Per-attempt timeout in milliseconds, used for the HTTP request and connect timeouts and
        /// for the socket timer; Send raises it on each retry.
        /// </summary>
        private int _timeoutMs = Client.DEFAULT_TIMEOUT_MS;
        private string _analyticsTarget = "placeholder";
        #endregion

        #region Constructor

        public RequestBuilder(Client client, string path)
        {
            // Whole seconds since the Unix epoch; Random.Range with int arguments excludes the
            // upper bound, so the suffix runs from 100 to 99999, as in "<seconds>-4821".
            long epoch = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0 , 0, DateTimeKind.Utc)).TotalSeconds;
            var requestId = epoch + "-" + UnityEngine.Random.Range(100, 100000);
            _id = requestId;

            _client = client;
            _path = path;
        }

        #endregion

        #region Getters

        public string RequestId
        {
            get { return _id; }
        }

        public string Path
        {
            get { return _path; }
        }

        public bool IsBackground
        {
            get { return _background; }
        }

        public bool IsBlocking
        {
            get { return _blocking; }
        }

        public string Method
        {
            get { return _method; }
        }

        public string Host
        {
            get { return _client.URI; }
        }

        public string GetAnalyticsTarget
        {
            get { return _analyticsTarget; }
        }

        public int Attempt
        {
            get { return _attempt; }
        }

        public bool ForceNonFatal
        {
            get; private set;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Replaces any earlier value for the same key; values are stored through ToString, so a
        /// null value throws.
        /// </summary>
        public RequestBuilder Header(string key, object value)
        {
            if (_headers.ContainsKey (key)) {
                _headers.Remove (key);
            }
            _headers.Add(key, value.ToString());
			return this;
        }

        /// <summary>
        /// Stores the method and sends at once, so all options must be set before this call.
        /// </summary>
        public void Get<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            _method = GET;
            Send<T>(callback);
        }

        public void Post<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            _method = POST;
            Send<T>(callback);
        }

        public RequestBuilder Body(object obj)
        {
            _body = obj;
            return this;
        }

        /// <summary>
        /// Serializes the body with enums written as their names.
        /// </summary>
        public string BodyStr()
        {
            return JsonConvert.SerializeObject(_body, new StringEnumConverter());
        }

        public RequestBuilder Background()
        {
            _background = true;
            return this;
        }

        public RequestBuilder ForceHTTP()
        {
            _forceHttp = true;
            return this;
        }

        public RequestBuilder ForceSocket()
        {
            _forceSocket = true;
            return this;
        }

        public RequestBuilder Blocking()
        {
            _blocking = true;
            return this;
        }

        public RequestBuilder AnalyticsTarget(string target)
        {
            _analyticsTarget = target;
            return this;
        }

        public RequestBuilder MaxAttempts(int max)
        {
            _maxAttempts = max;
            return this;
        }

        /// <summary>
        /// Takes seconds and stores milliseconds: Timeout(10) gives 10000 ms for the first attempt.
        /// </summary>
        public RequestBuilder Timeout(int timeoutSeconds)
        {
            _timeoutMs = timeoutSeconds * 1000;
            return this;
        }

        public RequestBuilder ForceNonFatalRequest()
        {
            ForceNonFatal = true;
            return this;
        }

        public RequestBuilder DownloadProgresss(OnDownloadProgressDelegate progressDelegate)
        {
            _downloadProgressDelegate = progressDelegate;
            return this;
        }

        public RequestBuilder RawResponse()
        {
            _rawResponse = true;
            return this;
        }

        /// <summary>
        /// Only sets a flag; a send in flight goes on, and Aborted is reported when its result
        /// reaches the middleware callback.
        /// </summary>
        public void Cancel ()
        {
            _canceled = true;
        }

        public bool IsCanceled ()
        {
            return _canceled;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Set once a final result has been handled; the middleware callback and the retry timer
        /// check it and stop.
        /// </summary>
        private bool _done = false;

        private void Send<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            // Waits on a timer thread and then, unless the request has already finished, queues a
            // new Send on the main thread.
            Action<int> _retry = delegate(int delaySeconds) {
                EasyTimer.SetTimeout(delegate {
                    if (_done) return;
                    MainThreadManager.Instance.QueueEvent(delegate
                    {
                        Send<T>(callback);
                    });
                }, delaySeconds * 1000);
            };

            if (_attempt > 0)
            {
                // The growth compounds because _timeoutMs is overwritten: with base B and factor
                // f, attempt 2 uses B(1+f) and attempt 3 uses B(1+f)(1+2f), each truncated to int.
                _timeoutMs = (int)(_timeoutMs + _timeoutMs * _attempt * Client.TIMEOUT_ATTEMPT_FACTOR);
            }

            float startTime = 0f;
            // The clock is read through the main-thread queue, so startTime is the moment that
            // queued read runs, not the moment of this call.
            GetRealtime(delegate(float time) {
                startTime = time;
            });

            // May run on a timer or network thread, which is why the end-time read and the final
            // delivery are queued on the main thread.
            Action<ResponseError, T> middlewareCallback = delegate(ResponseError err, T res) {

                if (_done) {
                    return;
                }

                // Ignored errors return without setting _done, which leaves the request open for a
                // later result or timeout.
                if (err != null && err.ignore) {
                    return;
                }

                // Cancellation is checked only here, when a result arrives, and Aborted goes
                // straight to the caller rather than through the main-thread queue.
                if (_canceled) {
                    _done = true;
                    callback(BELNEZA.Client.ResponseError.Aborted(), null);
                    return;
                }

                // Linear back-off: with retryDelaySeconds 2, the retry after attempt 1 waits 2 s
                // and the retry after attempt 2 waits 4 s.
                if (err != null && err.retriable && _attempt < _maxAttempts)
                {
                    _retry(err.retryDelaySeconds * _attempt);
                    return;
                }
                _done = true;

                GetRealtime(delegate(float time) {
                    if (_client == null) {
                        return;
                    }
                    if (res == null) {
                        return;
                    }
                    // Client-measured round trip in milliseconds, paired with the server's
                    // reported processing time; skipped when there is no response object.
                    _client.AddResponseTime((time - startTime) * 1000f, res.ProcessingTimeMS);
                });

                MainThreadManager.Instance.QueueEvent (delegate {
                    if (res != null) {
                        res.OriginalRequest = this;
                    }

                    // Errors from background requests are marked silent before the client, the
                    // middleware and the caller see them.
                    if (err != null && IsBackground) {
                        err.silent = true;
                    }

                    _client.RequestDone(this);
                    _client.Middleware.ExecuteAfterResponse(err, res);

                    if(err != null) {
                        
                        callback (err, null);
                    }
                    else {

                        callback(null, res);
                    }
                });
            };

            // Since a retry happens only while _attempt is below the limit, this is reached at
            // entry only when the limit is zero or less; MaxAttempts(0) fails with no network
            // call.
            if(_attempt >= _maxAttempts)
            {
                middlewareCallback (ResponseError.TimedOut(this.ForceNonFatal), null);
                return;
            }

            // The before-request middleware runs on every attempt, retries included.
            _client.Middleware.ExecuteBeforeRequest(this);
            _attempt++;


            // The transport is chosen on the main thread at send time, so a retry can move from
            // socket to HTTP if the socket has closed in the meantime.
            Action startSendMethod = delegate () {
                MainThreadManager.Instance.QueueEvent(delegate () {
                    if (_forceSocket) {
                        SendSocketMessage<T>(middlewareCallback);
                    }
                    else if (_forceHttp) {
                        SendHTTP<T>(middlewareCallback);
                    }
                    else if (_client.Socket != null && _client.Socket.IsOpen) {
                        SendSocketMessage<T>(middlewareCallback);
                    }
                    else {
                        SendHTTP<T>(middlewareCallback);
                    }
                });
            };
            startSendMethod();
        }

        private void GetRealtime(Action<float> callback) {
            MainThreadManager.Instance.QueueEvent(delegate {
                var time = Time.realtimeSinceStartup;
                callback(time);
            });
        }

        private void SendHTTP<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
			// Any method other than POST, PUT or DELETE is sent as GET.
			string uri = _client.URI + _path;
			HTTPMethods method = HTTPMethods.Get;
            if (_method == POST) method = HTTPMethods.Post;
            if (_method == PUT) method = HTTPMethods.Put;
            if (_method == DELETE) method = HTTPMethods.Delete;

            // GET bodies become query parameters: the body is turned into a dictionary through
            // JSON and each entry appended. Path "/p" with body {a:1,b:"x"} gives "/p?a=1&b=x",
            // and a "?" already in the URI makes the first separator "&".
            if (_method == GET && _body != null) {
                var str = JsonConvert.SerializeObject(_body);
                var bodyDict = JsonConvert.DeserializeObject<Dictionary<String, object>>(str);
                foreach (KeyValuePair<string, object> left in bodyDict)
                {
                    if (!uri.Contains("?"))
                    {
                        uri += "?";
                    }
                    else
                    {
                        uri += "&";

                    }
                    uri += left.Key + "=" + left.Value;
                }
            }

            var request = new HTTPRequest(new Uri(uri), method, delegate(HTTPRequest req, HTTPResponse res)
            {
                // Any 5xx status becomes ServerUnavailable before the request state is examined,
                // so such a response never reaches the JSON parser.
                if(res != null && res.StatusCode >= 500) {
                    callback(ResponseError.ServerUnavailable(res.StatusCode), null);
                    return;
                }

                switch (req.State)
                {
                    case HTTPRequestStates.Finished:
                        // Raw mode skips JSON parsing and returns a wrapper whose httpResponse
                        // holds the HTTP response.
                        if (_rawResponse) {
                            var response = new BaseResponseWrapper();
                            response.httpResponse = res;
                            callback(null, (T)Convert.ChangeType(response, typeof(T)));
                            return;
                        }
						ResponseDeserializer.DeserializeHTTPResponse<T>(this, res.DataAsText, delegate(ResponseError err, T obj) {
							if(err != null) {
								callback(err, null);
							}
							else {
								callback(null, obj);
							}
						});
                        break;
                    // Transport failures map to NoConnection, aborts to Aborted, and both timeout
                    // states to TimedOut; whether each is retried depends on the error's retriable
                    // flag.
                    case HTTPRequestStates.Error:
                        callback(ResponseError.NoConnection(this.ForceNonFatal), null);
                        break;
                    case HTTPRequestStates.Aborted:
                        callback(ResponseError.Aborted(), null);
                        break;
                    case HTTPRequestStates.ConnectionTimedOut:
                        callback(ResponseError.TimedOut(this.ForceNonFatal), null);
                        break;
                    case HTTPRequestStates.TimedOut:
                        callback(ResponseError.TimedOut(this.ForceNonFatal), null);
                        break;
                }
            });

            request.Timeout = TimeSpan.FromMilliseconds(_timeoutMs);
			// The connect timeout equals the whole-request timeout, so connecting alone may use
			// the full per-attempt budget.
			request.ConnectTimeout = request.Timeout;

			// Serialized for every method, but only non-GET requests send it as the body, because
			// GET data goes into the query string above.
			_rawBody = JsonConvert.SerializeObject (_body, new StringEnumConverter());
			if (_method != GET) {
				request.RawData = Encoding.UTF8.GetBytes (_rawBody);
			}
           
            foreach (KeyValuePair<string, string> header in _headers) {
                request.AddHeader(header.Key, header.Value);
            }

            if (_downloadProgressDelegate != null)
            {
                request.OnProgress = _downloadProgressDelegate;
            }

            request.AddHeader ("Content-Type", "application/json");
            request.AddHeader ("Accepts", "application/json");
            request.Send();
        }

        private void SendSocketMessage<T>(Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            // Fails at once with NoConnection when socket is forced but no open socket exists.
            if (_client.Socket == null || !_client.Socket.IsOpen)
            {
                callback(ResponseError.NoConnection(this.ForceNonFatal), null);
                return;
            }

            var pload = new Payload (_headers, _body);
            _rawBody = JsonConvert.SerializeObject(pload, new StringEnumConverter());
            // Whichever of socket error, disconnect, timeout or acknowledgement comes first sets
            // this flag and is the only one to call back.
            bool done = false;
            SocketIOCallback socketErrorCallback = delegate(BestHTTP.SocketIO.Socket socket, BestHTTP.SocketIO.Packet packat, object[] args) {
                if (done) {
                    return;
                }
                done = true;
                // Socket errors and disconnects are reported as a timeout, not as a connection
                // error.
                callback(ResponseError.TimedOut(this.ForceNonFatal), null);
            };

            _client.Socket.On(BestHTTP.SocketIO.SocketIOEventTypes.Error, socketErrorCallback);
            _client.Socket.On(BestHTTP.SocketIO.SocketIOEventTypes.Disconnect, socketErrorCallback);

            // Fires once, on a timer thread, after the per-attempt timeout.
            EasyTimer.SetTimeout(delegate {
                if (done) {
                    return;
                }
                callback(ResponseError.TimedOut(this.ForceNonFatal), null);
                done = true;
            }, _timeoutMs);

			// Emits to the event named by the path; the server's acknowledgement carries the error
			// and result arguments that DeserializeSocketResponse reads.
			_client.Socket.Emit(_path, new SocketIOAckCallback(delegate(BestHTTP.SocketIO.Socket socket, BestHTTP.SocketIO.Packet packet, object[] args)
            {
                if (done) {
                    return;
                }
                done = true;
                _client.Socket.Off(BestHTTP.SocketIO.SocketIOEventTypes.Error, socketErrorCallback);
                _client.Socket.Off(BestHTTP.SocketIO.SocketIOEventTypes.Disconnect, socketErrorCallback);

				ResponseDeserializer.DeserializeSocketResponse<T>(this, args, delegate(ResponseError err, T obj) {
					if(err != null) {
						callback(err, null);
					}
					else {
                        callback(null, obj);
					}
				});
                
                
			}), _rawBody);
        }

        #endregion
    }
}
