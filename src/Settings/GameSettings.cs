/*
 * Keeps the game's settings in PlayerPrefs, one key per setting, and each property reads its
 * stored value or a fixed default when the key is absent. Setters only change the PlayerPrefs
 * values. Save() then writes them to disk and pushes the graphics, frame-rate and master-volume
 * values into the engine, so a caller sets properties first and calls Save() afterwards.
 * Brightness, the music, SFX and voice volumes and the gameplay flags are only stored and read
 * back through their getters. ResetToDefaults() writes every default and ends with Save().
 */
using UnityEngine;

namespace BrasaVia.Settings
{
    /// <summary>
    /// Spieleinstellungen, in PlayerPrefs gespeichert (mit Standardwerten).
    /// Save() speichert sie und wendet an, wofür die Engine eine Einstellung hat.
    /// </summary>
    public static class GameSettings
    {
        // Standardwerte
        private const int   DefaultQualityLevel     = 2;
        /// <summary>
        /// Booleans are stored as ints through GetBool/SetBool, so when a key is missing these
        /// defaults become 1 or 0.
        /// </summary>
        private const bool  DefaultFullscreen       = true;
        private const bool  DefaultVSync            = true;
        /// <summary>
        /// Save() hands this to Application.targetFrameRate, so the default asks Unity for about 60
        /// frames per second.
        /// </summary>
        private const int   DefaultTargetFrameRate  = 60;
        private const float DefaultBrightness       = 1f;
        private const float DefaultMasterVolume     = 1f;
        private const float DefaultMusicVolume      = 0.8f;
        private const float DefaultSFXVolume        = 1f;
        private const float DefaultVoiceVolume      = 1f;
        private const bool  DefaultAutoTarget       = false;
        private const float DefaultMouseSensitivity = 1f;
        private const bool  DefaultCameraShake      = true;
        private const bool  DefaultShowDamageNumbers = true;
        private const bool  DefaultShowHealthBars   = true;
        private const bool  DefaultInvertY          = false;
        private const bool  DefaultInvertX          = false;

        // ── Grafik ──
        public static int QualityLevel
        {
            // Index into the engine's list of quality levels, passed to
            // QualitySettings.SetQualityLevel in Save(); the default 2 selects the third entry.
            get => PlayerPrefs.GetInt("settings_quality", DefaultQualityLevel);
            set => PlayerPrefs.SetInt("settings_quality", value);
        }

        public static bool Fullscreen
        {
            // Setting this only records the choice; the window mode changes when Save() assigns
            // Screen.fullScreen.
            get => GetBool("settings_fullscreen", DefaultFullscreen);
            set => SetBool("settings_fullscreen", value);
        }

        public static bool VSync
        {
            get => GetBool("settings_vsync", DefaultVSync);
            set => SetBool("settings_vsync", value);
        }

        public static int TargetFrameRate
        {
            get => PlayerPrefs.GetInt("settings_fps", DefaultTargetFrameRate);
            set => PlayerPrefs.SetInt("settings_fps", value);
        }

        public static float Brightness
        {
            // Stored and returned only; Save() does not pass brightness to the engine.
            get => PlayerPrefs.GetFloat("settings_brightness", DefaultBrightness);
            set => PlayerPrefs.SetFloat("settings_brightness", value);
        }

        // ── Sound ──
        public static float MasterVolume
        {
            // Save() assigns this to AudioListener.volume, which scales all audio: 1 is full
            // volume and 0.5 halves it.
            get => PlayerPrefs.GetFloat("settings_master_volume", DefaultMasterVolume);
            set => PlayerPrefs.SetFloat("settings_master_volume", value);
        }

        public static float MusicVolume
        {
            // Defaults to 0.8 when never set; like the SFX and voice volumes, Save() does not
            // apply it.
            get => PlayerPrefs.GetFloat("settings_music_volume", DefaultMusicVolume);
            set => PlayerPrefs.SetFloat("settings_music_volume", value);
        }

        public static float SFXVolume
        {
            get => PlayerPrefs.GetFloat("settings_sfx_volume", DefaultSFXVolume);
            set => PlayerPrefs.SetFloat("settings_sfx_volume", value);
        }

        public static float VoiceVolume
        {
            get => PlayerPrefs.GetFloat("settings_voice_volume", DefaultVoiceVolume);
            set => PlayerPrefs.SetFloat("settings_voice_volume", value);
        }

        // ── Gameplay ──
        public static bool AutoTarget
        {
            get => GetBool("settings_auto_target", DefaultAutoTarget);
            set => SetBool("settings_auto_target", value);
        }

        public static float MouseSensitivity
        {
            // Defaults to 1 when no value is stored; Save() does not apply it.
            get => PlayerPrefs.GetFloat("settings_mouse_sensitivity", DefaultMouseSensitivity);
            set => PlayerPrefs.SetFloat("settings_mouse_sensitivity", value);
        }

        public static bool CameraShake
        {
            get => GetBool("settings_camera_shake", DefaultCameraShake);
            set => SetBool("settings_camera_shake", value);
        }

        public static bool ShowDamageNumbers
        {
            get => GetBool("settings_damage_numbers", DefaultShowDamageNumbers);
            set => SetBool("settings_damage_numbers", value);
        }

        public static bool ShowHealthBars
        {
            get => GetBool("settings_health_bars", DefaultShowHealthBars);
            set => SetBool("settings_health_bars", value);
        }

        public static bool InvertY
        {
            get => GetBool("settings_invert_y", DefaultInvertY);
            set => SetBool("settings_invert_y", value);
        }

        public static bool InvertX
        {
            get => GetBool("settings_invert_x", DefaultInvertX);
            set => SetBool("settings_invert_x", value);
        }

        /// <summary>
        /// Schreibt die Einstellungen auf die Platte und wendet Grafik, Bildrate und Lautstärke an.
        /// </summary>
        public static void Save()
        {
            // Writes the values set through the properties to disk before the engine settings
            // below are applied.
            PlayerPrefs.Save();

            // Each line re-reads its property, so a missing key falls back to its default here
            // too.
            QualitySettings.SetQualityLevel(QualityLevel);
            Screen.fullScreen = Fullscreen;
            // A vSyncCount of 1 waits for every vertical blank; 0 turns vertical sync off.
            QualitySettings.vSyncCount = VSync ? 1 : 0;
            Application.targetFrameRate = TargetFrameRate;
            AudioListener.volume = MasterVolume;
        }

        /// <summary>
        /// Setzt alle Einstellungen auf die Standardwerte zurück und speichert sie.
        /// </summary>
        public static void ResetToDefaults()
        {
            // Every setter writes its key before Save() runs, so the single Save() call both
            // stores and applies all the defaults.
            QualityLevel      = DefaultQualityLevel;
            Fullscreen        = DefaultFullscreen;
            VSync             = DefaultVSync;
            TargetFrameRate   = DefaultTargetFrameRate;
            Brightness        = DefaultBrightness;
            MasterVolume      = DefaultMasterVolume;
            MusicVolume       = DefaultMusicVolume;
            SFXVolume         = DefaultSFXVolume;
            VoiceVolume       = DefaultVoiceVolume;
            AutoTarget        = DefaultAutoTarget;
            MouseSensitivity  = DefaultMouseSensitivity;
            CameraShake       = DefaultCameraShake;
            ShowDamageNumbers = DefaultShowDamageNumbers;
            ShowHealthBars    = DefaultShowHealthBars;
            InvertY           = DefaultInvertY;
            InvertX           = DefaultInvertX;
            Save();
        }

        // PlayerPrefs kennt keine bool-Werte: 1 = an, 0 = aus.
        private static bool GetBool(string key, bool defaultValue)
        {
            // A missing key yields the default as 1 or 0; any stored value other than 1 reads as
            // false, so a stored 2 gives false.
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }

        private static void SetBool(string key, bool value)
        {
            // Writes 1 for true and 0 for false, matching GetBool, which returns true only for 1.
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }
    }
}
