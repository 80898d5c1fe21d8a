namespace GarreMex.Payment
{
  public class TransactionResult
  {
  }

  /// <summary>
  /// The payment goes on at the provider; its outcome arrives through the callback.
  /// </summary>
  public class TransactionDelegated : TransactionResult
  {
  }
}
