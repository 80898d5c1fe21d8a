/*
 * Holds the Mollie API key and active flag; Default fills itself through EtcHandler on first read
 * and can be replaced.
 */
using ALBELOR.Sys;

using Payment;

using PaymentMethod = Payment.PaymentMethod;

namespace Payment.Mollie;

class Config
{
    public string ApiKey;
    public bool Active;

    /// <summary>
    /// Fixed to credit card.
    /// </summary>
    public PaymentMethod[] PaymentMethods { get => [PaymentMethod.CreditCard]; }

    static Config _Default;
    internal static Config Default
    {
        get => _Default ??= EtcHandler<Config>.LoadOrCreate("PAYMENT_MOLLIE_CONFIG", Tools.GetFullEtcPath("Mollie"));

        set => _Default = value;
    }
}
