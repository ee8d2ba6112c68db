/*
 * Scans the asteroid held as TargetingSystem.Instance's CurrentTarget when F is pressed, after
 * checking the cooldown, the target and the distance in that order. The outcome goes to an
 * optional HUD text and to PersistentUIManager notifications. Update counts down two timers: one
 * gating the next scan and one hiding the HUD text. Only a successful scan starts the cooldown, so
 * failed attempts can be retried at once.
 */
using UnityEngine;

using TMPro;

using UnityEngine.InputSystem;

using BrasaVia.Weapons;

using BrasaVia.Mining;

using BrasaVia.UI;

/// <summary>

/// Simpler Asteroid-Scan ohne Minigame.

/// F drücken → Scannt das anvisierte Asteroid-Ziel → zeigt Ergebnis im HUD.

/// 

/// Setup: Auf das Hull GameObject kommen separat zum MiningLaserController.

/// Braucht keinen Raycast – nutzt TargetingSystem.CurrentTarget.

/// </summary>

public class AsteroidScanner : MonoBehaviour

{

    [Header("Scanner-Einstellungen")]

    [Tooltip("Maximale Scan-Reichweite")]

    public float scanRange = 80f;



    [Tooltip("Cooldown zwischen zwei Scans in Sekunden")]

    public float scanCooldown = 3f;



    [Tooltip("Wie lange das Scan-Ergebnis im HUD angezeigt bleibt")]

    public float resultDisplayTime = 3f;



    [Header("HUD")]

    [Tooltip("Optional: Text-Element für Scan-Ergebnis")]

    public TMP_Text scanResultText;



    /// <summary>
    /// Seconds until the next scan is allowed. It can end slightly below zero after counting down,
    /// which still counts as ready.
    /// </summary>
    private float _cooldownTimer;

    /// <summary>
    /// Seconds the HUD text stays visible. ShowResult resets it, so each new message gets the full
    /// resultDisplayTime.
    /// </summary>
    private float _resultTimer;

    private TargetingSystem _targeting;



    /// <summary>Cooldown-Fortschritt 0..1 (0 = bereit). Für die Scanner-Statusleiste.</summary>

    public float CooldownPercent => scanCooldown > 0f ? Mathf.Clamp01(_cooldownTimer / scanCooldown) : 0f;

    /// <summary>Verbleibende Cooldown-Sekunden.</summary>

    public float CooldownRemaining => _cooldownTimer;



    void Start()

    {

        // Read once here. If Instance is still null at Start, every scan reports that no asteroid
        // is marked.
        _targeting = TargetingSystem.Instance;

        // The HUD text stays hidden until the first ShowResult call.
        if (scanResultText != null) scanResultText.gameObject.SetActive(false);

        Debug.Log("[AsteroidScanner] TargetingSystem gefunden: " + (_targeting != null ? "JA" : "NEIN"));

    }



    void Update()

    {

        // Cooldown

        if (_cooldownTimer > 0f) _cooldownTimer -= Time.deltaTime;



        // Result timeout

        if (_resultTimer > 0f)

        {

            // Hiding happens only in the frame the timer crosses zero. After that, the outer check
            // skips this block.
            _resultTimer -= Time.deltaTime;

            if (_resultTimer <= 0f && scanResultText != null)

                scanResultText.gameObject.SetActive(false);

        }



        // Input

        if (Keyboard.current != null && Keyboard.current.fKey.wasPressedThisFrame)

        {

            // Timers are decremented before this call, so a scan in the frame the cooldown reaches
            // zero goes through.
            TryScan();

        }

    }



    void TryScan()

    {

        // Cooldown prüfen

        if (_cooldownTimer > 0f)

        {

            // With scanCooldown 3, a press 1.2 s after a successful scan shows "(1.8s)" and
            // changes no state.
            ShowResult($"Scanner lädt... ({_cooldownTimer:F1}s)", Color.gray);

            PersistentUIManager.Instance?.ShowNotification(

                $"Scanner lädt... ({_cooldownTimer:F1}s)", NotificationType.Info, 1.5f);

            return;

        }



        // Target prüfen - Asteroid auf verschiedene Arten finden!

        AsteroidContent asteroid = GetTargetedAsteroid();

        if (asteroid == null)

        {

            ShowResult("Kein Asteroid markiert", Color.gray);

            PersistentUIManager.Instance?.ShowNotification(

                "Kein Asteroid markiert", NotificationType.Warning, 2f);

            Debug.Log("[AsteroidScanner] Scan fehlgeschlagen: Kein Asteroid Target");

            return;

        }



        // Entfernung prüfen

        float distance = Vector3.Distance(transform.position, asteroid.transform.position);

        Debug.Log($"[AsteroidScanner] Ship @ {transform.position}, Asteroid @ {asteroid.transform.position}, Distance: {distance:F1}m (Max: {scanRange}m)");

        // The distance is measured between the two transform positions. With scanRange 80 and an
        // asteroid 95 m away, this path reports "95m / 80m" and leaves the cooldown untouched.
        if (distance > scanRange)

        {

            ShowResult($"Zu weit entfernt ({distance:F0}m / {scanRange:F0}m)", Color.red);

            PersistentUIManager.Instance?.ShowNotification(

                $"Zu weit entfernt ({distance:F0}m / max {scanRange:F0}m)", NotificationType.Error, 2.5f);

            Debug.LogWarning($"[AsteroidScanner] Scan fehlgeschlagen: Zu weit ({distance:F0}m > {scanRange}m)");

            return;

        }



        // Scan ausführen

        asteroid.Scan();

        // The cooldown starts only here, after asteroid.Scan() has run.
        _cooldownTimer = scanCooldown;



        string resName  = asteroid.GetResourceName();

        Color baseColor = asteroid.GetScanColor();

        float amount    = asteroid.resourceAmount;



        Debug.Log($"[AsteroidScanner] DEBUG: Type={asteroid.resourceType}, Color={baseColor}, Name={resName}");



        // A None resource shows only "Leer", without the name and amount read above.
        if (asteroid.resourceType == ResourceType.None)

        {

            ShowResult("<color=#FF4444>Leer</color>", Color.red);

            PersistentUIManager.Instance?.ShowNotification(

                $"Scan: {asteroid.gameObject.name} — Leer",

                NotificationType.Warning, 3f);

        }

        else

        {

            string amountStr = $"<b>{resName}</b>: {amount:F0} Einheiten";

            ShowResult($"Scan: {amountStr}", baseColor);

            PersistentUIManager.Instance?.ShowNotification(

                $"Scan: {resName}  ·  {amount:F0} Einh.",

                NotificationType.Success, 3f);

        }



        Debug.Log($"[AsteroidScanner] Scan: {resName} ({amount:F0}) — {asteroid.gameObject.name}");

    }



    /// <summary>
    /// Returns null when there is no targeting system or no current target. Otherwise it searches
    /// the target itself, then its parents, then its children, and returns the first
    /// AsteroidContent found.
    /// </summary>
    AsteroidContent GetTargetedAsteroid()

    {

        if (_targeting == null) return null;

        Transform target = _targeting.CurrentTarget;

        if (target == null) return null;



        // Suche nach AsteroidContent im Target oder dessen Parents

        AsteroidContent asteroid = target.GetComponent<AsteroidContent>();

        if (asteroid != null) return asteroid;



        // Versuche alle Parents zu durchsuchen

        asteroid = target.GetComponentInParent<AsteroidContent>();

        if (asteroid != null) return asteroid;



        // Versuche in den Children des Targets zu suchen

        asteroid = target.GetComponentInChildren<AsteroidContent>();

        return asteroid;

    }



    void ShowResult(string message, Color color)

    {

        // Without a text field, only the notifications appear, and _resultTimer is not started.
        if (scanResultText == null) return;

        scanResultText.text  = message;

        scanResultText.color = color;

        scanResultText.gameObject.SetActive(true);

        _resultTimer = resultDisplayTime;

    }



    // Debug: Scan-Range im Editor anzeigen

    void OnDrawGizmosSelected()

    {

        // Draws the scan range as a semi-transparent cyan sphere, shown only while the object is
        // selected in the editor.
        Gizmos.color = new Color(0f, 1f, 1f, 0.3f);

        Gizmos.DrawWireSphere(transform.position, scanRange);

    }

}
