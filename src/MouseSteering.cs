using UnityEngine;
using UnityEngine.InputSystem;
using BrasaVia.Utility;

/// <summary>
/// Maus-Steuerung des Spielerschiffs.
/// Rechte Maustaste halten → das Schiff dreht mit der Mausbewegung (Gieren/Nicken).
/// Schub 0..1 kommt vom Throttle-Slider/Buttons (SetThrust), der Boost vom FuelSystem des Schiffs.
/// Solange der InputLock gesperrt ist, wird keine Eingabe gelesen.
/// </summary>
public class MouseSteering : MonoBehaviour
{
    [Header("Antrieb")]
    [Tooltip("Geschwindigkeit bei vollem Schub (Einheiten/Sekunde)")]
    public float maxSpeed = 40f;

    [Tooltip("Geschwindigkeits-Faktor während Boost")]
    public float boostMultiplier = 2f;

    [Header("Steuerung")]
    [Tooltip("Drehung in Grad pro Pixel Mausbewegung")]
    public float mouseSensitivity = 0.1f;

    /// <summary>Schub 0..1.</summary>
    public float CurrentThrust { get; private set; }

    /// <summary>True, solange mit gehaltener rechter Maustaste gesteuert wird.</summary>
    public bool IsSteeringHeld { get; private set; }

    /// <summary>Boost aktiv (aus dem FuelSystem).</summary>
    public bool IsBoostActive => _fuel != null && _fuel.IsBoostActive;

    /// <summary>Boost-Reserve 0..1 = Treibstoffstand des FuelSystems.</summary>
    public float BoostLevel => _fuel != null ? _fuel.FuelPercent : 0f;

    private FuelSystem _fuel;

    void Start()
    {
        _fuel = GetComponent<FuelSystem>();
    }

    void Update()
    {
        bool locked = InputLock.Instance != null && InputLock.Instance.IsLocked;
        var mouse = Mouse.current;

        IsSteeringHeld = !locked && mouse != null && mouse.rightButton.isPressed;

        if (IsSteeringHeld)
        {
            // Maus nach rechts → Gieren nach rechts, Maus nach oben → Nase hoch
            Vector2 delta = mouse.delta.ReadValue();
            transform.Rotate(-delta.y * mouseSensitivity, delta.x * mouseSensitivity, 0f);
        }

        // Vorwärtsflug nach Schub, im Boost schneller
        float speed = CurrentThrust * maxSpeed * (IsBoostActive ? boostMultiplier : 1f);
        transform.position += transform.forward * speed * Time.deltaTime;
    }

    /// <summary>
    /// Setzt den Schub (wird auf 0..1 begrenzt).
    /// </summary>
    public void SetThrust(float thrust)
    {
        CurrentThrust = Mathf.Clamp01(thrust);
    }
}
