/*
 * Lists the payment methods a start request can ask for; None is the default.
 */
namespace GarreMex.Payment
{
  public enum PaymentMethod
  {
    None,
    Card,
    Paypal,
    Giropay,
    Sofort
  }
}
