/*
 * Holds the ad API's status, message and ad settings, parsed from JSON by Unity's JsonUtility.
 */
using System;
using UnityEngine;

 [Serializable] public class AdInfo {
     public adNetworks ads;
     public string status;
     public string msg;
 
     public static AdInfo CreateFromJSON(string jsonString) {
         return JsonUtility.FromJson<AdInfo>(jsonString);
     }
 }
