using System;
using System.Collections;
using UnityEngine;

public class PlayerPrefsCache {

  private string name;
  private TimeSpan ttl;

  public PlayerPrefsCache(string name, int ttlSeconds = int.MaxValue) {
    this.name = name;
    ttl = TimeSpan.FromSeconds(ttlSeconds);
  }

  private Hashtable Load() {
    return (Hashtable) MiniJSON.jsonDecode(PlayerPrefs.GetString(name, "{}"));
  }

  private void Save(Hashtable cache) {
    PlayerPrefs.SetString(name, MiniJSON.jsonEncode(cache));
  }

  private static string Key(string[] keys) {
    return string.Join("/", keys);
  }

  public string get(params string[] keys) {
    string entry = Load()[Key(keys)] as string;
    if (entry == null) {
      return null;
    }
    int split = entry.IndexOf(' ');
    if (new TimeSpan(DateTime.UtcNow.Ticks - long.Parse(entry.Substring(0, split))) > ttl) {
      return null;
    }
    return entry.Substring(split + 1);
  }

  public void set(string value, params string[] keys) {
    Hashtable cache = Load();
    cache[Key(keys)] = DateTime.UtcNow.Ticks + " " + value;
    Save(cache);
  }

  public void Delete(params string[] keys) {
    Hashtable cache = Load();
    cache.Remove(Key(keys));
    Save(cache);
  }

  public void Clear() {
    PlayerPrefs.SetString(name, "{}");
  }
}
