// Stand-in: UnityEngine.EventSystems (UIBehaviour, EventSystem, EventTrigger, Eingabemodule); EventTrigger feuert, wenn der Host es auslöst.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour { }

    public class EventSystem : UIBehaviour { }

    public abstract class BaseInputModule : UIBehaviour { }

    public class StandaloneInputModule : BaseInputModule { }

    public class BaseEventData { }

    public enum EventTriggerType { PointerDown, PointerUp }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();

        /// <summary>Host-Aktion: ein Zeiger-Ereignis des Spielers (z.B. PointerDown), ruft die passenden Einträge auf.</summary>
        public void Execute(EventTriggerType id)
        {
            foreach (var e in triggers.ToArray())
                if (e.eventID == id) e.callback.Invoke(null);
        }
    }
}
