using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static BrasaVia.Core.GameSession;

namespace BrasaVia.UI
{
    /// <summary>
    /// Einzelner Eintrag im QuestTrackerUI: Titel und Fortschritt einer Quest.
    ///
    /// Prefab-Kinder (per Name gesucht, fehlende werden ignoriert):
    ///   TitleLabel, ProgressLabel (TMP_Text), ProgressFill (Image, fillAmount)
    /// </summary>
    public class QuestEntry : MonoBehaviour
    {
        public void Initialize(ActiveQuest quest)
        {
            var title    = transform.Find("TitleLabel")   ?.GetComponent<TMP_Text>();
            var progress = transform.Find("ProgressLabel")?.GetComponent<TMP_Text>();
            var fill     = transform.Find("ProgressFill") ?.GetComponent<Image>();

            if (title != null) title.text = quest.Title;

            // Fortschritt nur wenn RequiredProgress > 0 (wie im Quest-Panel)
            bool hasProgress = quest.RequiredProgress > 0;
            if (progress != null)
                progress.text = hasProgress ? $"{quest.CurrentProgress} / {quest.RequiredProgress}" : "";
            if (fill != null)
                fill.fillAmount = hasProgress ? Mathf.Clamp01((float)quest.CurrentProgress / quest.RequiredProgress) : 0f;
        }
    }
}
