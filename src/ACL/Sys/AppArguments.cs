/*
 * Turns name=value command line arguments into a lookup by name, splitting at the first '=' so a
 * value may itself contain '='.
 */
using System.Collections.Generic;

namespace ACL.Sys
{
  // Command line arguments written name=value.
  public class AppArguments
  {
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    public AppArguments(string[] args)
    {
      foreach (string arg in args)
      {
        int split = arg.IndexOf('=');
        // split > 0 drops arguments with no '=' or with an empty name; a repeated name keeps its
        // last value.
        if (split > 0) this.values[arg.Substring(0, split)] = arg.Substring(split + 1);
      }
    }

    /// <summary>
    /// An unknown name gives null instead of throwing.
    /// </summary>
    public string this[string name] => this.values.TryGetValue(name, out string value) ? value : null;
  }
}
