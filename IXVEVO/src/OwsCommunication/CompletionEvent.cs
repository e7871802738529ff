using System;
using System.Collections.Generic;

namespace IXVEVO.OwsCommunication
{
    /// <summary>
    /// CompletionEvent is a sub-object of OwsEvent, used when Action completion code is UNKNOWN.
    /// </summary>
    public class CompletionEvent
    {
        /// <summary>
        /// Every HTTP detail is kept as a string, including responseCode, so a numeric status must
        /// be parsed by the reader.
        /// </summary>
        public string description { get; set; }
        public string protocol { get; set; }
        public string path { get; set; }
        public string method { get; set; }
        public string responseCode { get; set; }
        public string responsePayload { get; set; }
        /// <summary>
        /// A list of pairs rather than a dictionary, so repeated header names can be kept.
        /// </summary>
        public List<KeyValuePair<string, string>> responseHeaders { get; set; }
        public object details { get; set; }
    }
}
