/*
 * Data shapes for the JSON body that SendNPS and SendUserFeedback post: an rpc envelope whose
 * params hold the api key, rating, comment, user hash and client details. The JsonProperty
 * attributes fix the names sent over the wire, so renaming a C# property leaves the JSON
 * unchanged.
 */
using System;

namespace MELNORIX.Classes.Communication
{
    public class UsersnapModel
    {
        [Newtonsoft.Json.JsonProperty("method")]
        public string Method { get; set; }

        [Newtonsoft.Json.JsonProperty("params")]
        public UsersnapParamsModel Params { get; set; }

        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }
    }

    public class UsersnapParamsClientModel
    {
        [Newtonsoft.Json.JsonProperty("url")]
        public string URL { get; set; }

        [Newtonsoft.Json.JsonProperty("screen_width")]
        public int ScreenWidth { get; set; }

        [Newtonsoft.Json.JsonProperty("screen_height")]
        public int ScreenHeight { get; set; }
    }

    public class UsersnapParamsModel
    {
        [Newtonsoft.Json.JsonProperty("api_key")]
        public string ApiKey { get; set; }

        [Newtonsoft.Json.JsonProperty("rating")]
        public int RatingScore { get; set; }

        [Newtonsoft.Json.JsonProperty("comment")]
        public string Comment { get; set; }

        /// <summary>
        /// Carries the SHA-256 hash of salt, server host and user name, not the user name itself.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("visitor")]
        public string UserHash { get; set; }

        [Newtonsoft.Json.JsonProperty("client")]
        public UsersnapParamsClientModel ClientInformation { get; set; }
    }
}
