using UnityEngine;

using UnityEngine.InputSystem;



/// <summary>

/// Verwaltet den Treibstoffvorrat des Spielerschiffs.

/// Verbrauch: steigt mit Antriebsleistung + zusätzlich beim Boost.

/// Bei 0 Treibstoff kann kein Boost mehr gestartet werden.

/// </summary>

public class FuelSystem : MonoBehaviour

{

    [Header("Treibstoff")]

    [Tooltip("Maximaler Treibstoffvorrat")]

    public float maxFuel = 1000f;

    [Tooltip("Verbrauch pro Sekunde bei vollem Schub (Thrust = 1)")]

    public float fuelDrainPerThrust = 5f;

    [Tooltip("Zusätzlicher Verbrauch pro Sekunde während Boost")]

    public float boostFuelDrain = 20f;

    [Tooltip("Treibstoff-Regeneration pro Sekunde (0 = keine Regen)")]

    public float fuelRegenRate = 0f;



    // Public Properties

    public float CurrentFuel    { get; private set; }

    public float MaxFuel        => maxFuel;

    /// <summary>
    /// Returns 0 when maxFuel is 0 or less, which avoids division by zero.
    /// </summary>
    public float FuelPercent    => maxFuel > 0 ? CurrentFuel / maxFuel : 0f;

    public bool  HasFuel        => CurrentFuel > 0f;



    // Externe Boost-Steuerung (z.B. von BoostButtonUI)

    private bool _uiBoostRequested;



    /// <summary>

    /// True wenn Boost gerade AKTIV ist (Space oder Button + Treibstoff vorhanden)

    /// </summary>

    public bool IsBoostActive { get; private set; }

    

    // Zugriff auf Steering für Thrust

    private MouseSteering _steering;



    void Awake()

    {

        CurrentFuel = maxFuel;

        _steering   = GetComponent<MouseSteering>();

    }



    void Update()

    {

        // Boost bestimmt: Space ODER externe UI-Anfrage + Treibstoff vorhanden

        bool boostInput = (Keyboard.current != null && Keyboard.current.spaceKey.isPressed)

                          || _uiBoostRequested;

        // Boost needs fuel above zero at the start of the frame. The last frame of boost may drain
        // the tank to exactly 0.
        bool boostActive = boostInput && HasFuel;

        IsBoostActive = boostActive;

        // Cleared every frame, so a UI has to call RequestBoost every frame it wants boost. A
        // request made after this Update runs takes effect on the next frame.
        _uiBoostRequested = false; // Reset



        // Thrust bestimmt den Grund-Verbrauch

        float steeringThrust = _steering != null ? _steering.CurrentThrust : 0f;

        // Example: thrust 0.5 × 5 = 2.5/s, plus 20 while boosting = 22.5/s. Full 1000 fuel then
        // lasts about 44 s.
        float totalDrain = steeringThrust * fuelDrainPerThrust;

        

        if (boostActive)

            totalDrain += boostFuelDrain;



        CurrentFuel = Mathf.Clamp(CurrentFuel - totalDrain * Time.deltaTime, 0f, maxFuel);



        // Optional: Treibstoff-Regeneration (z.B. am Dock oder über Zeit)

        if (fuelRegenRate > 0f && CurrentFuel < maxFuel)

        {

            // Regen is applied after the drain, so with both active the net change is regen minus
            // drain.
            CurrentFuel = Mathf.Min(CurrentFuel + fuelRegenRate * Time.deltaTime, maxFuel);

        }

    }



    /// <summary>

    /// Manuelles Triggern des Boost-Zustands (z.B. vom Button-UI).

    /// Die FuelSystem-Update setzt es dann in der nächsten Frame-Prüfung auf true.

    /// </summary>

    public void RequestBoost() => _uiBoostRequested = true;



    /// <summary>

    /// Treibstoff auffüllen (z.B. an der Station oder durch Loot).

    /// </summary>

    public void Refuel(float amount)

    {

        // Fuel above maxFuel is cut off.
        CurrentFuel = Mathf.Min(CurrentFuel + amount, maxFuel);

    }



    /// <summary>

    /// Setzt den Treibstoff direkt (z.B. beim Laden eines Spielstands).

    /// </summary>

    public void SetFuel(float current, float max)

    {

        // max is set before current is clamped, so current is limited by the new maximum.
        maxFuel     = max;

        CurrentFuel = Mathf.Clamp(current, 0f, max);

    }

}
