using System;

public class LocalizationCode
{
    public string code;
    public string name;

    public LocalizationCode(string code, string name)
    {
        this.code = code;
        this.name = name;
    }
}

/// <summary>
/// A language file in Resources, named by its code: { "items": [ { "key": ..., "value": ... } ] }.
/// </summary>
[Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
