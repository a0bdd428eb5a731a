// Stand-in for the outside monitoring service's logging client, which can't be had here:
// each call writes one line with all of its arguments to standard error.
using System;

namespace VNPTSMAClient.SMAAPI
{
    public static class InsideAPI
    {
        /// <summary>
        /// log a trace of a rest api call
        /// </summary>
        public static void restApiCall(string appTag, string message)
        {
            Console.Error.WriteLine("[" + appTag + "] restApiCall: " + message);
        }

        /// <summary>
        /// log a fatal error of an api module and method
        /// </summary>
        public static void fatalError(string appTag, string user, string module, string method, string message)
        {
            Console.Error.WriteLine("[" + appTag + "] fatalError: user=" + user + " module=" + module + " method=" + method + " " + message);
        }
    }
}
