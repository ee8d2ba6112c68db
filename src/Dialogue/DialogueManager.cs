using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrasaVia.Dialogue
{
    /// <summary>
    /// Spielt Dialoge ab (überlebt Szenenwechsel).
    /// Zeigt die Knoten nacheinander im DialoguePanel, bis alle gezeigt sind
    /// oder der Spieler "Überspringen" geklickt hat.
    ///
    /// Während ein Dialog läuft ist IsBusy gesetzt; OnDialogueStarted/OnDialogueFinished
    /// melden Beginn und Ende (z.B. blendet PersistentUIManager den Quest-Tracker aus).
    /// </summary>
    public class DialogueManager : MonoBehaviour
    {
        public static DialogueManager Instance { get; private set; }

        public static event Action OnDialogueStarted;
        public static event Action OnDialogueFinished;

        public bool IsBusy { get; private set; }

        private void Awake()
        {
            if (Instance != null && Instance != this) { Destroy(gameObject); return; }
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// Startet einen Dialog. Wird ignoriert, solange schon ein Dialog läuft.
        /// </summary>
        public void StartDialogue(List<DialogueNode> nodes)
        {
            if (IsBusy) return;
            if (DialoguePanel.Instance == null)
            {
                Debug.LogWarning("[DialogueManager] Kein DialoguePanel gefunden — Dialog wird nicht gezeigt.");
                return;
            }
            StartCoroutine(PlayDialogue(nodes));
        }

        private IEnumerator PlayDialogue(List<DialogueNode> nodes)
        {
            var panel = DialoguePanel.Instance;
            IsBusy = true;
            panel.ResetSkip();
            OnDialogueStarted?.Invoke();

            foreach (var node in nodes)
            {
                yield return panel.ShowNode(node);
                // Ein Klick auf "Überspringen" beendet den ganzen Dialog
                if (panel.SkipAllRequested) break;
            }

            panel.Hide();
            // IsBusy vor dem Event zurücksetzen, damit Empfänger (Quest-Tracker) wieder reagieren
            IsBusy = false;
            OnDialogueFinished?.Invoke();
        }
    }
}
