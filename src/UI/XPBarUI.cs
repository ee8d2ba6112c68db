/*
 * Shows the session's experience progress and, while a skill is training, that training's progress
 * as image fill amounts. It refreshes on enable and then about once per second of unscaled time
 * from Update.
 */
using BrasaVia.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.UI
{
    public class XPBarUI : MonoBehaviour
    {
        [SerializeField] private Image xpFill;
        [SerializeField] private Image skillTrainingFill;
        [SerializeField] private GameObject skillTrainingPanel;

        private float _nextUpdate;

        private void OnEnable()
        {
            Refresh();
        }

        private void Update()
        {
            if (Time.unscaledTime < _nextUpdate)
                return;
            _nextUpdate = Time.unscaledTime + 1f;
            Refresh();
        }

        public void Refresh()
        {
            GameSession session = GameSession.Instance;
            if (session == null)
                return;

            if (xpFill != null)
            {
                // Guards the division, so an ExperienceToNextLevel of 0 or less shows an empty
                // bar. For example, 250 of 1000 fills to 0.25, and values past the target clamp to
                // 1.
                float fill = session.ExperienceToNextLevel > 0
                    ? Mathf.Clamp01((float)session.Experience / session.ExperienceToNextLevel)
                    : 0f;
                xpFill.fillAmount = fill;
            }

            GameSession.ActiveSkillTraining training = session.CurrentSkillTraining;
            // The panel is hidden when there is no training or the training is complete.
            bool training_active = training != null && !training.IsComplete;

            if (skillTrainingPanel != null)
                skillTrainingPanel.SetActive(training_active);

            if (training_active && skillTrainingFill != null)
                skillTrainingFill.fillAmount = training.Progress;
        }
    }
}
