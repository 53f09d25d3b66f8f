/*
 * Checks that settings written by SaveData come back through GetData, starting from a deleted save
 * file so that GetData first returns null.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsTests
{
    [Fact]
    public void SaveDataWritesSettingsThatGetDataReadsBack()
    {
        File.Delete(Application.dataPath + "/../save.json");
        Assert.Null(SaveDataClass.GetData());
        SaveDataClass.SaveData(new GameSettings(new Dictionary<string, object> { { "volume", "0.5" } }));
        GameSettings settings = SaveDataClass.GetData();
        Assert.Equal("0.5", settings["volume"]);
        // Reading a key that was never saved gives null instead of throwing.
        Assert.Null(settings["missing"]);
    }
}
