/*
 * States a reported transaction can be in; None is the default.
 */
namespace GarreMex.Payment
{
  public enum TransactionState
  {
    None,
    Pending,
    Prepared,
    Completed,
    Cancelled
  }
}
