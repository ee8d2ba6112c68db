// Stand-in: Asset-Store-Paket HUDIndicator (Bildschirm-Indikatoren für Weltobjekte) als reine Zustandshalter ohne Zeichnen.
using System;
using UnityEngine;

namespace HUDIndicator
{
    [Serializable]
    public class IndicatorIconStyle
    {
        public Texture texture;
        public Color color = Color.white;
        public float width = 32f;
        public float height = 32f;
    }

    [Serializable]
    public class IndicatorArrowStyle : IndicatorIconStyle
    {
        public float margin;
    }

    public abstract class Indicator : MonoBehaviour
    {
        public bool visible = true;
        public IndicatorIconStyle style = new IndicatorIconStyle();
    }

    public class IndicatorOnScreen : Indicator { }

    public class IndicatorOffScreen : Indicator
    {
        public bool showArrow = true;
        public IndicatorArrowStyle arrowStyle = new IndicatorArrowStyle();
    }

    public class IndicatorRenderer : MonoBehaviour
    {
        public Camera camera;
    }
}
