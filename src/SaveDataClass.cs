/*
 * Stores GameSettings as indented JSON in save.json, one folder above Application.dataPath.
 * GetData returns null when the file is missing and otherwise parses it with Newtonsoft. SaveData
 * creates the folder if needed and overwrites the file.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SaveDataClass : MonoBehaviour
{
    static string path = Application.dataPath + "/../save.json";
    static string directoryPath = Path.GetDirectoryName(path);
    public static GameSettings GetData()
    {
        GameSettings returnData = null;
        if (File.Exists(path))
        {
            // Newtonsoft returns whole numbers as long, and nested objects and arrays as JObject
            // and JArray, not plain dictionaries.
            returnData = new GameSettings(JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)));
        }
        return returnData;
    }

    public static void SaveData(GameSettings data)
    {
        if (!Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }
        var saveJson = JsonConvert.SerializeObject(data.properties, Formatting.Indented);
        File.WriteAllText(path, saveJson);
        Debug.Log("Data saved to file at : " + path);

    }
}
