using System;

namespace GarreMex.Payment
{
  public class StartPaymentRequest
  {
    public string IdPayment;

    public PaymentInfo Info;

    public string CallbackUrl;

    public string ReturnUrl;

    /// <summary>
    /// Sends the buyer to the URL it is given.
    /// </summary>
    public Action<string> Forward;
  }
}
