using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BrasaVia.Dialogue
{
    /// <summary>
    /// UI-Panel für Dialoge.
    /// Zeigt Sprecher-Name, Typewriter-Text und Auswahl-Buttons.
    ///
    /// Einbau: Prefab „DialoguePanel" als Kind des UI-Canvas unter CargoBayPanel o.Ä.
    /// Erforderliche Unity-Komponenten:
    ///   - panelRoot     : Das gesamte Panel-GameObject (wird bei Bedarf ein-/ausgeblendet)
    ///   - speakerNameText: TMP-Text für den Namen des Sprechers (oder das gesamte Panel wenn kein Sprecher)
    ///   - bodyText      : TMP-Text für den Dialog-Body
    ///   - nextButton    : Button für "player_response" (oder "Weiter")
    ///   - skipButton    : Button um den Dialog komplett zu überspringen
    ///   - portraitImage : (optional) Sprechergroße Portrait-Grafik
    /// </summary>
    public class DialoguePanel : MonoBehaviour
    {
        public static DialoguePanel Instance { get; private set; }

        [Header("UI References")]
        public GameObject panelRoot;
        public Image portraitImage;
        public TextMeshProUGUI speakerNameText;
        public TextMeshProUGUI bodyText;
        public Button nextButton;
        public Button skipButton;
        public TextMeshProUGUI nextButtonLabel;
        public TextMeshProUGUI skipButtonLabel;

        [Header("Typewriter")]
        [Range(10, 200)]
        public float charsPerSecond = 40f;

        /// <summary>Wird ausgelöst, wenn der Nutzer auf "Weiter" klickt.</summary>
        public event Action OnNextClicked;
        /// <summary>Wird ausgelöst, wenn der Nutzer auf "Überspringen" klickt.</summary>
        public event Action OnSkipClicked;

        private bool _typewriterDone;
        private bool _typewriterSkip;
        private bool _advanceRequested;
        private bool _skipAllRequested;

        private void Awake()
        {
            // The last panel to wake becomes the instance. An earlier instance is not destroyed.
            Instance = this;
            panelRoot?.SetActive(false);
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        private void Start()
        {
            nextButton?.onClick.AddListener(() => OnNext());
            skipButton?.onClick.AddListener(() => OnSkip());
        }

        // ── Public API ─────────────────────────────────────────────────────

        /// <summary>
        /// Zeigt einen Dialog-Knoten an. Startet Typewriter-Effekt.
        /// Der Aufrufer (DialogueManager) wartet asynchron auf die Aktion des Nutzers.
        /// </summary>
        public IEnumerator ShowNode(DialogueNode node)
        {
            // These flags are reset for every node. _skipAllRequested is deliberately left alone
            // so that one Skip click ends the whole dialogue, until ResetSkip is called.
            _advanceRequested = false;
            _typewriterDone = false;
            _typewriterSkip = false;

            panelRoot?.SetActive(true);

            // Portrait
            if (portraitImage != null)
            {
                bool hasPortrait = !string.IsNullOrEmpty(node.speaker_portrait);
                portraitImage.gameObject.SetActive(hasPortrait);
                if (hasPortrait)
                {
                    // The sprite is loaded from a Resources/Portraits folder. If the sprite is
                    // missing, the previous node's portrait stays visible.
                    var sprite = Resources.Load<Sprite>($"Portraits/{node.speaker_portrait}");
                    if (sprite != null) portraitImage.sprite = sprite;
                }
            }

            // Sprecher-Name
            if (speakerNameText != null)
            {
                // The label is hidden for an empty name, but the text is still assigned, so a null
                // name simply clears it.
                speakerNameText.gameObject.SetActive(!string.IsNullOrEmpty(node.speaker_name));
                speakerNameText.text = node.speaker_name;
            }

            // Buttons anpassen
            if (nextButtonLabel != null)
                nextButtonLabel.text = string.IsNullOrEmpty(node.player_response)
                    ? "Weiter" : node.player_response;

            if (skipButtonLabel != null)
                skipButtonLabel.text = "Überspringen";

            // Typewriter starten
            yield return TypewriterRoutine(node.text);

            // Warten auf Nutzer-Aktion
            yield return new WaitUntil(() => _advanceRequested || _skipAllRequested);
        }

        public void Hide()
        {
            // This is set before StopAllCoroutines. Otherwise a later ShowNode could see a stale
            // state, because the typewriter loop is cut off without setting _typewriterDone.
            _typewriterSkip = true;
            StopAllCoroutines();
            panelRoot?.SetActive(false);
        }

        public bool SkipAllRequested => _skipAllRequested;

        public void ResetSkip() => _skipAllRequested = false;

        // ── Private ────────────────────────────────────────────────────────

        private void OnNext()
        {
            // Wenn Typewriter noch läuft, zeige sofort den gesamten Text
            if (!_typewriterDone)
            {
                // The first click during typing only finishes the text. A second click is needed
                // to advance.
                _typewriterSkip = true;
                return;
            }
            _advanceRequested = true;
            OnNextClicked?.Invoke();
        }

        private void OnSkip()
        {
            _skipAllRequested = true;
            // Advance and the typewriter skip are set as well, so that a ShowNode still typing or
            // waiting at WaitUntil returns at once.
            _typewriterSkip = true;
            _advanceRequested = true;
            OnSkipClicked?.Invoke();
        }

        private IEnumerator TypewriterRoutine(string fullText)
        {
            if (bodyText == null) yield break;

            bodyText.text = fullText;
            // The full text is assigned up front and revealed by character count, so the layout
            // does not shift while typing. fullText must not be null.
            bodyText.maxVisibleCharacters = 0;
            float charsRevealed = 0f;
            int total = fullText.Length;

            while (bodyText.maxVisibleCharacters < total && !_typewriterSkip)
            {
                // This uses unscaled time, so typing still runs when timeScale is 0, for example
                // in a paused game. At 40 chars per second and 60 fps, about 0.67 characters are
                // added per frame, so a character appears roughly every other frame.
                charsRevealed += charsPerSecond * Time.unscaledDeltaTime;
                bodyText.maxVisibleCharacters = Mathf.Min((int)charsRevealed, total);
                yield return null;
            }

            // The count is forced to total so that a skipped or finished run always ends with all
            // text visible.
            bodyText.maxVisibleCharacters = total;
            _typewriterDone = true;
        }
    }
}
