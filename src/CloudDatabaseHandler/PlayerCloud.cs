/*
 * Reads and writes player data in a remote key-value store through blocking HTTP POST requests.
 * Get, Set and Create each build a URL-encoded form holding the token saved under PlayerPrefs
 * "token" plus a fixed game identifier, post it to their own endpoint and return the reply body as
 * a string. GetInt, GetFloat, GetString and Exists go through Get, and SetInt, SetFloat and
 * SetString go through Set. A failed response comes back as a string rather than an exception: an
 * empty string from Get, and text starting "WebException: " from Set and Create.
 */
using System.Net;
using System.Text;
using System.IO;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace CloudDatabaseHandler
{
    public static class PlayerCloud
    {
        /// <summary>
        /// Posts the token, key and game identifier to the load endpoint and returns the raw reply.
        /// GetResponse and ReadToEnd are synchronous, so the calling thread waits for the whole
        /// round trip.
        /// </summary>
        public static string Get(string key)
        {
            var form = new Dictionary<string, string>
            {
                { "token", PlayerPrefs.GetString("token") },
                { "key", key },
                { "game", "scraprally" }
            };

            // Create the HTTP request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://cloud.example/auth/util/gameData/loadgameDataNew.php");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // Build the request body from the form data
            StringBuilder postData = new StringBuilder();
            foreach (var kvp in form)
            {
                // The '&' goes before every pair but the first, giving "token=a&key=b&game=c" with
                // no stray separator.
                if (postData.Length > 0)
                {
                    postData.Append("&");
                }
                // Keys and values are escaped one by one, so an '&' or '=' inside a value stays
                // part of that value instead of starting a new field.
                postData.Append(UnityWebRequest.EscapeURL(kvp.Key));
                postData.Append("=");
                postData.Append(UnityWebRequest.EscapeURL(kvp.Value));
            }

            // get the request
            byte[] byteArray = Encoding.UTF8.GetBytes(postData.ToString());
            request.ContentLength = byteArray.Length;
            // Sending the body is outside the try, so a WebException raised here while connecting
            // reaches the caller instead of becoming an empty reply.
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }

            try
            {
                // HttpWebRequest raises WebException for HTTP error statuses as well as for
                // network failures. Both are logged and turned into the empty string, which Exists
                // reads as absent and GetInt and GetFloat read as 0.
                using (StreamReader streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                Debug.LogError("Web request failed: " + ex.Message);
                return "";
            }
        }


        /// <summary>
        /// The helpers below pass "int", "float" or "string" as the type, alongside the value as
        /// text.
        /// </summary>
        public static string Set(string key, string value, string type)
        {
            var form = new Dictionary<string, string>
            {
                { "token", PlayerPrefs.GetString("token") },
                { "key", key },
                { "value", value },
                { "type", type },
                { "game", "scraprally" }
            };

            // set the request
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://cloud.example/auth/util/gameData/savegameDataNew.php");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // Build the request body from the form data
            StringBuilder postData = new StringBuilder();
            foreach (var kvp in form)
            {
                if (postData.Length > 0)
                {
                    postData.Append("&");
                }
                postData.Append(UnityWebRequest.EscapeURL(kvp.Key));
                postData.Append("=");
                postData.Append(UnityWebRequest.EscapeURL(kvp.Value));
            }

            byte[] byteArray = Encoding.UTF8.GetBytes(postData.ToString());
            request.ContentLength = byteArray.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // Unlike Get, the failure text is returned instead of logged, so callers must
                // inspect the reply to tell it apart from a server answer.
                return "WebException: " + ex.Message;
            }
        }

        /// <summary>
        /// Sends only the token and game identifier to the account-creation endpoint. Replies and
        /// failures come back the same way as in Set.
        /// </summary>
        public static string Create()
        {
            var form = new Dictionary<string, string>
            {
                { "token", PlayerPrefs.GetString("token") },
                { "game", "scraprally" }
            };

            // Create an HttpWebRequest object
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://cloud.example/auth/util/gameData/creategameDataAccount.php");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // Build the request body from the form data
            StringBuilder postData = new StringBuilder();
            foreach (var kvp in form)
            {
                if (postData.Length > 0)
                {
                    postData.Append("&");
                }
                postData.Append(UnityWebRequest.EscapeURL(kvp.Key));
                postData.Append("=");
                postData.Append(UnityWebRequest.EscapeURL(kvp.Value));
            }

            // Write the request parameters to the request stream
            byte[] byteArray = Encoding.UTF8.GetBytes(postData.ToString());
            request.ContentLength = byteArray.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream responseStream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(responseStream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                return "WebException: " + ex.Message;
            }
        }

        public static int GetInt(string key) // return integer stored in key value
        {
            // Any reply that is not a whole number gives 0: "42" gives 42, while "" or "finish(no
            // found)" gives 0, so a stored zero looks the same as a missing key.
            if (int.TryParse(Get(key), out var result))
            {
                return result;
            }

            return 0;
        }

        public static float GetFloat(string key) // return float stored in key value
        {
            // float.TryParse and the value.ToString() in SetFloat both follow the current
            // culture's decimal separator.
            if (float.TryParse(Get(key), out var result))
            {
                return result;
            }

            return 0;
        }

        public static string GetString(string key) // return string stored in key value
        {
            return Get(key);
        }

        public static string SetInt(string key, int value) // set key's value into an int
        {
            return Set(key, value.ToString(), "int");
        }

        public static string SetFloat(string key, float value) // set key's value into a float
        {
            return Set(key, value.ToString(), "float");
        }

        public static string SetString(string key, string value) // set key's value into a string
        {
            return Set(key, value, "string");
        }

        public static bool Exists(string key) // does the key exist? this function also checks players authenticity, so even if the key is not available, can can safely see whether cloud data is available or not
        {
            // This exact reply, or the empty string Get returns on failure, means absent. Any other
            // reply counts as existing.
            var reply = Get(key);
            if (reply == "finish(no found)" || reply == "")
            {
                return false;
            }

            return true;
        }
    }
}
