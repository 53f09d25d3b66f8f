/*
 * Wraps a string-keyed dictionary of settings: reading a missing key through the indexer yields
 * null instead of throwing, and writing adds or replaces the entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSettings
{
    public Dictionary<string, object> properties;

    public GameSettings(Dictionary<string, object> param)
    {
        properties = param;
    }

    public object this[string key] {
        get
        {
            if (!properties.ContainsKey(key))
            {
                return null;
            }
            return properties[key];
        }
        set
        {
            properties[key] = value;
        }
    }
}
