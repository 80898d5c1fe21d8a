/*
 * Carries what the buyer pays for: amount, currency, method, language, and a description with an
 * optional invoice number.
 */
using ACL.Sys;

namespace GarreMex.Payment
{
  public class PaymentInfo
  {
    public decimal Amount;

    public string Currency;

    public Languages Language;

    public PaymentMethod PaymentMethod;

    public string Description;

    public string InvoiceNumber;

    public string DescriptionWithInvoiceNumber()
    {
      // E.g. 'Order' with invoice '42' gives 'Order 42'; a null or empty invoice leaves the
      // description alone.
      return string.IsNullOrEmpty(this.InvoiceNumber) ? this.Description : this.Description + " " + this.InvoiceNumber;
    }
  }
}
