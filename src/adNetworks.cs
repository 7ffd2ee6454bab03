using System;

 /// <summary>
 /// The ad settings inside the reply; JsonUtility fills the fields by the JSON keys, and they stay
 /// strings as the server sends them.
 /// </summary>
 [Serializable] public class adNetworks {
     public string stageAd;
     public string timerAdEvery;
     public string rewardedAdEvery;
 }
