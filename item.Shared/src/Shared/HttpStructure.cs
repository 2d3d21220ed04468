/*
 * Turns text collected from a TCP connection into a parsed HTTP request, and tells the caller
 * whether the buffer holds no supported request (-1), an incomplete one (0) or a complete one (1).
 * Parse is the only entry point. It checks the method prefix, then splits the header block from
 * the body at the first blank line. It then reads the request line and headers, and compares the
 * declared content length with the body received so far, so a result of 0 means more data may
 * still complete the request.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Linq;
using System.Net.Http.Headers;

namespace item.Shared
{
    /// <summary>
    /// HttpStructure
    /// </summary>
    public class HttpStructure
    {
        // storage
        private readonly Dictionary<string, string> _Headers = new Dictionary<string, string>();
        private int _ContentLength;

        /// <summary>
        /// HTTP Headers
        /// </summary>
        public IReadOnlyDictionary<string, string> Headers
        {
            get
            {
                return _Headers;
            }
        }

        /// <summary>
        /// HTTP Version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// Content from request
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Content Length
        /// </summary>
        public int ContentLength
        {
            get
            {
                return _ContentLength;
            }
        }

        /// <summary>
        /// Method
        /// </summary>
        public string Request { get; set; }

        /// <summary>
        /// Parse strings to HttpStructure
        /// </summary>
        /// <param name="CurrentTCPBuffer"></param>
        /// <param name="package"></param>
        /// <returns>-1 = unknown, 0 = not complete, 1 = ok</returns>
        public static int Parse(string CurrentTCPBuffer, out HttpStructure package)
        {
            // valid request? GET / POST / OPTIONS or DELETE
            if (
                (!CurrentTCPBuffer.StartsWith("GET ") && !CurrentTCPBuffer.StartsWith("POST ") && !CurrentTCPBuffer.StartsWith("OPTIONS ") && !CurrentTCPBuffer.StartsWith("DELETE "))
                ||
                (!CurrentTCPBuffer.Contains(" HTTP/"))
            )
            {
                package = null;
                return -1;
            }

            // into try-catch
            try
            {
                // get params
                int HeaderEnd = CurrentTCPBuffer.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                // The header block ends at the first blank line; until it has arrived the
                // request is reported as incomplete (0). Everything after it is the body.
                if (HeaderEnd < 0)
                {
                    package = null;
                    return 0;
                }
                string[] Parts = new string[] { CurrentTCPBuffer.Substring(0, HeaderEnd), CurrentTCPBuffer.Substring(HeaderEnd + 4) };

                // get rows
                string[] Rows = Parts[0].Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                // look at first row
                string[] Url = Rows[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // The request line must split into exactly method, target and version, as in "GET
                // /status HTTP/1.1"; a target containing a space gives four tokens.
                if (Url.Length != 3)
                {
                    package = null;
                    return -1;    // no http request
                }

                // create
                package = new HttpStructure();
                package.Version = Url[2];
                package.URL = Url[1];
                package.Request = Url[0];

                foreach (string Row in Rows)
                {
                    // The request line has no ": " and is skipped; a row splitting into more than
                    // two pieces, such as "A: b: c", is dropped.
                    string[] KeyValuePair = Row.Split(new string[] { ": " }, StringSplitOptions.RemoveEmptyEntries);
                    if (KeyValuePair.Length == 2)
                    {
                        package._Headers[KeyValuePair[0].ToLower()] = KeyValuePair[1];
                        if (KeyValuePair[0].ToLower() == "content-length")
                        {
                            // A value that is not a number leaves the length at 0, so any body is
                            // then accepted.
                            int.TryParse(KeyValuePair[1], out package._ContentLength);
                        }
                    }
                }

                // got content?
                if (Parts.Length == 2)
                {
                    package.Body = Parts[1];
                }
                else
                {
                    package.Body = "";
                }

                // get expected length
                if (package.ContentLength > package.Body.Length)
                {
                    package = null;
                    // Lengths are compared in characters. With Content-Length: 10 and body "abc",
                    // 10 > 3 gives 0 with no package; a longer body is accepted whole. A body that
                    // itself contains a blank line is kept whole.
                    return 0;
                }

                return 1;
            }
            catch (Exception)
            {
                package = null;
                // Any exception while parsing is reported as incomplete (0), not -1.
                return 0;
            }
        }
    }
}
