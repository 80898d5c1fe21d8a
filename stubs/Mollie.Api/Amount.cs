// Stands in for the Mollie client library.
using System.Globalization;

namespace Mollie.Api.Models
{
  public class Amount
  {
    public string Currency { get; set; }

    // With two decimals, as the API takes it.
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
