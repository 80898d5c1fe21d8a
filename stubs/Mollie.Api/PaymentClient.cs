// Stands in for the Mollie client library.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Mollie.Api.Client.Abstract;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;

namespace Mollie.Api.Client
{
  public class PaymentClient : IPaymentClient
  {
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private readonly HttpClient http;

    public PaymentClient(string apiKey)
    {
      // The base URL comes from MOLLIE_API_URL when set; the real Mollie client always uses the
      // public endpoint.
      this.http = new HttpClient() { BaseAddress = new Uri(Environment.GetEnvironmentVariable("MOLLIE_API_URL") ?? "https://api.mollie.com/v2/") };
      this.http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", apiKey);
    }

    public async Task<PaymentResponse> CreatePaymentAsync(PaymentRequest request)
    {
      return await PaymentClient.Read(await this.http.PostAsync("payments", new StringContent(JsonSerializer.Serialize(request, PaymentClient.Options), Encoding.UTF8, "application/json")));
    }

    public async Task<PaymentResponse> GetPaymentAsync(string id)
    {
      return await PaymentClient.Read(await this.http.GetAsync("payments/" + Uri.EscapeDataString(id)));
    }

    private static async Task<PaymentResponse> Read(HttpResponseMessage response)
    {
      string body = await response.Content.ReadAsStringAsync();
      // Throws HttpRequestException with the status and body, whereas the real client throws its
      // own MollieApiException.
      if (!response.IsSuccessStatusCode) throw new HttpRequestException($"mollie answered {(int)response.StatusCode} {response.StatusCode}: {body}", null, response.StatusCode);

      JsonNode payment = JsonNode.Parse(body);
      if ((string)payment["method"] == "creditcard") return payment.Deserialize<CreditCardPaymentResponse>(PaymentClient.Options);
      return payment.Deserialize<PaymentResponse>(PaymentClient.Options);
    }
  }
}
