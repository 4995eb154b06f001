// Replacement for the feedback service that the feedback window and the feedback prompt post to
// (ThirdPartyApiHandler.SendUserFeedback and SendNPS): listens on the local address given first on
// the command line, keeps the body of each feedback POST as one line of JSON appended to the file
// given second, and answers 200 with a small JSON body. Anything else gets an error status.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FeedbackService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: FeedbackService.exe <address, e.g. http://127.0.0.1:5080/> <file>");
                Environment.Exit(2);
            }
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0] + ", feedback kept in " + args[1]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                int status = Take(context.Request, args[1]);
                byte[] answer = Encoding.UTF8.GetBytes(status == 200 ? "{\"status\":\"ok\"}" : "{\"status\":\"error\"}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        /// <summary>Keeps a feedback POST and gives the status to answer with.</summary>
        private static int Take(HttpListenerRequest request, string file)
        {
            if (request.HttpMethod != "POST")
            {
                return 405;
            }
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            JObject feedback;
            try
            {
                feedback = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return 400;
            }
            if ((string)feedback["method"] != "submit_feedback" || !(feedback["params"] is JObject parameters)
                || parameters["api_key"]?.Type != JTokenType.String || parameters["rating"]?.Type != JTokenType.Integer)
            {
                return 400;
            }
            File.AppendAllText(file, feedback.ToString(Formatting.None) + Environment.NewLine);
            return 200;
        }
    }
}
