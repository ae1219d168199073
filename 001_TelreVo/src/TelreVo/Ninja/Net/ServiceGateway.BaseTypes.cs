/*
 * Plain property containers for one service call and its result; Request holds the URL, payload,
 * callbacks, expected response type and response bytes.
 */
using System;

namespace TelreVo.Ninja.Net
{
    public class Request
    {
        public String Url { get; set; }
        public Object Payload { get; set; }
        public ResponseCallback OnResponse { get; set; }
        public ErrorCallback OnError { get; set; }
        public Boolean ResetKeepAliveTimer { get; set; }
        public Type ResponseType { get; set; }
        public Byte[] ResponseBytes { get; set; }
    }

    public class Response
    {
        public Object Object { get; set; }
    }
}
