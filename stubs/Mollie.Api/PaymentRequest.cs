// Stands in for the Mollie client library.
namespace Mollie.Api.Models.Payment.Request
{
  public class PaymentRequest
  {
    public Amount Amount { get; set; }

    public string Description { get; set; }

    public string RedirectUrl { get; set; }

    public string WebhookUrl { get; set; }

    public string Locale { get; set; }

    public string Method { get; set; }

    public string Metadata { get; set; }
  }
}
