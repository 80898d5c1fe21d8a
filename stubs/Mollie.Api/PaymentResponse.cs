// Stands in for the Mollie client library.
using System;
using System.Text.Json.Serialization;

namespace Mollie.Api.Models.Payment.Response
{
  public class PaymentResponse
  {
    public string Status { get; set; }

    public Amount Amount { get; set; }

    public string Metadata { get; set; }

    public DateTime? PaidAt { get; set; }

    [JsonPropertyName("_links")]
    public PaymentResponseLinks Links { get; set; }
  }

  public class PaymentResponseLinks
  {
    public UrlLink Checkout { get; set; }
  }

  public class UrlLink
  {
    public string Href { get; set; }
  }

  public class CreditCardPaymentResponse : PaymentResponse
  {
    public CreditCardPaymentResponseDetails Details { get; set; }
  }

  public class CreditCardPaymentResponseDetails
  {
    public string CardNumber { get; set; }

    public string CardHolder { get; set; }

    public string CardLabel { get; set; }
  }
}
