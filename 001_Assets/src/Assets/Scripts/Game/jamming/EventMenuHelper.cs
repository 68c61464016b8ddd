/*
 * Polling a Restorable refreshes its CachedEvent and then checks whether the current event has all
 * of its data loaded. It compares that result, and the event itself, with what the last poll saw.
 * Only on the first poll, or when either has changed, does it run apply (with the event's manager)
 * or restore, followed by the matching callback. SpriteRestore and ButtonRestore set apply and
 * restore as closures over one widget. They record that widget's current art when they are built,
 * so build them while the widget still shows its own art.
 */
using System;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// Skins menu parts with the sponsor event's art while the event and all its files are loaded, and restores
/// them when it is not (no event, or not downloaded yet). Polling also keeps the event itself refreshed.
/// </summary>
public class EventMenuHelper
{
    public class Restorable : Pollable
    {
        /// <summary>
        /// May be null; Poll then counts the event as not loaded and restores the widget.
        /// </summary>
        private readonly CachedEvent cachedEvent;
        private readonly Action onEventLoaded;
        private readonly Action onEventUnloaded;
        /// <summary>
        /// False until the first poll, so that poll always runs apply or restore, even when it
        /// finds nothing loaded.
        /// </summary>
        private bool wasPolled;
        /// <summary>
        /// The event seen by the last poll; when a different event arrives while still loaded,
        /// apply runs again with it.
        /// </summary>
        private Drasania.Net.Event polledEvent;

        /// <summary>Puts the event's art on the menu part, and the part's own art back.</summary>
        protected Action<EventManager, Drasania.Net.Event> apply;
        /// <summary>
        /// Set by the subclass constructors; while null, Poll only runs the callbacks.
        /// </summary>
        protected Action restore;

        public Restorable(CachedEvent cachedEvent, Action onEventLoaded, Action onEventUnloaded)
        {
            this.cachedEvent = cachedEvent;
            this.onEventLoaded = onEventLoaded;
            this.onEventUnloaded = onEventUnloaded;
        }

        public bool hasLoadedEvent { get; private set; }

        public void Poll()
        {
            Drasania.Net.Event evnt = null;
            bool loaded = false;
            if (cachedEvent != null)
            {
                cachedEvent.Refresh(null);
                cachedEvent.Poll();
                evnt = cachedEvent.Get();
                loaded = cachedEvent.manager.IsAllEventDataLoaded(evnt);
            }

            // Unchanged state returns early, so apply and the callbacks fire once per change
            // rather than on every poll. For example, two polls in a row that find the same loaded
            // event run apply once.
            if (wasPolled && loaded == hasLoadedEvent && evnt == polledEvent)
            {
                return;
            }
            wasPolled = true;
            hasLoadedEvent = loaded;
            polledEvent = evnt;

            if (loaded)
            {
                if (apply != null)
                {
                    // cachedEvent is not null here, because loaded stays false when it is null.
                    apply(cachedEvent.manager, evnt);
                }
                if (onEventLoaded != null)
                {
                    onEventLoaded();
                }
            }
            else
            {
                if (restore != null)
                {
                    restore();
                }
                if (onEventUnloaded != null)
                {
                    onEventUnloaded();
                }
            }
        }
    }

    public class SpriteRestore : Restorable
    {
        /// <summary>
        /// Passes no callbacks, so only the sprite's art changes.
        /// </summary>
        public SpriteRestore(CachedEvent cachedEvent, UISprite sprite, string spriteName)
            : base(cachedEvent, null, null)
        {
            // The sprite's art at construction is what restore puts back.
            UIAtlas originalAtlas = sprite.atlas;
            string originalSpriteName = sprite.spriteName;
            apply = (eventManager, evnt) =>
            {
                sprite.atlas = eventManager.GetAtlas(evnt);
                sprite.spriteName = spriteName;
            };
            restore = () =>
            {
                sprite.atlas = originalAtlas;
                sprite.spriteName = originalSpriteName;
            };
        }
    }

    public class ButtonRestore : Restorable
    {
        public ButtonRestore(CachedEvent cachedEvent, UIButton button, string upSprite, string downSprite, Action onEventLoaded, Action onEventUnloaded)
            : base(cachedEvent, onEventLoaded, onEventUnloaded)
        {
            // Records the atlas plus the normal and pressed sprite names, all three of which
            // restore puts back.
            UIAtlas originalAtlas = button.sprite.atlas;
            string originalUpSprite = button.normalSprite;
            string originalDownSprite = button.pressedSprite;
            apply = (eventManager, evnt) =>
            {
                button.sprite.atlas = eventManager.GetAtlas(evnt);
                button.normalSprite = upSprite;
                button.pressedSprite = downSprite;
            };
            restore = () =>
            {
                button.sprite.atlas = originalAtlas;
                button.normalSprite = originalUpSprite;
                button.pressedSprite = originalDownSprite;
            };
        }
    }
}
