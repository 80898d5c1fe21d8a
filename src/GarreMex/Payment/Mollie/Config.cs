/*
 * Holds the Mollie API key and active flag, loaded or created once on first access and replaceable
 * through the setter.
 */
using ACL.Sys;

namespace GarreMex.Payment.Mollie
{
  internal class Config
  {
    private static Config _Default;
    internal static Config Default
    {
      get { return Config._Default ?? (Config._Default = EtcHandler<Config>.LoadOrCreate("PAYMENT_MOLLIE_CONFIG", Tools.GetFullEtcPath("Mollie"))); }
      set { Config._Default = value; }
    }

    public string ApiKey;

    public bool Active;

    public PaymentMethod[] PaymentMethods => new[]{PaymentMethod.Card};
  }
}
