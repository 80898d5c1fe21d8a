/*
 * Connects the payment gateway interface to the Mollie payment API, using the key and flags in
 * Config.Default. StartPayment turns the request's method, language and amount into a Mollie
 * payment, creates it synchronously and passes the checkout link to the request's Forward
 * callback. The caller's payment ID travels as metadata, so HandleCallback can read the
 * transaction ID from the webhook body, fetch the payment and rebuild a TransactionInfo for
 * OnTransaction, which must be set before a callback arrives.
 */
using ALBELOR.Net;
using ALBELOR.Sys;

using Payment;

using System.Diagnostics;
using System.Net.Http;

using Mollie.Api.Client;
using Mollie.Api.Client.Abstract;
using Mollie.Api.Models;
using Mollie.Api.Models.Payment.Response;
using Mollie.Api.Models.Payment.Request;

namespace Payment.Mollie;

public class Gateway : IGateway
{
    public override string ToString() => Name;

    public bool Active => Config.Default.Active;
    public PaymentMethod[] PaymentMethods => Config.Default.PaymentMethods;

    public string Name => "Mollie";
    public string ProviderCode => "mollie";

    public string Currency = "EUR";

    public Action<TransactionInfo> OnTransaction { private get; set; }

    IPaymentClient _PaymentClient;
    /// <summary>
    /// Built on first use with the key then in Config.Default; later config changes do not reach an
    /// existing client.
    /// </summary>
    IPaymentClient PaymentClient => _PaymentClient ??= new PaymentClient(ApiKey);

    string ApiKey => Config.Default.ApiKey;

    public void StartPayment(StartPaymentRequest request)
    {
        var info = request.Info;
        // None leaves Method null; any method not listed throws before the API is called.
        string method = info.PaymentMethod switch
        {
            PaymentMethod.None => null,
            PaymentMethod.CreditCard => "creditcard",
            PaymentMethod.PayPal => "paypal",
            PaymentMethod.Giropay => "giropay",
            PaymentMethod.Sofort => "sofort",
            _ => throw new NotImplementedException()
        };

        PaymentRequest _request = new()
        {
            Amount = new Amount(info.Currency ?? Currency, info.Amount),
            Locale = GetLanguageString(info.Language),

            Description = info.Description,
            Metadata = request.IdPayment,

            WebhookUrl = request.CallbackUrl,
            RedirectUrl = request.ReturnUrl,

            Method = method,
        };

        // .Result blocks until Mollie answers; if the call fails the exception propagates and
        // Forward is never invoked.
        var payment = PaymentClient.CreatePaymentAsync(_request).Result;
        string url = payment.Links.Checkout.Href;

        Trace.WriteLine($"start mollie transaction for {request.IdPayment} with url {url}");
        request.Forward.Invoke(url);
    }

    static string GetLanguageString(Languages language)
    {
        return language switch
        {
            Languages.DE => "de_DE",
            Languages.EN => "en_US",
            Languages.NL => "nl_NL",
            Languages.FR => "fr_FR",
            _ => null
        };
    }

    public HttpResponse HandleCallback(HttpRequest request)
    {
        var parameters = request.ContentText;
        Trace.WriteLine($"{this} => {parameters}");

        // A body such as "id=tr_abc" splits into ["id", "tr_abc"]; a body with no '=' is rejected.
        var parts = parameters.Split('=');
        if (parts.Length < 2)
        {
            throw new Exception("payment: no valid mollie response: " + parameters);
        }
        string transactionID = parts[1].Trim();

        var response = PaymentClient.GetPaymentAsync(transactionID).Result;
        string requestID = response.Metadata;

        TransactionInfo trans = new()
        {
            ID = requestID,
            TransactionID = transactionID,
            State = response.Status switch
            {
                "paid" => TransactionState.Success,
                "canceled" => TransactionState.Fail,
                "expired" => TransactionState.Fail,
                "failed" => TransactionState.Fail,
                "open" => TransactionState.Async,
                "authorized" => TransactionState.Pending,
                "pending" => TransactionState.Async,
                _ => TransactionState.Unknown
            }
        };

        if (response is CreditCardPaymentResponse cc &&
            cc.Details is CreditCardPaymentResponseDetails details)
        {
            trans.Details = new CreditCardDetails(
                cardNumber: details.CardNumber,
                cardHolder: details.CardHolder,
                cardLabel: details.CardLabel, null
            );
        }

        // Amount, currency and time are set only for paid payments; a missing paid time falls back
        // to now in UTC.
        if (trans.State == TransactionState.Success)
        {
            trans.Amount = (decimal)response.Amount;
            trans.Currency = response.Amount.Currency;
            trans.Timestamp = response.PaidAt?.ToUniversalTime() ?? DateTimeOffset.UtcNow;
        }

        OnTransaction.Invoke(trans);
        return new HttpResponse("ok");
    }
}
