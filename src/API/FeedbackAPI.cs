using System;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace BrasaVia.API
{
    /// <summary>
    /// Sendet Feedback und Bug Reports aus dem Hauptmenü an das Backend.
    /// </summary>
    public static class FeedbackAPI
    {
        private static string BaseUrl
        {
            get
            {
                const string defaultUrl = "https://auth.backend.example";
                // Eine in PlayerPrefs gespeicherte URL ersetzt den Standard (wie im ServerManager).
                return PlayerPrefs.GetString("sc_auth_url", defaultUrl);
            }
        }

        /// <summary>Sendet ein Feedback. true, wenn das Backend es angenommen hat.</summary>
        public static Task<bool> SendFeedbackAsync(FeedbackData feedback)
        {
            return PostJsonAsync(BaseUrl + "/api/feedback", JsonUtility.ToJson(feedback));
        }

        /// <summary>Sendet einen Bug Report. true, wenn das Backend ihn angenommen hat.</summary>
        public static Task<bool> SendBugReportAsync(BugReportData bugReport)
        {
            return PostJsonAsync(BaseUrl + "/api/bugreport", JsonUtility.ToJson(bugReport));
        }

        private static async Task<bool> PostJsonAsync(string url, string jsonBody)
        {
            var bytes = Encoding.UTF8.GetBytes(jsonBody);
            using var req = new UnityWebRequest(url, "POST");
            req.uploadHandler   = new UploadHandlerRaw(bytes);
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
            req.timeout = 10;

            var op = req.SendWebRequest();
            while (!op.isDone) await Task.Yield();

            if (req.result != UnityWebRequest.Result.Success)
                Debug.LogWarning($"[FeedbackAPI] POST {url} fehlgeschlagen: {req.error}");

            return req.result == UnityWebRequest.Result.Success;
        }
    }

    /// <summary>Feedback aus dem Hauptmenü (Felder wie im Backend-JSON).</summary>
    [Serializable]
    public class FeedbackData
    {
        public int user_id;
        public string username;
        public string category;
        public string subject;
        public string message;
        public string game_version;
    }

    /// <summary>Bug Report aus dem Hauptmenü (Felder wie im Backend-JSON).</summary>
    [Serializable]
    public class BugReportData
    {
        public int user_id;
        public string username;
        public string severity;
        public string title;
        public string description;
        public string steps_to_reproduce;
        public string game_version;
        public string unity_version;
        public string os;
    }
}
