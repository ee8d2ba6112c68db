using UnityEngine;

/// <summary>
/// Verfolgerkamera: hält die Kamera hinter und über dem Zielschiff und blickt in dessen Flugrichtung.
/// target und shipController werden vom PlayerSpawner gesetzt.
/// </summary>
public class FollowCamera : MonoBehaviour
{
    [Header("Ziel")]
    [Tooltip("Schiff, dem die Kamera folgt")]
    public Transform target;

    [Tooltip("Steuerung des verfolgten Schiffs")]
    public MouseSteering shipController;

    [Header("Position")]
    [Tooltip("Abstand zum Ziel im lokalen Raum des Ziels (hinten = negatives Z)")]
    public Vector3 offset = new Vector3(0f, 3f, -12f);

    void LateUpdate()
    {
        if (target == null) return;

        // Hinter dem Schiff, mit dessen Drehung mitgeführt
        transform.position = target.position + target.rotation * offset;
        transform.rotation = target.rotation;
    }
}
