using UnityEngine;
using TMPro;
using BrasaVia.Core;

namespace BrasaVia.UI
{
    /// <summary>
    /// Spieler-Info im Combat-HUD: Name und Level aus der GameSession.
    /// Wird bei jedem Aktivieren neu befüllt (PersistentUIManager.RefreshPlayerInfo schaltet enabled um).
    /// </summary>
    public class PlayerInfoPanel : MonoBehaviour
    {
        [Header("UI References")]
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI levelText;

        private void OnEnable()
        {
            var session = GameSession.Instance;
            if (session == null) return;

            if (nameText != null) nameText.text = session.Username;
            if (levelText != null) levelText.text = $"Level {session.Level}";
        }
    }
}
