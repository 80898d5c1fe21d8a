/*
 * Holds the raw text body of an incoming request for a gateway.
 */
namespace ACL.Net
{
  public class HttpRequest
  {
    public string ContentText;
  }
}
