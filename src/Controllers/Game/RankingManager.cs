/*
 * Shows a leaderboard fetched with a GET from URI and submits scores by POSTing a small JSON body.
 * Show opens the panel and starts FetchRanking, which clears earlier rows, parses the response
 * with JsonUtility, sorts entries by score and instantiates one RankingUser row per entry, each
 * with a newly generated card. Post is a coroutine that the caller must run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;


namespace SOLLAZO.Controllers.Game {
public sealed class RankingManager : MonoBehaviour
{

  [System.Serializable]
  public class ResponseData
  {
      public string status;
      public User[] ranking;
  }
  
  [System.Serializable]
  public class User
  {
      public string name;
      public int score;
      public int date;
  }
  
  [SerializeField]
  private RankingUser userPrefab;
  
  [SerializeField]
  private RankingUser userSelfPrefab;

  [SerializeField]
  private Transform parent;
  
  [SerializeField]
  private GameObject loadingText;

  [SerializeField]
  private GameObject RankingPanel;

  /// <summary>
  /// Stops repeated Show calls from fetching in parallel; it is cleared on both the success path
  /// and the error path.
  /// </summary>
  private bool isRunning = false;
  
  private List<RankingUser> users = new List<RankingUser>();
  
  private List<User> usersData = new List<User>();
  
  // The setting RANKING_URI points it elsewhere, e.g. at a server on this machine.
  static string URI => Environment.GetEnvironmentVariable("RANKING_URI") ?? "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";

  public void Show()
  {
    RankingPanel.SetActive(true);
    StartCoroutine(FetchRanking());
  }

  public void Hide()
  {
    RankingPanel.SetActive(false);
  }

  private void Clear()
  {
    foreach (var user in users)
    {
      Destroy(user.gameObject);
    }
    
    users.Clear();
    usersData.Clear();
  }
  
  private IEnumerator FetchRanking()
  {
    if (isRunning) yield break;

    isRunning = true;
    loadingText.SetActive(true);

    Clear();

    using var request = UnityWebRequest.Get(URI);

    yield return request.SendWebRequest();
 
    if (request.isHttpError || request.isNetworkError) {
      Debug.Log(request.error);
    }
    else
    {
      var cardGenerator = new CardGenerator();
      cardGenerator.Initialize();

      var json = request.downloadHandler.text;
      var data = JsonUtility.FromJson<ResponseData>(json);
      
      Debug.Log(json);
      Debug.Log(data.status);

      // An answer with no ranking, e.g. an error status, gives an empty list.
      foreach (var d in data.ranking ?? new User[0])
      {
        usersData.Add(d);
      }
      // Highest score first; the rank shown is i + 1 in this order, so the top entry is 1.
      usersData.Sort((a, b) => b.score - a.score);

      for (var i = 0; i < usersData.Count; i++)
      {
        // The card comes from cardGenerator.Gen() with no input from the user's data.
        var stats = cardGenerator.Gen();
        var user = Instantiate(userPrefab, parent);
        user.Setup(i+1, usersData[i].name, usersData[i].score, stats);
        users.Add(user);
        
      }
    }

    loadingText.SetActive(false);
    isRunning = false;
  }

  public IEnumerator Post(string name, string score)
  {
    using var request = new UnityWebRequest(URI, "POST");
    // Both fields are sent as JSON strings, the score included.
    string json = "{ \"name\" : \"" + EscapeJsonString(name) + "\", \"score\" : \"" + EscapeJsonString(score) + "\" }";
    byte[] bodyRaw = new System.Text.UTF8Encoding().GetBytes(json);
    request.uploadHandler = new UploadHandlerRaw(bodyRaw);
    request.downloadHandler = new DownloadHandlerBuffer();
    request.SetRequestHeader("Content-Type", "application/json");

    yield return request.SendWebRequest();
 
    if (request.isHttpError || request.isNetworkError) {
      Debug.Log(request.error);
    }
    else
    {
      var data = JsonUtility.FromJson<ResponseData>(request.downloadHandler.text);
      Debug.Log(data.status);
    }
  }

  private static string EscapeJsonString(string value)
  {
    if (value == null) return "";
    var sb = new System.Text.StringBuilder(value.Length);
    foreach (var c in value)
    {
      switch (c)
      {
        case '"': sb.Append("\\\""); break;
        case '\\': sb.Append("\\\\"); break;
        default:
          if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
          else sb.Append(c);
          break;
      }
    }
    return sb.ToString();
  }
}
}
