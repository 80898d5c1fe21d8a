/*
 * Connects the payment engine to Mollie in two steps. StartPayment turns a PaymentInfo into a
 * Mollie payment request, creates it, and forwards the customer to the returned checkout link,
 * storing IdPayment in the metadata. HandleCallback later reads the Mollie payment id from the
 * webhook body and fetches that payment. It maps the payment's status and card details into a
 * TransactionInfo keyed by the stored IdPayment and hands it to OnTransaction. Both steps share
 * one lazily created API client built from the configured key, and OnTransaction must be set
 * before any callback arrives.
 */
using System;
using System.Diagnostics;
using ACL.Net;
using ACL.Sys;
using Mollie.Api.Client;
using Mollie.Api.Client.Abstract;
using Mollie.Api.Models;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;

namespace GarreMex.Payment.Mollie
{
  public class Gateway : IGateway
  {
    public string Currency = "EUR";

    public override string ToString()
    {
      return this.Name;
    }

    private IPaymentClient _PaymentClient;

    #region Gateway

    public bool Active => Config.Default.Active;

    public PaymentMethod[] PaymentMethods => Config.Default.PaymentMethods;

    public string Name => "Mollie";

    public string ProviderCode => "mollie";

    public Action<TransactionInfo> OnTransaction
    {
      private get; set;
    }

    private IPaymentClient PaymentClient
    {
      get
      {
        // Built on first use with the key current at that moment, so a later change to
        // Config.Default is not picked up by this instance.
        return this._PaymentClient ?? (this._PaymentClient = new PaymentClient(this.ApiKey));
      }
    }

    private string ApiKey => Config.Default.ApiKey;

    public TransactionResult StartPayment(StartPaymentRequest request)
    {
      PaymentInfo pay = request.Info;
      PaymentRequest paymentRequest = new PaymentRequest()
      {
        Amount = new Amount(pay.Currency ?? this.Currency, pay.Amount),
        Locale = GetLanguageString(pay.Language),
        Description = pay.DescriptionWithInvoiceNumber(),
        Metadata = request.IdPayment,
        WebhookUrl = request.CallbackUrl,
        RedirectUrl = request.ReturnUrl
      };
      switch (pay.PaymentMethod)
      {
      // None leaves Method unset; any method not listed here throws.
      case PaymentMethod.None:
        break;
      case PaymentMethod.Card:
        paymentRequest.Method = "creditcard";
        break;
      case PaymentMethod.Paypal:
        paymentRequest.Method = "paypal";
        break;
      case PaymentMethod.Giropay:
        paymentRequest.Method = "giropay";
        break;
      case PaymentMethod.Sofort:
        paymentRequest.Method = "sofort";
        break;
      default:
        throw new NotImplementedException();
      }
      // Blocks until the API answers; a failed call surfaces as an AggregateException from Result.
      var paymentResponse = this.PaymentClient.CreatePaymentAsync(paymentRequest).Result;
      string url = paymentResponse.Links.Checkout.Href;

      Trace.WriteLine("start mollie transaction for " + request.IdPayment + " with url " + url);
      request.Forward(url);
      return new TransactionDelegated();
    }

    private static string GetLanguageString(Languages language)
    {
      switch (language)
      {
        case Languages.DeDE:
          return "de_DE";
        case Languages.EnGB:
          return "en_US";
        case Languages.Nlnl:
          return "nl_NL";
        case Languages.FrFR:
          return "fr_FR";
        // Unlisted languages give null, leaving Locale unset.
        default:
          return null;
      }
    }

    public HttpResponse HandleCallback(HttpRequest request)
    {
      var body = request.ContentText;
      Trace.WriteLine($"{this} => {body}");

      // The webhook body is form-encoded: for example "id=abc123" splits into ["id", "abc123"],
      // and the second part is taken as the payment id.
      var parts = body.Split('=');
      if (parts.Length < 2) throw new Exception("payment: no valid mollie response: " + body);
      var molliePaymentId = parts[1].Trim();

      var payment = this.PaymentClient.GetPaymentAsync(molliePaymentId).Result;

      // ID comes back from Metadata, which StartPayment filled with IdPayment; any status not
      // listed maps to None.
      TransactionInfo info = new TransactionInfo()
      {
        ID = payment.Metadata,
        TransactionID = molliePaymentId,
        ProviderCode = this.ProviderCode,
        State = payment.Status switch
        {
          "paid" => TransactionState.Completed,
          "canceled" => TransactionState.Cancelled,
          "expired" => TransactionState.Cancelled,
          "failed" => TransactionState.Cancelled,
          "open" => TransactionState.Pending,
          "authorized" => TransactionState.Prepared,
          "pending" => TransactionState.Pending,
          _ => TransactionState.None,
        }
      };

      if (payment is CreditCardPaymentResponse cc)
      {
        var cd = cc.Details;
        if (cd != null)
        {
          info.Details = new CreditCardDetails()
          {
            CardNumberLastDigits = cd.CardNumber,
            CardHolder = cd.CardHolder,
            CardCompany = cd.CardLabel,
            CardExpiry = null,
          };
        }
      }

      // Amount, currency and time are filled only for paid payments, and without PaidAt the
      // current UTC time is used.
      if (info.State == TransactionState.Completed)
      {
        info.Amount = (decimal) payment.Amount;
        info.Currency = payment.Amount.Currency;
        info.Timestamp = payment.PaidAt?.ToUniversalTime() ?? DateTime.UtcNow;
      }

      // OnTransaction has to be assigned beforehand, since it is invoked without a null check.
      this.OnTransaction(info);

      return new HttpResponse("ok");
    }
    #endregion
  }
}
