using System;
using System.IO;
using System.Text.Json;

namespace ACL.Sys
{
  public static class EtcHandler<T> where T : new()
  {
    private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, WriteIndented = true };

    // A missing file is written with a new T, so the user finds a config to fill in.
    public static T LoadOrCreate(string variable, string path)
    {
      path = Environment.GetEnvironmentVariable(variable) ?? path;
      if (File.Exists(path)) return JsonSerializer.Deserialize<T>(File.ReadAllText(path), EtcHandler<T>.Options);

      T value = new T();
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
      File.WriteAllText(path, JsonSerializer.Serialize(value, EtcHandler<T>.Options));
      return value;
    }
  }
}
