/*
 * Generic message envelope: a typed payload plus a JSON message id and a must-acknowledge flag.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class MessageReceived<T>
    {
        public T payload;

        [JsonProperty("_msg_id_")]
        public string MessageId;

        [JsonProperty("_must_ack_")]
        public bool MustAck;
    }
}
