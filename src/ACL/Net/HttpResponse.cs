/*
 * Wraps the text a gateway returns as its answer to a callback.
 */
namespace ACL.Net
{
  public class HttpResponse
  {
    public string Content;

    public HttpResponse(string content)
    {
      this.Content = content;
    }
  }
}
