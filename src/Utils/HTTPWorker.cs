using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace MivaTia.PrimeHandle.Utils
{
    /// <summary>
    /// Sends form values to a URL and keeps the response text.
    /// A failed request throws.
    /// </summary>
    public class HTTPWorker
    {
        private List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();
        private string _url;
        private HTTPRequestType _type;
        private string _responseText;

        /// <summary>
        /// Gets or sets the request URL
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Gets or sets the request method
        /// </summary>
        public HTTPRequestType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets the text of the last response
        /// </summary>
        public string ResponseText
        {
            get { return _responseText; }
        }

        /// <summary>
        /// Adds a form value to the request
        /// </summary>
        /// <param name="name">value name</param>
        /// <param name="value">value</param>
        public void AddValue(string name, string value)
        {
            _values.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Sends the values form-urlencoded and reads the response text
        /// </summary>
        public void SendRequest()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in _values)
            {
                if (sb.Length > 0)
                    sb.Append("&");
                sb.Append(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
            }
            byte[] content = Encoding.UTF8.GetBytes(sb.ToString());
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(new Uri(_url));
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = content.Length;
            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(content, 0, content.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                _responseText = reader.ReadToEnd();
            }
        }
    }
}
