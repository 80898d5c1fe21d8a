/*
 * Runs the gateway as a standalone test listener: an ApiKey argument replaces the configured
 * settings with an active config using that key, and the listen argument goes to
 * Engine.TestListen.
 */
using ALBELOR.Net;
using ALBELOR.Sys;

using Payment;
using Payment.Mollie;

using System.Diagnostics;

namespace Payment.Mollie;

class Program
{
    static void Main(string[] args)
    {
        Trace.Listeners.Add(new ConsoleTraceListener());

        AppArguments arguments = new(args);

        if (arguments["ApiKey"] is string apiKey)
        {
            Config.Default = new Config
            {
                ApiKey = apiKey,
                Active = true
            };
        }

        Engine.TestListen(arguments["listen"], new Gateway());
    }
}
