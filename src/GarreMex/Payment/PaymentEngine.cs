/*
 * Runs a small HTTP test server around one IGateway and blocks the calling thread in an endless
 * loop. GET start builds a StartPaymentRequest from the query string and lets the gateway redirect
 * the buyer through Forward. POST callback hands the raw body to the gateway and echoes its
 * answer. GET return shows the last state reported for an id. Transactions reach the server only
 * through the OnTransaction handler, which keeps them by ID, and any exception becomes a
 * plain-text 500 so the loop keeps serving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ACL.Net;
using ACL.Sys;

namespace GarreMex.Payment
{
  public static class PaymentEngine
  {
    /// <summary>
    /// The string enum converter traces states as names such as Completed, which the tests read
    /// back.
    /// </summary>
    private static readonly JsonSerializerOptions TraceOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

    // Serves start, callback and return for one gateway until the process ends.
    public static void TestListen(string listen, IGateway gateway)
    {
      listen = listen ?? "http://localhost:8080/";
      var last = new Dictionary<string, TransactionInfo>();
      gateway.OnTransaction = info =>
      {
        Trace.WriteLine("transaction " + JsonSerializer.Serialize(info, PaymentEngine.TraceOptions));
        last[info.ID] = info;
      };

      var listener = new HttpListener();
      listener.Prefixes.Add(listen);
      listener.Start();
      string root = new Uri(listen).AbsolutePath;
      Trace.WriteLine($"{gateway} listening on {listen}, active {gateway.Active}, methods {string.Join(", ", gateway.PaymentMethods)}");

      while (true)
      {
        HttpListenerContext context = listener.GetContext();
        HttpListenerRequest request = context.Request;
        try
        {
          // The route key is method plus relative path, e.g. 'GET start'; the query string is not
          // part of AbsolutePath.
          switch (request.HttpMethod + " " + request.Url.AbsolutePath.Substring(root.Length))
          {
          case "GET start":
            if (!gateway.Active)
            {
              PaymentEngine.Answer(context, 403, gateway + " is not active");
              break;
            }
            var query = request.QueryString;
            // Amount uses the invariant culture, so '12.50' parses anywhere; a missing amount
            // makes decimal.Parse throw, which becomes a 500.
            var start = new StartPaymentRequest()
            {
              IdPayment = Guid.NewGuid().ToString("N"),
              Info = new PaymentInfo()
              {
                Amount = decimal.Parse(query["amount"], CultureInfo.InvariantCulture),
                Currency = query["currency"],
                PaymentMethod = PaymentEngine.ParseEnum<PaymentMethod>(query["method"]),
                Language = PaymentEngine.ParseEnum<Languages>(query["language"]),
                Description = query["description"],
                InvoiceNumber = query["invoice"]
              },
              CallbackUrl = listen + "callback",
              Forward = url => context.Response.Redirect(url)
            };
            start.ReturnUrl = listen + "return?id=" + start.IdPayment;
            TransactionResult result = gateway.StartPayment(start);
            Trace.WriteLine($"start {start.IdPayment}: {result?.GetType().Name}");
            // Closing sends whatever Forward set, a 302 redirect in the tests, or an empty 200 if
            // the gateway never called it.
            context.Response.Close();
            break;
          case "POST callback":
            string body = new StreamReader(request.InputStream, request.ContentEncoding).ReadToEnd();
            PaymentEngine.Answer(context, 200, gateway.HandleCallback(new HttpRequest() { ContentText = body }).Content);
            break;
          case "GET return":
            string id = request.QueryString["id"];
            TransactionInfo info;
            // A missing id is looked up as the empty string, because Dictionary throws on a null
            // key.
            last.TryGetValue(id ?? "", out info);
            PaymentEngine.Answer(context, 200, info == null ? id + ": no transaction yet" : id + ": " + info.State);
            break;
          default:
            PaymentEngine.Answer(context, 404, "not found");
            break;
          }
        }
        catch (Exception e)
        {
          // Reports the first inner exception of an AggregateException, as thrown by a blocking
          // wait on a failed task.
          Exception cause = e is AggregateException ? e.InnerException : e;
          Trace.WriteLine($"{request.Url}: {cause}");
          PaymentEngine.Answer(context, 500, cause.Message);
        }
      }
    }

    /// <summary>
    /// A null name gives default(T), which is None for both enums used here; Enum.Parse is
    /// case-sensitive, so 'card' throws where 'Card' works.
    /// </summary>
    private static T ParseEnum<T>(string name) where T : struct
    {
      return name == null ? default(T) : Enum.Parse<T>(name);
    }

    private static void Answer(HttpListenerContext context, int status, string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text + "\n");
      context.Response.StatusCode = status;
      context.Response.ContentType = "text/plain; charset=utf-8";
      context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      context.Response.Close();
    }
  }
}
