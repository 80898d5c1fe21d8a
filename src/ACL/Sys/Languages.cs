/*
 * Lists the languages a payment can ask for, with None as the default.
 */
namespace ACL.Sys
{
  public enum Languages
  {
    None,
    DeDE,
    EnGB,
    Nlnl,
    FrFR
  }
}
