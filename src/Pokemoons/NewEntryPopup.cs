/*
 * Announces on the HUD the first time a species, or its shiny form, reaches the ship. OnArriving
 * compares DexData's found counts with in-memory sets seeded from those counts, queues a PopupInfo
 * for each new find, and starts a RunQueue coroutine on the HUD manager when none is running.
 * RunQueue builds each pop-up in turn in the game's own text style and waits for Animate to slide,
 * flip, hold, fade and destroy it before showing the next. Init must run before OnArriving, which
 * reads _enabled; Reset drops the seeded sets and the queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using GameNetcodeStuff;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pokemoons
{
    /// <summary>
    /// A pop-up on the screen when a Pokemon species (or its shiny)
    /// is brought back to the ship for the first time.
    /// </summary>
    public static class NewEntryPopup
    {
        // Our sound file's exact name.
        public const string SoundPath = "Assets/Pokemons/Sounds/itemgot.ogg";

        /// <summary>
        /// Fade, flip and hold times are in seconds of Time.deltaTime; SlideDistance is a fraction
        /// of the canvas height and FrameThickness a fraction of the box height.
        /// </summary>
        private const float FadeTime = 0.3f;
        private const float FlipTime = 1f;
        private const float HoldTime = 2.5f;
        private const float SlideDistance = 0.03f;
        private const float FrameThickness = 0.003f;

        public enum PopupPosition
        {
            TopRight,
            Centre
        }

        /// <summary>
        /// Bound in Init and read elsewhere without null checks, so Init has to run first.
        /// </summary>
        static ConfigEntry<bool> _enabled;
        static ConfigEntry<float> _volume;
        static ConfigEntry<PopupPosition> _position;

        // The pop-up's size, relative to the screen height.
        private const float BoxScale = 0.8f;

        /// <summary>
        /// Replaces the template text colour for both the frame and the text when the find is a
        /// shiny.
        /// </summary>
        private static readonly Color ShinyColour = new Color(1f, 0.84f, 0f);

        /// <summary>
        /// Stays null until LoadSound finds the clip, and Animate then plays no chime.
        /// </summary>
        static AudioClip _sound;

        public static void Init(ConfigFile config)
        {
            _enabled = config.Bind(
                "Pokedex",
                "NewEntryPopup",
                true,
                "Show a pop-up when a Pokemon species (or its shiny) is brought back to the ship for the first time.");

            _volume = config.Bind(
                "Pokedex",
                "NewEntrySoundVolume",
                0.8f,
                new ConfigDescription(
                    "Volume of the pop-up's sound (0 to 1).",
                    new AcceptableValueRange<float>(0f, 1f)));

            _position = config.Bind(
                "Pokedex",
                "NewEntryPosition",
                PopupPosition.TopRight,
                "Where the pop-up appears on screen. Try Centre if another mod (e.g. Brutal Company) also uses the top right.");
        }

        public static void LoadSound(AssetBundle bundle)
        {
            _sound = bundle.LoadAsset<AudioClip>(SoundPath);
        }

        /// <summary>
        /// With _known null again, the next OnArriving reseeds from DexData, so finds recorded by
        /// then are not announced again. Clearing _running lets the next arrival start a new
        /// RunQueue.
        /// </summary>
        public static void Reset()
        {
            _known = null;
            _knownShiny = null;
            _queue.Clear();
            _running = false;
        }

        /// <summary>
        /// Dex numbers that are already counted or already announced; null means they have not been
        /// seeded yet.
        /// </summary>
        private static HashSet<int> _known;
        private static HashSet<int> _knownShiny;

        public static void OnArriving(GrabbableObject item)
        {
            if (!_enabled.Value)
            {
                return;
            }

            // Only PokemonProp items that map to a dex number go on.
            if (!(item is PokemonProp prop) || !DexData.TryGetDexNumber(item, out int dex))
            {
                return;
            }

            // Both arrays are indexed by dex number minus one and hold how many of each were
            // found.
            DexData.GetFound(out int[] found, out int[] foundShiny, out _);

            // Seed with what we already knew, so earlier finds aren't
            // announced again.
            if (_known == null)
            {
                // Example: if found is {0, 2, 0}, _known becomes {2}.
                _known = new HashSet<int>(
                    Enumerable.Range(1, found.Length).Where(n => found[n - 1] > 0));
                _knownShiny = new HashSet<int>(
                    Enumerable.Range(1, found.Length).Where(n => foundShiny[n - 1] > 0));
            }

            // Both tests must pass: a zero count means it is not recorded yet, and Add returning
            // false stops a second copy from being queued while the count is still zero.
            bool newSpecies = found[dex - 1] == 0 && _known.Add(dex);
            // A shiny of a species never seen before sets both flags, and the pop-up then shows
            // the shiny header.
            bool newShiny = prop.IsShiny && foundShiny[dex - 1] == 0 && _knownShiny.Add(dex);
            if (!newSpecies && !newShiny)
            {
                return;
            }

            // The new species still has a zero count, so it is added to FoundCount by hand: ten
            // species with counts above zero plus a new one gives 11.
            _queue.Enqueue(new PopupInfo
            {
                DexNumber = dex,
                Shiny = newShiny,
                Icon = item.itemProperties.itemIcon,
                FoundCount = found.Count(c => c > 0) + (newSpecies ? 1 : 0),
            });

            // Without a HUD manager the entry stays queued until a later arrival starts the
            // coroutine.
            if (!_running && HUDManager.Instance != null)
            {
                _running = true;
                HUDManager.Instance.StartCoroutine(RunQueue());
            }
        }

        /// <summary>
        /// The details of one queued announcement, captured when the item arrives.
        /// </summary>
        struct PopupInfo
        {
            public int DexNumber;
            public bool Shiny;
            public Sprite Icon;
            public int FoundCount;
        }

        private static readonly Queue<PopupInfo> _queue = new Queue<PopupInfo>();
        private static bool _running;

        private static IEnumerator RunQueue()
        {
            // Entries queued while a pop-up is animating are taken by this same loop, because
            // _running stays true until it ends.
            while (_queue.Count > 0)
            {
                PopupInfo info = _queue.Dequeue();

                GameObject box = null;
                try
                {
                    // A failed build is logged and skipped, so one bad entry does not stall the
                    // rest of the queue.
                    box = Build(info);
                }
                catch (Exception e)
                {
                    Plugin.logger.LogWarning("Pokedex: new entry pop-up failed to show: " + e.Message);
                }

                if (box == null)
                {
                    continue;
                }

                // Waiting for the whole animation keeps pop-ups from overlapping.
                yield return Animate(box, info.Shiny);
            }

            // Cleared only once the queue is empty, so OnArriving does not start a second
            // coroutine.
            _running = false;
        }

        // Builds the pop-up with the font of the game's own scrap pop-up
        // (or the tips panel), so it matches the game's look.
        private static GameObject Build(PopupInfo info)
        {
            HUDManager hud = HUDManager.Instance;
            // Prefers the header of the first scrap item box and falls back to the tips panel
            // header.
            TextMeshProUGUI template = hud.ScrapItemBoxes != null && hud.ScrapItemBoxes.Length > 0 && hud.ScrapItemBoxes[0] != null
                ? hud.ScrapItemBoxes[0].headerText
                : null;
            if (template == null)
            {
                template = hud.tipsPanelHeader;
            }

            // A template outside any canvas gives null, and RunQueue skips the entry.
            if (template.canvas == null)
            {
                return null;
            }

            Canvas canvas = template.canvas.rootCanvas;

            // Sizes and positions follow the screen height, so the pop-up
            // scales with the resolution.
            float screenH = canvas.GetComponent<RectTransform>().rect.height;
            // Example: a canvas 1080 units high gives boxH 864 and a box of 475.2 by 362.88 units.
            float boxH = screenH * BoxScale;

            // Alpha is forced to 1 so that a template that is faded at the moment does not make
            // the pop-up faint.
            Color colour = info.Shiny ? ShinyColour : template.color;
            colour.a = 1f;

            GameObject root = new GameObject("PokemoonsNewEntry",
                typeof(RectTransform), typeof(CanvasGroup));
            RectTransform rect = (RectTransform)root.transform;
            rect.SetParent(canvas.transform, false);
            // The last sibling is drawn over the canvas's other children.
            rect.SetAsLastSibling();
            rect.sizeDelta = new Vector2(boxH * 0.55f, boxH * 0.42f);

            if (_position.Value == PopupPosition.TopRight)
            {
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(1f, 1f);
                // Top right sits 4% of the screen height in from the right edge and 20% down; the
                // centre option hangs 24% down from the top middle.
                rect.anchoredPosition = new Vector2(-screenH * 0.04f, -screenH * 0.2f);
            }
            else
            {
                rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 1f);
                rect.anchoredPosition = new Vector2(0f, -screenH * 0.24f);
            }

            // The pop-up takes no clicks, so it does not block the HUD underneath.
            root.GetComponent<CanvasGroup>().blocksRaycasts = false;

            // Example: boxH 864 gives bars 2.592 units thick. The top and bottom bars stretch
            // across the width and the side bars down the height.
            float pad = boxH * FrameThickness;
            AddBar(rect, colour, new Vector2(0f, 1f), new Vector2(1f, 1f),
                new Vector2(0f, pad));
            AddBar(rect, colour, new Vector2(0f, 0f), new Vector2(1f, 0f),
                new Vector2(0f, pad));
            AddBar(rect, colour, new Vector2(0f, 0f), new Vector2(0f, 1f),
                new Vector2(pad, 0f));
            AddBar(rect, colour, new Vector2(1f, 0f), new Vector2(1f, 1f),
                new Vector2(pad, 0f));

            // Dex numbers start at 1 and the name list at 0.
            string pokemon = PokemonList.Gen1PokemonNames[info.DexNumber - 1].ToUpperInvariant();
            // The y values are anchor heights as fractions of the box: header at 0.9, name at 0.2
            // and count at 0.08, with the icon between them at 0.53.
            AddText(root, template, info.Shiny ? "NEW SHINY!" : "NEW POKEMON", colour,
                boxH * 0.045f, 0.9f);
            AddText(root, template,
                $"#{info.DexNumber:D3}  {pokemon}",
                colour, boxH * 0.04f, 0.2f);
            // The total is the length of the name list, so the count reads as found out of every
            // listed species.
            AddText(root, template, $"Pokedex {info.FoundCount}/{PokemonList.Gen1PokemonNames.Count}",
                colour, boxH * 0.03f, 0.08f);

            if (info.Icon != null)
            {
                GameObject iconObj = new GameObject("Icon", typeof(RectTransform), typeof(Image));
                RectTransform iconRect = (RectTransform)iconObj.transform;
                iconRect.SetParent(rect, false);
                // The icon is a fixed square; preserveAspect fits non-square sprites inside it.
                iconRect.anchorMax = iconRect.anchorMin = new Vector2(0.5f, 0.53f);
                iconRect.sizeDelta = new Vector2(boxH * 0.2f, boxH * 0.2f);
                Image image = iconObj.GetComponent<Image>();
                image.sprite = info.Icon;
                image.preserveAspect = true;
                image.raycastTarget = false;
            }

            return root;
        }

        // A thin strip of the frame colour along one edge of the pop-up.
        static void AddBar(RectTransform parent, Color colour, Vector2 anchorMin, Vector2 anchorMax, Vector2 size)
        {
            // The anchors stretch the bar along one edge, and size sets its thickness across it;
            // with the default centre pivot the bar straddles that edge.
            GameObject bar = new GameObject("Frame", typeof(RectTransform), typeof(Image));
            RectTransform rect = (RectTransform)bar.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = size;
            Image image = bar.GetComponent<Image>();
            image.color = colour;
            image.raycastTarget = false;
        }

        private static void AddText(GameObject box, TextMeshProUGUI template, string text,
            Color colour, float size, float y)
        {
            // Each line stretches the full box width at anchor height y and is centred there.
            GameObject obj = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI));
            RectTransform rect = (RectTransform)obj.transform;
            rect.SetParent(box.transform, false);
            rect.anchorMin = new Vector2(0f, y);
            rect.anchorMax = new Vector2(1f, y);
            // Room for descenders on its own font size.
            rect.sizeDelta = new Vector2(0f, size * 1.5f);

            TextMeshProUGUI tmp = obj.GetComponent<TextMeshProUGUI>();
            // Reusing the template's font and shared material makes the text look like the game's
            // own.
            tmp.font = template.font;
            tmp.fontSharedMaterial = template.fontSharedMaterial;
            tmp.fontSize = size;
            tmp.color = colour;
            tmp.alignment = TextAlignmentOptions.Center;
            // Wrapping is off, so a long line runs past the box edges instead of breaking.
            tmp.enableWordWrapping = false;
            tmp.raycastTarget = false;
            tmp.text = text;
        }

        // Fade in while sliding down into place, flip the icon, hold, fade out.
        static IEnumerator Animate(GameObject box, bool isShiny)
        {
            // Build names the icon object "Icon", and the lookup gives null when the item had no
            // icon.
            RectTransform rect = (RectTransform)box.transform;
            CanvasGroup group = box.GetComponent<CanvasGroup>();
            Transform icon = rect.Find("Icon");
            // The box starts 3% of the canvas height above its resting place and slides down into
            // it.
            float slide = ((RectTransform)rect.parent).rect.height * SlideDistance;
            Vector2 rest = rect.anchoredPosition;

            if (_sound != null)
            {
                // On the ship's own UI channel rather than the 3D world.
                HUDManager.Instance.UIAudio.PlayOneShot(_sound, _volume.Value);
            }

            if (isShiny && ShinySystem.ShinyClip != null)
            {
                // The shiny's own sound on top, through the same channel.
                HUDManager.Instance.UIAudio.PlayOneShot(
                    ShinySystem.ShinyClip, ShinySystem.SoundVolume);
            }

            // Progress runs from 0 toward 1; the last frame can stop short, so alpha and position
            // are set exactly afterwards.
            float t = 0f;
            while (t < FadeTime)
            {
                float progress = t / FadeTime;
                group.alpha = progress;
                rect.anchoredPosition = rest + new Vector2(0f, slide * (1f - progress));
                yield return null;
                t += Time.deltaTime;
            }
            group.alpha = 1f;
            rect.anchoredPosition = rest;

            if (icon != null)
            {
                t = 0f;
                while (t < FlipTime)
                {
                    // The cosine runs through one full turn: the width goes from 1 to 0 at a
                    // quarter second, to -1 (mirrored) at half, and back to 1.
                    icon.localScale = new Vector3(Mathf.Cos(t / FlipTime * Mathf.PI * 2f), 1f, 1f);
                    yield return null;
                    t += Time.deltaTime;
                }
                icon.localScale = Vector3.one;
            }

            yield return new WaitForSeconds(HoldTime);

            t = 0f;
            while (t < FadeTime)
            {
                group.alpha = 1f - t / FadeTime;
                yield return null;
                t += Time.deltaTime;
            }

            // Destroying the root also removes the frame, text and icon under it.
            UnityEngine.Object.Destroy(box);
        }
    }
}
