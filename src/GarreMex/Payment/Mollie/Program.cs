/*
 * Runs the gateway from the console: traces go to stdout, an ApiKey argument replaces the stored
 * config as active, then it starts a test listener.
 */
using System.Diagnostics;
using ACL.Sys;

namespace GarreMex.Payment.Mollie
{
  class Program
  {
    static void Main(string[] args)
    {
      Trace.Listeners.Add(new ConsoleTraceListener());
      AppArguments arguments = new AppArguments(args);

      var apiKey = arguments["ApiKey"];
      if (apiKey != null)
      {
        Config.Default = new Config()
        {
          ApiKey = apiKey,
          Active = true
        };
      }

      PaymentEngine.TestListen(arguments["listen"], new Gateway());
    }
  }
}
