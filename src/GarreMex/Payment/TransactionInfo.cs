/*
 * Describes one reported transaction state, with provider-specific extras in Details, such as the
 * CreditCardDetails declared alongside.
 */
using System;

namespace GarreMex.Payment
{
  public class TransactionInfo
  {
    public string ID;

    public string TransactionID;

    public string ProviderCode;

    public TransactionState State;

    public object Details;

    public decimal? Amount;

    public string Currency;

    public DateTime? Timestamp;
  }

  public class CreditCardDetails
  {
    public string CardNumberLastDigits;

    public string CardHolder;

    public string CardCompany;

    public string CardExpiry;
  }
}
