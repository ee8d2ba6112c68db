/*
 * Keeps the camera of the HUDIndicator.IndicatorRenderer on this object pointing at a live camera.
 * Each frame, if that camera is missing or not active and enabled, it is replaced with
 * Camera.main. After every scene load the reference is cleared, so the next Update picks up the
 * new scene's main camera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrasaVia.UI
{
    /// <summary>
    /// Buggt Camera Ref von HUDIndicator
    /// </summary>
    [RequireComponent(typeof(HUDIndicator.IndicatorRenderer))]
    public class IndicatorRendererBridge : MonoBehaviour
    {
        private HUDIndicator.IndicatorRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponent<HUDIndicator.IndicatorRenderer>();
        }

        private void Update()
        {
            if (_renderer != null)
            {
                if (_renderer.camera == null || !_renderer.camera.isActiveAndEnabled)
                {
                    var mainCam = Camera.main;
                    // Camera.main is null when no enabled camera is tagged MainCamera; the old
                    // reference then stays and the check repeats next frame.
                    if (mainCam != null)
                    {
                        _renderer.camera = mainCam;
                        Debug.Log($"[IndicatorRendererBridge] Camera neu gesetzt → {mainCam.gameObject.name}");
                    }
                }
            }
        }

        // Scene change
        private void OnEnable()      => SceneManager.sceneLoaded += OnSceneLoaded;
        private void OnDisable()     => SceneManager.sceneLoaded -= OnSceneLoaded;
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (_renderer != null)
                _renderer.camera = null; // Update()
        }
    }
}
