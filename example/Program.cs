// Startet das Spiel auf der Engine-Stand-in: Frame-Schleife in Echtzeit (60 Hz), Argumente des Launchers
// (-token, -username, -channel) liest das Spiel selbst. Jede Zeile auf der Standardeingabe ist eine Eingabe des
// Spielers: `click NAME` klickt den Button des Objekts NAME (oder sammelt das Erz-Item NAME auf), `key TASTE`
// drückt eine Taste einen Frame lang (`key 1` = Ziffer 1), `type NAME TEXT` setzt den Text des Eingabefelds NAME,
// `mouse DX DY` bewegt die Maus bei gehaltener rechter Taste einen Frame lang, `text NAME` zeigt die Texte des
// Objekts NAME und seiner Kinder, `quit` beendet.
// Die Debug-Ausgaben des Spiels erscheinen auf der Konsole.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            EngineHost.EchoLogs = true;
            // Was die Player-Einstellungen des Builds setzen: die Version aus BuildInfo.
            Application.version = BrasaVia.Core.BuildInfo.Version;
            // Die Stand-in-Server laufen auf diesem Rechner (Umgebung überschreibt die Vorgabe).
            PlayerPrefs.SetString("sc_auth_url", Setting("SC_AUTH_URL", "http://127.0.0.1:5080"));
            PlayerPrefs.SetString("sc_master_url", Setting("SC_MASTER_URL", "http://127.0.0.1:5081"));
            PlayerPrefs.SetString("sc_chat_url", Setting("SC_CHAT_URL", "ws://127.0.0.1:5082/ws"));
            PlayerPrefs.SetString("sc_zone_url", Setting("SC_ZONE_URL", "tcp://127.0.0.1:5083"));
            GameBoot.Boot();

            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add("quit"); }) { IsBackground = true }.Start();
            while (!EngineHost.QuitRequested)
            {
                while (!EngineHost.QuitRequested && lines.TryTake(out var line)) Handle(line.Trim());
                EngineHost.Frame(1f / 60f);
                Thread.Sleep(16);
            }
            return 0;
        }

        private static string Setting(string env, string fallback) => Environment.GetEnvironmentVariable(env) ?? fallback;

        public static void Handle(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return;
            var go = parts.Length > 1 ? GameObject.Find(parts[1]) : null;
            switch (parts[0])
            {
                case "quit": Application.Quit(); break;
                case "click":
                    var button = go != null ? go.GetComponent<UnityEngine.UI.Button>() : null;
                    if (button != null) button.Click();
                    // Aufsammeln wie der Trigger eines Pickups: ein Erz-Item des Tutorials geht an TutorialMission und verschwindet.
                    else if (go != null && go.name.StartsWith("Ferro-Erz"))
                    {
                        BrasaVia.Tutorial.TutorialMission.Instance.OnItemCollected(go);
                        UnityEngine.Object.Destroy(go);
                    }
                    else Console.WriteLine($"[Host] Kein Button '{(parts.Length > 1 ? parts[1] : "")}'");
                    break;
                case "key":
                    var k = parts.Length > 1 ? parts[1] : "";
                    if (k.Length == 1 && char.IsDigit(k[0])) k = "Digit" + k; // `key 1` = Ziffer 1
                    if (!int.TryParse(k, out _) && Enum.TryParse<Key>(k, true, out var key)) Keyboard.current[key].Tap();
                    else Console.WriteLine("[Host] Unbekannte Taste");
                    break;
                case "type":
                    var input = go != null ? go.GetComponent<TMPro.TMP_InputField>() : null;
                    if (input != null) input.text = parts.Length > 2 ? parts[2] : ""; else Console.WriteLine("[Host] Kein Eingabefeld");
                    break;
                case "mouse":
                    // Rechte Taste gehalten und Maus bewegt, für den nächsten Frame.
                    if (parts.Length == 3 && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var dx)
                        && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var dy))
                    {
                        Mouse.current.rightButton.Tap();
                        Mouse.current.SetDelta(new Vector2(dx, dy));
                    }
                    else Console.WriteLine("[Host] Aufruf: mouse DX DY");
                    break;
                case "text":
                    // Statt eines Bildschirms: die sichtbaren Texte des Objekts NAME und darunter.
                    var labels = go != null ? go.GetComponentsInChildren<TMPro.TMP_Text>() : Array.Empty<TMPro.TMP_Text>();
                    foreach (var label in labels) Console.WriteLine($"[Host] {label.name}: {label.text}");
                    if (labels.Length == 0) Console.WriteLine("[Host] Kein Text");
                    break;
                default: Console.WriteLine("[Host] Befehle: click NAME | key TASTE | type NAME TEXT | mouse DX DY | text NAME | quit"); break;
            }
        }
    }
}
