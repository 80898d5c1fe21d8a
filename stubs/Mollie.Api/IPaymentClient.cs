// Stands in for the Mollie client library.
using System.Threading.Tasks;
using Mollie.Api.Models.Payment.Request;
using Mollie.Api.Models.Payment.Response;

namespace Mollie.Api.Client.Abstract
{
  public interface IPaymentClient
  {
    Task<PaymentResponse> CreatePaymentAsync(PaymentRequest request);

    Task<PaymentResponse> GetPaymentAsync(string id);
  }
}
