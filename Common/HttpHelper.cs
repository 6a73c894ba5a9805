/*
 * Converts between ordinary URLs and mobilizer URLs that carry the target page in a "u" query
 * parameter, escapes text by flattening line breaks and escaping backslashes and double quotes,
 * and issues asynchronous HTTP GET requests. The reverse mobilizer transform parses the query with
 * FetchUrlParamList and decodes the target with GetDecodedUrl. MakeHttpWebRequest passes null to
 * its callback on failure, which IsHttpResponseOK treats as not OK.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Windows.Threading;


namespace Common
{
	/// <summary>
	///  Helper methods for mobilizer URLs and HTTP requests
	/// </summary>
	public class HttpHelper
	{
		/// <summary>
		/// Every mobilizer test and conversion here is a plain prefix match against this string, so
		/// URLs built by the forward transform are recognised by IsMobilizerUri and by the reverse
		/// transform.
		/// </summary>
		static readonly string googleMobilizerPrefix = @"http://www.google.com/gwt/x";
        public static readonly string NoTitleDefaultValue = "No title";

        /// <summary>
        /// Percent-decodes, then puts '?' directly before the first '&amp;'. For example, a decoded
        /// "p&amp;x=1" becomes "p?&amp;x=1". A string without '&amp;' comes back only decoded.
        /// </summary>
        public static string GetDecodedUrl(string url)
        {
            string replaced = System.Net.HttpUtility.UrlDecode(url);
            if (replaced.Contains("&"))
            {
                return replaced.Insert(replaced.IndexOf('&'), "?");
            }
            else
            {
                return replaced;
            }
        }

        public static Uri TransformMobilizerUrlToStandarUrl(Uri uri, MobilizerTypes mobilizerMode)
        {
            Uri returnUri = null;
            bool retval = false;

            string uriOriginal = uri.OriginalString;
            // The input Uri is returned as is when the prefix doesn't match, when there is no "u"
            // parameter, or when the decoded value is not an absolute URI.
            if (uriOriginal.StartsWith(googleMobilizerPrefix))
            {

                //Split the URL to original URL..
                Dictionary<string, string> urlParam = FetchUrlParamList(uriOriginal);

                if (urlParam.ContainsKey("u"))
                {
                    retval = Uri.TryCreate(GetDecodedUrl(urlParam["u"]), UriKind.Absolute, out returnUri);
                }

            }

            // std url not detected .. return the input itself...
            if (!retval) return uri;

            return returnUri;
        }

        /// <summary>
        /// Splits on both '?' and '&amp;', so a target URL survives as one value only if its own
        /// '?' and '&amp;' were percent-encoded. The part before the first separator is stored
        /// under "-". Each later part is stored by the text before its first '=', with any further
        /// '=' rejoined, so "a=b=c" maps a to "b=c". A later "k=v" for the same key overwrites the
        /// earlier value.
        /// </summary>
        static Dictionary<string, string> FetchUrlParamList(string url)
        {
            Dictionary<String, String> ht = new Dictionary<String, String>();

            bool isFirstPart = true;
            string[] sp1 = url.Split(new char[] { '?', '&' });
            foreach (string part in sp1)
            {

                if (isFirstPart == true)
                {
                    ht.Add("-", part);//No key for realurl, we use - as default key..
                    isFirstPart = false;

                }
                else
                {
                    String[] sp2 = part.Split('=');
                    string key = sp2[0].ToString();

                    if (sp2.Length == 1) //empty value must be listed as ""
                    {
                        ht.Add(key, "");
                    }
                    else
                    {
                        string value = "";
                        for (int i = 1; i < sp2.Length; i++)
                            value += (i > 1 ? "=" : "") + sp2[i];
                        ht[key] = value;
                    }

                }
            }

            return ht;
        }

        /// <summary>
        /// Off returns the input unchanged. The other modes append the input, unencoded, after
        /// "?u=", and OnWithoutImages also adds "&amp;noimg=1".
        /// </summary>
        public static string TransfromStandardUrlToMobilizerUrl(string uri, MobilizerTypes mobilizerMode)
        {
            if (mobilizerMode == MobilizerTypes.OnWithImages)
                uri = googleMobilizerPrefix + "?u=" + uri;
            else if (mobilizerMode == MobilizerTypes.OnWithoutImages)
                uri = googleMobilizerPrefix + "?u=" + uri + @"&noimg=1";


            return uri;
        }

        public static bool IsMobilizerUri(Uri uri)
        {
            if (uri.OriginalString.StartsWith(googleMobilizerPrefix)) return true;
            else return false;
        }
        
        /// <summary>
        /// Newlines become spaces while carriage returns and tabs are dropped. Backslashes are
        /// doubled before quotes are escaped, because the reverse order would double the backslash
        /// just added before each quote. For example, say "hi" followed by a newline yields say
        /// \"hi\" once the trailing space is trimmed.
        /// </summary>
        public static string Evalize(string input)
		{
            string retVal = input.Replace("\n", " ");
            retVal = retVal.Replace("\r", string.Empty);
            retVal = retVal.Replace("\t", string.Empty);
            retVal = retVal.Replace(@"\", @"\\");
            retVal = retVal.Replace(@"""", @"\""");
            return retVal.Trim(' ');
        }

        public static void MakeHttpWebRequest(string url, Action<HttpWebResponse> callbackAction)
        {            
            var request = WebRequest.Create(url) as HttpWebRequest;
            if (null != request)
            {
                // The callback runs from the request's completion callback, not on the calling
                // thread. It receives null whenever EndGetResponse throws, which includes
                // non-success statuses raised as WebException. If WebRequest.Create does not yield
                // an HttpWebRequest, nothing is sent and the callback is never invoked.
                request.BeginGetResponse((result) =>
                        {
                            HttpWebResponse response = null;
                            try
                            {
                                response = request.EndGetResponse(result) as HttpWebResponse;
                            }
                            catch
                            {
                            }
                            callbackAction.Invoke(response);
                        }, null);
            }

        }

        /// <summary>
        /// Returns whether http response status was OK
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public static bool IsHttpResponseOK(HttpWebResponse response)
        {
            return (null != response && response.StatusCode == HttpStatusCode.OK);
        }

    }


}
