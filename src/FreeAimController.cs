using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Freies Zielen: Solange die Taste gehalten wird, schießt das WeaponSystem entlang der
/// Blickrichtung der Kamera statt auf den vorausberechneten Zielpunkt.
/// followCamera wird vom PlayerSpawner gesetzt.
/// </summary>
public class FreeAimController : MonoBehaviour
{
    [Tooltip("Kamera, deren Blickrichtung das Ziel vorgibt (leer = Camera.main)")]
    public FollowCamera followCamera;

    [Tooltip("Taste für freies Zielen (gedrückt halten)")]
    public Key freeAimKey = Key.LeftAlt;

    /// <summary>True, solange die Free-Aim-Taste gehalten wird.</summary>
    public bool IsActive { get; private set; }

    void Update()
    {
        IsActive = Keyboard.current != null && Keyboard.current[freeAimKey].isPressed;
    }

    /// <summary>
    /// Punkt in range Metern Entfernung entlang der Blickrichtung der Kamera.
    /// </summary>
    public Vector3 GetAimWorldPoint(float range)
    {
        Transform cam = followCamera != null ? followCamera.transform : null;
        if (cam == null && Camera.main != null) cam = Camera.main.transform;
        if (cam == null) cam = transform;

        return cam.position + cam.forward * range;
    }
}
