using UnityEngine;



/// <summary>

/// Bruchteile die beim Zerstören eines Asteroiden entstehen.

/// Verschwinden nach einer Zeit (Despawn) – werden NICHT als Ressource gesammelt.

/// </summary>

public class FractureDebris : MonoBehaviour

{

    [Tooltip("Zeit in Sekunden bis die Bruchteile verschwinden")]

    public float lifetime = 8f;

    

    [Tooltip("Wie lange das Ausblenden dauert (0 = sofortiges Verschwinden)")]

    public float fadeOutDuration = 1.5f;

    

    private Renderer[] _renderers;

    private float _fadeTimer;

    private bool _fading;

    

    /// <summary>
    /// Timed so the fade ends when Destroy fires. With lifetime 8 and fade 1.5, fading starts at
    /// 6.5 s. If the fade is longer than lifetime, the delay becomes 0 and the object is destroyed
    /// before it is fully transparent.
    /// </summary>
    void Start()

    {

        // Set up fade delay: lifetime - fadeOutDuration

        if (fadeOutDuration > 0)

        {

            float fadeDelay = Mathf.Max(0f, lifetime - fadeOutDuration);

            // Invoke runs after Start returns, even with a delay of 0, so _renderers is already
            // filled by then. With fadeOutDuration 0 no fade starts and the object simply
            // disappears at lifetime.
            Invoke(nameof(StartFade), fadeDelay);

        }

        

        Destroy(gameObject, lifetime);

        

        // Holen Sie sich alle Renderer für Fade-Out

        _renderers = GetComponentsInChildren<Renderer>();

    }

    

    void Update()

    {

        // Stays false unless StartFade ran, which keeps the division by fadeOutDuration from
        // seeing 0.
        if (!_fading) return;

        

        _fadeTimer += Time.deltaTime;

        float fadeProgress = Mathf.Clamp01(_fadeTimer / fadeOutDuration);

        

        // Alpha auf allen Materialien reduzieren

        foreach (Renderer rend in _renderers)

        {

            // Renderer.materials returns per-renderer material instances, so fading does not
            // change the shared material assets.
            foreach (Material mat in rend.materials)

            {

                Color color = mat.color;

                color.a = 1f - fadeProgress;

                mat.color = color;

            }

        }

    }

    

    /// <summary>
    /// Switches every material to alpha blending. Without this, the alpha changes made in Update
    /// would not be visible.
    /// </summary>
    void StartFade()

    {

        _fading = true;

        _fadeTimer = 0f;

        

        // Setze alle Materialien auf Transparenz-Rendering

        foreach (Renderer rend in _renderers)

        {

            foreach (Material mat in rend.materials)

            {

                // Ändere auf Transparent-Render-Queue für Transparenz

                mat.SetFloat("_Mode", 2); // Transparent mode

                mat.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);

                mat.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);

                mat.SetInt("_ZWrite", 0);

                mat.DisableKeyword("_ALPHATEST_ON");

                mat.EnableKeyword("_ALPHABLEND_ON");

                mat.DisableKeyword("_ALPHAPREMULTIPLY_ON");

                mat.renderQueue = 3000; // Transparent queue

            }

        }

    }

    

    /// <summary>
    /// rend.materials hat ab StartFade eigene Material-Instanzen angelegt; sie gehen mit dem Objekt.
    /// </summary>
    void OnDestroy()

    {

        if (!_fading) return;

        foreach (Renderer rend in _renderers)

        {

            if (rend == null) continue;

            foreach (Material mat in rend.materials) Destroy(mat);

        }

    }

}
