/*
 * Builds the path of a named JSON config under etc in the working directory.
 */
using System.IO;

namespace ACL.Sys
{
  public static class Tools
  {
    public static string GetFullEtcPath(string name)
    {
      return Path.Combine(Directory.GetCurrentDirectory(), "etc", name + ".json");
    }
  }
}
