/*
 * Turns socket acknowledgement arguments or HTTP body text into a typed result or a ResponseError
 * and passes either one to the callback. Any exception while parsing becomes ParsingError, and
 * errors for background requests are marked silent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace BELNEZA.Client
{
    public class ResponseDeserializer
    {
		public static void DeserializeSocketResponse<T>(RequestBuilder req, object[] args, Action<ResponseError, T> callback) {
			string request_id = "";
            if (req != null) request_id = req.Path;
			try {
                // Expected layout: args[0] is the error object or null, and args[1] is the result
                // as an object or a JSON string; fewer than two arguments throws and ends as
                // ParsingError.
                var err = args[0] as Dictionary<string, object>;
                var obj = args[1] as Dictionary<string, object>;
                if (err != null)
                {
                    
                    // The error dictionary is serialized back to JSON so that it can be read into
                    // a ResponseError.
                    var responseError = JsonConvert.DeserializeObject<ResponseError>(JsonConvert.SerializeObject(err));
                    if (req != null && req.IsBackground)
                    {
                        responseError.silent = true;
                    }
                    callback(responseError, default(T));
                    return;
                }
                string rawJSON = null;
                if (obj == null && args[1] is string)
                {
                    rawJSON = args[1] as string;
                }
                else
                {
                    rawJSON = JsonConvert.SerializeObject(obj);
                }
                var result = JsonConvert.DeserializeObject<T>(rawJSON);
                callback(null, result);
            } catch (Exception) {
                callback(ResponseError.ParsingError(), default(T));
			}

		}

		public static void DeserializeHTTPResponse<T> (RequestBuilder req, string data, Action<ResponseError, T> callback) where T : BaseResponseWrapper
		{
			try {
				// Null or empty data makes deserialization throw or return null, so the catch
				// delivers ParsingError.
				var response = JsonConvert.DeserializeObject<T>(data);
				if (response.error != null) {
                    if (req != null && req.IsBackground)
                    {
                        response.error.silent = true;
                    }
					callback(response.error, null);
					return;
				}
				callback(null, response);
            } catch (Exception) {
                callback(ResponseError.ParsingError(), null);
			}
		}
    }
}
