using UnityEngine;

namespace BrasaVia.Utility
{
    /// <summary>
    /// Steuert den Mauszeiger (Menüs brauchen einen freien, sichtbaren Cursor).
    /// </summary>
    public static class CursorController
    {
        /// <summary>Gibt den Cursor frei und macht ihn sichtbar.</summary>
        public static void Release()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }
}
