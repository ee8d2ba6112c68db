/*
 * Checks the player ship's flight through a bare MouseSteering object and the HUD components that
 * read from it. Thrust is set from a slider and buttons, yaw turns with the mouse only while the
 * right button is held and input is unlocked, and a crosshair follows the mouse. Fuel drains with
 * thrust and boost and regenerates up to capacity. UI references are set before the first frame.
 * The expectations take 60 frames as one second, so speeds and rates are checked as totals over 60
 * frames. Fuel figures assume a 1000 tank.
 */
using BrasaVia.UI;
using BrasaVia.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static Tests.Parts;

namespace Tests
{
    /// Flug: MouseSteering + Throttle (Job 17), Steuer-Fadenkreuz (Job 18), Treibstoff und Boost (Job 19).
    public class FlightTests
    {
        public FlightTests() => EngineHost.Reset();

        internal static MouseSteering Ship(bool fuel = false)
        {
            var go = new GameObject("PlayerShip");
            var steering = go.AddComponent<MouseSteering>();
            if (fuel) go.AddComponent<FuelSystem>();
            return steering;
        }

        [Fact]
        public void Throttle_SliderAndButtons_SetThrust_ShowPercentAndColour_AndShipFlies()
        {
            var ship = Ship();
            var ui = Ui<ThrottleSliderUI>("Throttle");
            var slider = Ui<Slider>("Slider");
            var text = Ui<TextMeshProUGUI>("Percent");
            var fill = Ui<Image>("Fill");
            var up = Ui<Button>("Up");
            var down = Ui<Button>("Down");
            ui.SetSerialized("throttleSlider", slider); ui.SetSerialized("throttlePercentText", text); ui.SetSerialized("throttleFillImage", fill);
            ui.SetSerialized("throttleButtonUp", up); ui.SetSerialized("throttleButtonDown", down);
            EngineHost.Frame();

            // Two net steps up are expected to give thrust 0.2. The slider shows it one frame
            // later.
            up.Click(); up.Click(); up.Click(); down.Click();
            Assert.Equal(0.2f, ship.CurrentThrust, 4);
            EngineHost.Frame();
            Assert.Equal(0.2f, slider.value, 4);

            // Setting slider.value raises its change event as a drag would, so thrust follows
            // without a frame.
            slider.value = 0.5f; // wie ein Ziehen des Spielers
            Assert.Equal(0.5f, ship.CurrentThrust);
            float z = ship.transform.position.z;
            EngineHost.Frames(60);

            Assert.Equal("50%", text.text);
            // The fill colour is a lerp from blue to amber by the throttle, here 0.5. Over one
            // second the ship covers half its maxSpeed.
            Assert.Equal(Color.Lerp(new Color(0.3f, 0.6f, 1f), new Color(1f, 0.8f, 0.2f), 0.5f), fill.color);
            Assert.Equal(0.5f * ship.maxSpeed, ship.transform.position.z - z, 2);
        }

        [Theory]
        [InlineData(true, false, true)]
        [InlineData(false, false, false)]
        [InlineData(true, true, false)]
        public void Steering_TurnsByMouseDelta_OnlyWhileRightButtonHeld_AndNotWhileInputLocked(bool held, bool locked, bool turns)
        {
            var ship = Ship();
            var inputLock = Ui<InputLock>("InputLock");
            if (locked) inputLock.Lock();
            if (held) Mouse.current.rightButton.Press();
            // One frame registers the press and the lock before the mouse delta arrives.
            EngineHost.Frame();

            Mouse.current.SetDelta(new Vector2(100f, 0f));
            EngineHost.Frame();

            Assert.Equal(turns, ship.IsSteeringHeld);
            // A 100-pixel x delta must give 10° of yaw, or none when the button is not held or
            // input is locked.
            Assert.Equal(turns ? 10f : 0f, ship.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void SteeringIndicator_ShowsCrosshairWhileSteering_FollowsMouseWithinScreenBounds()
        {
            Ship();
            var ui = Ui<SteeringIndicatorUI>("SteeringIndicator");
            var crosshair = new GameObject("Crosshair");
            var rect = crosshair.AddComponent<RectTransform>();
            ui.SetSerialized("steeringCrosshair", crosshair); ui.SetSerialized("crosshairRect", rect);
            EngineHost.Frame();
            Assert.False(crosshair.activeSelf);

            Mouse.current.rightButton.Press();
            Mouse.current.SetDelta(new Vector2(60f, -30f));
            EngineHost.Frame();
            Assert.True(crosshair.activeSelf);
            Assert.Equal(new Vector2(120f, -60f), rect.anchoredPosition); // Delta × 2, bei jeder Bildrate

            // A huge delta must be clamped, so x stops at 40% of the screen width.
            Mouse.current.SetDelta(new Vector2(1e7f, 0f));
            EngineHost.Frame();
            Assert.Equal(Screen.width * 0.4f, rect.anchoredPosition.x, 2);

            Mouse.current.rightButton.Release();
            EngineHost.Frame();
            Assert.False(crosshair.activeSelf);
        }

        [Fact]
        public void Fuel_DrainsByThrustAndBoost_BoostSpeedsShip_BarTextIconAndBoostTextFollow()
        {
            var bar = Ui<FuelBarUI>("FuelBar");
            bar.fuelBar = Ui<Slider>("Slider");
            var fillImage = Ui<Image>("Fill");
            bar.fuelBar.fillRect = fillImage.gameObject.AddComponent<RectTransform>();
            bar.fuelText = Ui<TextMeshProUGUI>("FuelText");
            bar.boostIcon = Ui<Image>("BoostIcon");
            var boost = Ui<BoostIndicatorUI>("Boost");
            var boostFill = Ui<Image>("BoostFill");
            var boostText = Ui<TextMeshProUGUI>("BoostText");
            boost.SetSerialized("boostFillImage", boostFill); boost.SetSerialized("boostText", boostText);
            EngineHost.Frame();                     // Start der Anzeigen vor dem Spawn des Schiffs
            var ship = Ship(fuel: true);
            var fuel = ship.GetComponent<FuelSystem>();
            EngineHost.Frame();
            // A full tank reads 'VOLL', and a ready boost shows 100% with the idle icon colour.
            Assert.Equal(("VOLL", "BOOST 100%"), (bar.fuelText.text, boostText.text));
            Assert.Equal(bar.boostIdleColor, bar.boostIcon.color);

            // Voller Schub + Boost: 1 × 5 + 20 = 25 pro Sekunde, doppelte Geschwindigkeit
            ship.SetThrust(1f);
            Keyboard.current.spaceKey.Press();
            EngineHost.Frame();
            (float z, float f) = (ship.transform.position.z, fuel.CurrentFuel);
            EngineHost.Frames(60);
            // Over 60 frames, fuel drops by 25 and the ship travels twice its maxSpeed.
            Assert.Equal(25f, f - fuel.CurrentFuel, 1);
            Assert.Equal(2f * ship.maxSpeed, ship.transform.position.z - z, 1);
            Assert.True(ship.IsBoostActive);
            // While boosting, the fuel text is empty. The fill keeps its normal colour because
            // about 975 of 1000 remain.
            Assert.Equal(("", "BOOST ACTIVE"), (bar.fuelText.text, boostText.text));
            Assert.Equal(bar.boostActiveColor, bar.boostIcon.color);
            Assert.Equal(bar.fuelColor, fillImage.color);

            Keyboard.current.spaceKey.Release();
            // 100 of 1000 must turn the fill to the low-fuel colour. With Space released, the
            // boost text shows a number starting with 1.
            fuel.SetFuel(100f, 1000f);
            EngineHost.Frames(2);                   // die Anzeigen laufen vor dem Schiff: ein Frame später
            Assert.Equal(bar.fuelLowColor, fillImage.color);
            Assert.StartsWith("BOOST 1", boostText.text);

            ship.SetThrust(0f);
            // With an empty tank, boost must stay off even while Space is held, and both texts
            // take their empty forms.
            fuel.SetFuel(0f, 1000f);
            Keyboard.current.spaceKey.Press();
            EngineHost.Frame();
            Assert.False(ship.IsBoostActive);
            Assert.Equal(("LEER", "BOOST"), (bar.fuelText.text, boostText.text));
            Assert.Equal(bar.boostNoFuelColor, bar.boostIcon.color);

            fuel.Refuel(5000f);
            EngineHost.Frame();
            // A refuel beyond capacity is capped at 1000.
            Assert.Equal(1000f, fuel.CurrentFuel, 0);
        }

        [Fact]
        public void FuelRegen_AddsAfterTheDrain_UpToMaxFuel()
        {
            var ship = Ship(fuel: true);
            var fuel = ship.GetComponent<FuelSystem>();
            fuel.fuelRegenRate = 2f;
            ship.SetThrust(1f);
            EngineHost.Frames(60);
            // With regen 2 against the 5 per second full-thrust drain, one second leaves 1000 − 5
            // + 2.
            Assert.Equal(997f, fuel.CurrentFuel, 1); // -5 + 2 pro Sekunde
            ship.SetThrust(0f);
            // With zero thrust only regen acts: two seconds would add 4 to 997, but the tank stops
            // at 1000.
            EngineHost.Frames(120);
            Assert.Equal(1000f, fuel.CurrentFuel);
        }
    }
}
