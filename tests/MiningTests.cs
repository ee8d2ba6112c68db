/*
 * Tests asteroid scanning and fracture debris with no server. Hud builds the persistent UI with
 * its toast and a player ship carrying the scanner at the origin, and Asteroid places a targetable
 * asteroid with 250 units on the z axis. The tests press keys through Tap and read the scanner's
 * result text and the toast. The debris test runs plain frames and checks the alpha of the
 * material over time.
 */
using BrasaVia.Core;
using BrasaVia.Mining;
using BrasaVia.UI;
using BrasaVia.Weapons;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Asteroiden-Scan (Job 23) und Bruchstücke (Job 24).
    public class MiningTests
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so the engine host is reset before each
        /// one.
        /// </summary>
        public MiningTests() => EngineHost.Reset();

        // Das HUD (PersistentUIManager mit Toast, legt das TargetingSystem an) und das Schiff mit Scanner im Ursprung.
        static (TMP_Text result, NotificationToast toast) Hud()
        {
            var pui = new GameObject("PersistentUI").AddComponent<PersistentUIManager>();
            var toast = pui.notificationToast = Ui<NotificationToast>("Toast");
            toast.messageText = Ui<TextMeshProUGUI>("ToastText");
            var scanner = new GameObject("PlayerShip").AddComponent<AsteroidScanner>();
            scanner.scanResultText = Ui<TextMeshProUGUI>("ScanResult");
            return (scanner.scanResultText, toast);
        }

        static AsteroidContent Asteroid(float z, ResourceType type)
        {
            var go = new GameObject("Asteroid-7");
            go.transform.position = new Vector3(0, 0, z);
            go.AddComponent<Targetable>().targetType = TargetType.Asteroid;
            var content = go.AddComponent<AsteroidContent>();
            (content.resourceType, content.resourceAmount) = (type, 250f);
            return content;
        }

        [Fact]
        public void F_ScansTheLockedAsteroid_ShowsResultAndToast_ResultHidesAfterDisplayTime()
        {
            var (result, toast) = Hud();
            var asteroid = Asteroid(50f, ResourceType.Tylonite);
            // One frame lets the new components start before any key is pressed.
            EngineHost.Frame();

            // Tab is pressed first so that an asteroid is locked when F scans.
            Tap(Keyboard.current.tabKey);
            Tap(Keyboard.current.fKey);

            Assert.Equal("Scan: <b>Tylonit</b>: 250 Einheiten", result.text);
            Assert.Equal(asteroid.GetScanColor(), result.color);
            Assert.Equal("Scan: Tylonit  ·  250 Einh.", toast.messageText.text);
            Assert.Equal(toast.colorSuccess, toast.messageText.color);
            // At 60 frames per second, as the debris timings imply, 185 frames are just over three
            // seconds.
            EngineHost.Frames(185);
            Assert.False(result.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(50f, ResourceType.None, true, 1, "<color=#FF4444>Leer</color>")]
        [InlineData(50f, ResourceType.Ferro, false, 1, "Kein Asteroid markiert")]
        [InlineData(100f, ResourceType.Ferro, true, 1, "Zu weit entfernt (100m / 80m)")]
        [InlineData(50f, ResourceType.Ferro, true, 2, "Scanner lädt... (3.0s)")]
        public void Scan_EmptyOrRefused_SaysWhy(float z, ResourceType type, bool locked, int presses, string expected)
        {
            var (result, _) = Hud();
            var asteroid = Asteroid(z, type);
            EngineHost.Frame();
            if (locked) TargetingSystem.Instance.SetTarget(asteroid.transform);

            for (int i = 0; i < presses; i++) Tap(Keyboard.current.fKey);

            Assert.Equal(expected, result.text);
        }

        [Fact]
        public void FractureDebris_FadesOutOverTheLastSeconds_ThenIsDestroyed()
        {
            var go = new GameObject("Debris");
            // Reading .material gives the renderer's own material instance, so this is the colour
            // the debris fades.
            var material = go.AddComponent<MeshRenderer>().material;
            var debris = go.AddComponent<FractureDebris>(); // lifetime 8 s, fade 1.5 s

            // Six seconds in, the fade has not started, since it begins at 8 - 1.5 = 6.5 s.
            EngineHost.Frames(6 * 60);
            Assert.Equal(1f, material.color.a);
            EngineHost.Frames(60); // 7 s: ein Drittel des Ausblendens
            // At 7 s, 0.5 of the 1.5 s fade has passed, so alpha is about 1 - 1/3 ≈ 0.67, inside
            // 0.6 to 0.72.
            Assert.InRange(material.color.a, 0.6f, 0.72f);
            EngineHost.Frames(62);
            // After about 8.03 s the lifetime has run out. A destroyed Unity object compares equal
            // to null.
            Assert.True(debris == null);
        }
    }
}
