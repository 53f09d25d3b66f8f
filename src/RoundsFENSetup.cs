/*
 * Static lookup of strings by two integer keys, with outer key 1 holding inner keys 1 through 5.
 */
using System.Collections.Generic;
using UnityEngine;

public class RoundsFENSetup : MonoBehaviour
{
    public static Dictionary<int,Dictionary<int,string>> Rounds = new Dictionary<int, Dictionary<int, string>>
    {
        { 1, new Dictionary<int,string>() { { 1,"" },{ 2,"" },{ 3,"" },{ 4,"" },{ 5,"" } } }
    };
}
