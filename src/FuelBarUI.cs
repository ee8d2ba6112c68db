using UnityEngine;

using UnityEngine.UI;

using TMPro;



/// <summary>

/// Steuert den Treibstoff-Balken, das Boost-Icon und die Farbwechsel.

/// 

/// Einrichten:

/// 1. FuelBar-Panel (Canvas) → Balken-Visual = Image mit "Filled", FillMethod = Horizontal

/// 2. NUR an den Slider hängen (kein Handle-Slide-Area!), Interactable = false.

///    Die Füllfarbe bestimmt dieses Script via fuelColor (NICHT am Slider selbst einstellen!)

/// 3. BoostButton UI-Element verlinken (kann null sein = kein Button-UI)

/// 4. BoostIcon Image verlinken (kann null sein)

/// </summary>

public class FuelBarUI : MonoBehaviour

{

    [Header("Referenzen")]

    [Tooltip("FuelSystem auf dem Spielerschiff (leer = auto-find)")]

    public FuelSystem fuelSystem;



    [Header("Bar")]

    [Tooltip("Slider für Treibstoffanzeige (Interactable = false, kein Handle)")]

    public Slider fuelBar;

    [Tooltip("Füllfarbe des Balkens (optional – direkt am Fill-Image setzen)")]

    public Color fuelColor         = new Color(0.95f, 0.65f, 0.10f);  // Kraftstoff-Gelb/Orange

    [Tooltip("Farbe wenn Treibstoff < 20%")]

    public Color fuelLowColor      = new Color(0.95f, 0.20f, 0.10f);  // Rot



    [Header("Boost Button")]

    [Tooltip("Button-GameObject für Boost (kann null sein)")]

    public Button boostButton;

    [Tooltip("Icon-Image auf dem Boost-Button")]

    public Image boostIcon;

    [Tooltip("Farbe des Icons wenn Boost INAKTIV")]

    public Color boostIdleColor    = new Color(0.5f, 0.5f, 0.5f, 1f);  // Grau

    [Tooltip("Farbe des Icons wenn Boost AKTIV")]

    public Color boostActiveColor  = new Color(1.0f, 0.85f, 0.2f, 1f); // Helles Gelb

    [Tooltip("Farbe des Icons wenn kein Treibstoff mehr")]

    public Color boostNoFuelColor  = new Color(0.3f, 0.3f, 0.3f, 0.5f);// Ausgegraut

    

    [Header("Optionaler Text")]

    [Tooltip("Zeigt '750 / 1000' – kann null sein")]

    public TextMeshProUGUI fuelText;



    // Boost-Button gehalten
    private bool _buttonHeld;



    void Start()
    {

        // Takes the first FuelSystem in the scene. If there is none, Update keeps looking.
        if (fuelSystem == null)

            fuelSystem = FindFirstObjectByType<FuelSystem>();



        // Button-Events für Hold-Behavior (EventTrigger statt Raycaster-Abhängigkeit)

        if (boostButton != null)

        {

            // Reuses an existing EventTrigger. The entries are added only once, in Start.
            var et = boostButton.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();

            if (et == null) et = boostButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();



            var entryDown = new UnityEngine.EventSystems.EventTrigger.Entry();

            entryDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;

            // Stays true until PointerUp, so holding the button boosts every frame.
            entryDown.callback.AddListener(_ => _buttonHeld = true);

            et.triggers.Add(entryDown);



            var entryUp = new UnityEngine.EventSystems.EventTrigger.Entry();

            entryUp.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;

            entryUp.callback.AddListener(_ => _buttonHeld = false);

            et.triggers.Add(entryUp);

        }



        // Farbe am Fill-Image setzen (nur hier, nicht am Slider)

        SetBarColor(fuelColor);

    }



    void Update()

    {

        // Without a FuelSystem, the bar, text and icon are not updated.
        if (fuelSystem == null) fuelSystem = FindFirstObjectByType<FuelSystem>();
        if (fuelSystem == null) return;



        // Button gedrückt + Treibstoff vorhanden → Boost auslösen

        if (_buttonHeld && fuelSystem.HasFuel)

            fuelSystem.RequestBoost();



        // Fraction from 0 to 1, so the slider's min and max must be 0 and 1.
        float pct = fuelSystem.FuelPercent;



        // Balken aktualisieren

        if (fuelBar != null)

            fuelBar.value = pct;



        // Balkenfarbe: Normal → rot wenn < 20%

        Color barColor = pct < 0.2f ? fuelLowColor : fuelColor;

        // Below 20% the bar turns red. With a maximum of 1000, that happens under 200 fuel.
        SetBarColor(barColor);



        // Textanzeige

        if (fuelText != null)

        {

            // Text appears only when the tank is full or empty. In between it is blank.
            if (fuelSystem.FuelPercent >= 1f)

                fuelText.text = "VOLL";

            else if (!fuelSystem.HasFuel)

                fuelText.text = "LEER";

            else

                fuelText.text = "";

        }



        // Boost-Icon

        if (boostIcon != null)

        {

            // No fuel takes priority over active boost, and active boost takes priority over idle.
            if (!fuelSystem.HasFuel)

                boostIcon.color = boostNoFuelColor;

            else if (fuelSystem.IsBoostActive)

                boostIcon.color = boostActiveColor;

            else

                boostIcon.color = boostIdleColor;

        }

    }



    void SetBarColor(Color color)

    {

        // Colors the Image on the slider's fillRect, overriding any color set there in the editor.
        if (fuelBar == null || fuelBar.fillRect == null) return;

        var img = fuelBar.fillRect.GetComponent<Image>();

        if (img != null) img.color = color;

    }

}
