using System;
using System.Threading.Tasks;
using BrasaVia.Core;
using BrasaVia.Managers;
using UnityEngine;

namespace BrasaVia.API
{
    /// <summary>
    /// Sendet Feedback und Bug Reports aus dem Hauptmenü an das Backend.
    /// </summary>
    public static class FeedbackAPI
    {
        /// <summary>Sendet ein Feedback. true, wenn das Backend es angenommen hat.</summary>
        public static Task<bool> SendFeedbackAsync(FeedbackData feedback)
        {
            return PostJsonAsync("/api/feedback", JsonUtility.ToJson(feedback));
        }

        /// <summary>Sendet einen Bug Report. true, wenn das Backend ihn angenommen hat.</summary>
        public static Task<bool> SendBugReportAsync(BugReportData bugReport)
        {
            return PostJsonAsync("/api/bugreport", JsonUtility.ToJson(bugReport));
        }

        // POST wie beim Spielstand (ServerManager), mit dem Token der Session.
        private static Task<bool> PostJsonAsync(string path, string jsonBody)
        {
            return ServerManager.PostAsync(ServerManager.BaseUrl + path, GameSession.Instance?.Token ?? "", jsonBody);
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
