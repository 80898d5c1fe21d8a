/*
 * Tests the Mollie gateway against a Python imitation of the Mollie API and against the assembly
 * holding Gateway, which is run with dotnet as a child process. The static Api field starts that
 * imitation API and points MOLLIE_API_URL at it, so child processes and clients created later talk
 * to it. Helpers pick free ports, collect child output lines into a queue, and poll conditions for
 * up to 30 seconds. The tests run one at a time because they share Config.Default and that
 * environment variable.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Threading;
using ACL.Net;
using Xunit;

// The tests share Config.Default and MOLLIE_API_URL.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarreMex.Payment.Mollie.Tests
{
  public class GatewayTests
  {
    /// <summary>
    /// Redirects are not followed, so a test can read the 302 from start and its Location header.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false });

    private static readonly string Api = StartApi();

    private static string StartApi()
    {
      // Walks up parent folders from the build output until one contains stubs/mollie_api.py.
      string root = AppContext.BaseDirectory;
      while (!File.Exists(Path.Combine(root, "stubs/mollie_api.py"))) root = Path.GetDirectoryName(root);
      int port = FreePort();
      Start("python3", $"\"{Path.Combine(root, "stubs/mollie_api.py")}\" {port}", new ConcurrentQueue<string>());
      string api = $"http://localhost:{port}/";
      // Any HTTP answer counts as ready, whatever its status; only a failed connection makes the
      // task faulted.
      WaitFor(() => Http.GetAsync(api).ContinueWith(answer => !answer.IsFaulted).Result);
      // The v2/ suffix lets PaymentClient append paths such as payments.
      Environment.SetEnvironmentVariable("MOLLIE_API_URL", api + "v2/");
      return api;
    }

    private static string StartProgram(ConcurrentQueue<string> lines, string arguments)
    {
      string listen = $"http://localhost:{FreePort()}/";
      Start("dotnet", $"\"{typeof(Gateway).Assembly.Location}\" {arguments} listen={listen}", lines);
      // Ready once a line contains 'listening on', the text PaymentEngine.TestListen traces after
      // starting.
      WaitFor(() => lines.Any(line => line.Contains("listening on")));
      return listen;
    }

    private static void Start(string file, string arguments, ConcurrentQueue<string> lines)
    {
      var info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
      // Each child gets a config path in a new temp folder, so no config file is shared between
      // processes or runs.
      info.Environment["PAYMENT_MOLLIE_CONFIG"] = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Mollie.json");
      var process = new Process() { StartInfo = info };
      // Null Data marks the end of a stream and is queued as an empty line, so readers never meet
      // null.
      process.OutputDataReceived += (sender, e) => lines.Enqueue(e.Data ?? "");
      process.ErrorDataReceived += (sender, e) => lines.Enqueue(e.Data ?? "");
      process.Start();
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();
      AppDomain.CurrentDomain.ProcessExit += (sender, e) => process.Kill();
    }

    private static int FreePort()
    {
      // Binding port 0 makes the OS choose a free loopback port, which is read back and released
      // for the child to bind.
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    private static void WaitFor(Func<bool> condition)
    {
      var clock = Stopwatch.StartNew();
      while (!condition())
      {
        Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
        Thread.Sleep(100);
      }
    }

    [Fact]
    public void ConfigIsCreatedWhereMissingAndReadWhereItExists()
    {
      string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Mollie.json");
      Environment.SetEnvironmentVariable("PAYMENT_MOLLIE_CONFIG", path);
      // The test expects that a null Config.Default is reloaded on its next read from the
      // PAYMENT_MOLLIE_CONFIG path; that path does not exist yet, so an inactive config file has
      // to appear there.
      Config.Default = null;
      Assert.False(Config.Default.Active);
      Assert.True(File.Exists(path));

      File.WriteAllText(path, "{\"ApiKey\": \"test_file\", \"Active\": true}");
      Config.Default = null;
      Assert.Equal("test_file", Config.Default.ApiKey);
      Assert.True(Config.Default.Active);
    }

    [Fact]
    public void PaymentIsStartedAndItsCallbackReportsTheTransaction()
    {
      var lines = new ConcurrentQueue<string>();
      string listen = StartProgram(lines, "ApiKey=test_key");
      var start = Http.GetAsync(listen + "start?amount=12.50&currency=EUR&method=Card&language=DeDE&description=Order&invoice=42").Result;
      // Found is the 302 that the gateway's Forward call produced.
      Assert.Equal(HttpStatusCode.Found, start.StatusCode);
      string checkout = start.Headers.Location.ToString();
      Assert.StartsWith(Api + "checkout/tr_", checkout);

      // Fetches the created payment by the last segment of the checkout URL; its metadata carries
      // the IdPayment the program generated.
      var payment = JsonNode.Parse(Http.GetStringAsync(Api + "v2/payments/" + checkout.Split('/').Last()).Result);
      string id = (string)payment["metadata"];
      // Expects 12.50 with two decimals, DeDE mapped to de_DE, Card to creditcard, 'Order 42' from
      // description and invoice, and the callback and return URLs built by TestListen.
      Assert.Equal($"12.50 EUR de_DE creditcard Order 42 {listen}callback {listen}return?id={id}", $"{payment["amount"]["value"]} {payment["amount"]["currency"]} {payment["locale"]} {payment["method"]} {payment["description"]} {payment["webhookUrl"]} {payment["redirectUrl"]}");

      // Relies on the imitation API taking these query values as the payment's outcome and card
      // details, and then calling the program's webhook.
      Http.GetAsync(checkout + "?status=paid&cardHolder=Ada%20Lovelace&cardLabel=Visa&cardNumber=4111111111111234").Wait();
      string line = null;
      WaitFor(() => (line = lines.FirstOrDefault(l => l.StartsWith("transaction ") && l.Contains(id))) != null);
      var info = JsonNode.Parse(line.Substring("transaction ".Length));
      // Expects 'paid' to map to Completed, the amount and currency to come back, and only the
      // last four card digits, 1234, to be kept.
      Assert.Equal("Completed 12.50 EUR 1234 Ada Lovelace", $"{info["State"]} {info["Amount"]} {info["Currency"]} {info["Details"]["CardNumberLastDigits"]} {info["Details"]["CardHolder"]}");
      Assert.Equal(id + ": Completed", Http.GetStringAsync(listen + "return?id=" + id).Result.Trim());
    }

    [Fact]
    public void CallbackMapsTheStatusAndRefusesABodyWithoutId()
    {
      Config.Default = new Config() { ApiKey = "test_key", Active = true };
      TransactionInfo info = null;
      var gateway = new Gateway() { OnTransaction = transaction => info = transaction };
      foreach (var (status, state) in new[] { ("canceled", TransactionState.Cancelled), ("authorized", TransactionState.Prepared) })
      {
        string checkout = null;
        // IdPayment reuses the status text so the reported ID can be compared with it; Forward
        // captures the checkout URL.
        gateway.StartPayment(new StartPaymentRequest() { IdPayment = status, Info = new PaymentInfo() { Amount = 5m, Description = "Order" }, ReturnUrl = Api, Forward = url => checkout = url });
        Http.GetAsync(checkout + "?status=" + status).Wait();
        gateway.HandleCallback(new HttpRequest() { ContentText = "id=" + checkout.Split('/').Last() });
        Assert.Equal((status, state), (info.ID, info.State));
        Assert.True(info.Amount == null && info.Currency == null && info.Timestamp == null);
      }

      // Assert.Throws passes only for exactly Exception, not for a subclass.
      var error = Assert.Throws<Exception>(() => gateway.HandleCallback(new HttpRequest() { ContentText = "nonsense" }));
      Assert.Contains("no valid mollie response", error.Message);
    }

    [Fact]
    public void InactiveProgramRefusesToStartAndServesOnAfterAFailedCallback()
    {
      // No ApiKey argument and a fresh config path, so the program is expected to start inactive.
      string listen = StartProgram(new ConcurrentQueue<string>(), "");
      Assert.Equal(HttpStatusCode.Forbidden, Http.GetAsync(listen + "start?amount=1").Result.StatusCode);

      var failed = Http.PostAsync(listen + "callback", new StringContent("nonsense")).Result;
      Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
      Assert.Contains("no valid mollie response", failed.Content.ReadAsStringAsync().Result);
      // 'x' was never reported, and the answer shows the loop still serves after the failed
      // callback.
      Assert.Equal("x: no transaction yet", Http.GetStringAsync(listen + "return?id=x").Result.Trim());
    }
  }
}
