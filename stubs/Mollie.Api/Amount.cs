// Stands in for the Mollie client library: an amount as the payments API writes it.
using System.Globalization;

namespace Mollie.Api.Models
{
  public class Amount
  {
    public string Currency { get; set; }

    /// <summary>
    /// The value with two decimals, as the API takes it.
    /// </summary>
    public string Value { get; set; }

    public Amount()
    {
    }

    public Amount(string currency, decimal value)
    {
      this.Currency = currency;
      this.Value = value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public static explicit operator decimal(Amount amount)
    {
      return decimal.Parse(amount.Value, CultureInfo.InvariantCulture);
    }
  }
}
