using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pokemoons.Example
{
    /// <summary>
    /// Plays the part of BepInEx and the game around the real plug-in: it loads the plug-in, sets up the moons, the
    /// ship and the HUD, and has one method per game event. After each event it runs frames until the running
    /// coroutines end, printing what the HUD shows.
    /// </summary>
    public class GameHost
    {
        public static readonly string[] Moons =
        {
            "41 Experimentation", "220 Assurance", "56 Vow", "21 Offense", "61 March", "20 Adamance",
            "85 Rend", "7 Dine", "8 Titan", "68 Artifice", "5 Embrion"
        };

        static readonly string[] PlainScrap =
        {
            "Large axle", "Cash register", "Brass bell", "Toy robot", "Gold bar", "V-type engine",
            "Magnifying glass", "Fancy lamp", "Bottles", "Cookie mold pan", "Tea kettle"
        };

        /// <summary>Every item spawned so far; item N of the commands is Spawned[N - 1].</summary>
        public readonly List<GrabbableObject> Spawned = new List<GrabbableObject>();

        public readonly NetworkManager Network;
        public readonly RoundManager Round;
        public readonly Terminal Terminal;
        public readonly DepositItemsDesk Desk;
        public readonly PlayerControllerB Player;
        public readonly GameNetworkManager Saves;

        readonly TextMeshProUGUI _tipsHeader;
        readonly HashSet<TextMeshProUGUI> _shown = new HashSet<TextMeshProUGUI>();

        public GameHost()
        {
            // BepInEx: the config folder under the working directory, LethalLib installed, then the plug-in.
            Paths.ConfigPath = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Chainloader.PluginInfos["evaisa.lethallib"] = new PluginInfo();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            // The game: the host's network, the HUD on its canvas, the moons, the round, the ship.
            Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            Network.IsServer = true;
            Network.ConnectedClientsIds.Add(NetworkManager.ServerClientId);
            NetworkManager.Singleton = Network;

            GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
            GameObject header = new GameObject("TipsHeader", typeof(RectTransform), typeof(TextMeshProUGUI));
            header.transform.SetParent(canvas.transform, false);
            _tipsHeader = header.GetComponent<TextMeshProUGUI>();
            HUDManager hud = new GameObject("HUD").AddComponent<HUDManager>();
            hud.tipsPanelHeader = _tipsHeader;
            hud.UIAudio = hud.gameObject.AddComponent<AudioSource>();

            GameObject game = new GameObject("Game");
            Saves = game.AddComponent<GameNetworkManager>();
            StartOfRound start = game.AddComponent<StartOfRound>();
            Dictionary<string, Item> scrap = PlainScrap.ToDictionary(name => name, MakeScrap);
            start.levels = Moons.Select((moon, i) => MakeLevel(moon, i, scrap)).ToArray();
            LethalLib.Modules.Items.AddToLevels(start.levels);
            Round = game.AddComponent<RoundManager>();
            Terminal = game.AddComponent<Terminal>();
            Terminal.screenText = game.AddComponent<TMP_InputField>();
            Desk = game.AddComponent<DepositItemsDesk>();
            Player = game.AddComponent<PlayerControllerB>();
        }

        // A plain item: its prefab holds the network object and the grabbable, and stays out of the scene.
        static Item MakeScrap(string name)
        {
            Item item = ScriptableObject.CreateInstance<Item>();
            item.name = item.itemName = name;
            item.spawnPrefab = new GameObject(name, typeof(NetworkObject), typeof(GrabbableObject));
            item.spawnPrefab.GetComponent<GrabbableObject>().itemProperties = item;
            item.spawnPrefab.SetActive(false);
            return item;
        }

        // Four of the plain items, the later moons' picks further along the list.
        static SelectableLevel MakeLevel(string moon, int index, Dictionary<string, Item> scrap)
        {
            SelectableLevel level = ScriptableObject.CreateInstance<SelectableLevel>();
            level.name = level.PlanetName = moon;
            level.minScrap = 12;
            level.maxScrap = 16;
            for (int k = 0; k < 4; k++)
            {
                level.spawnableScrap.Add(new SpawnableItemWithRarity(scrap[PlainScrap[(index + k * 3) % PlainScrap.Length]], 40 - k * 10));
            }
            return level;
        }

        public GrabbableObject Item(int number)
        {
            return Spawned[number - 1];
        }

        public static string Describe(GrabbableObject item)
        {
            string what = item.itemProperties.name;
            return item is PokemonProp pokemon ? what + (pokemon.IsShiny ? " (Pokemon, shiny)" : " (Pokemon)") : what;
        }

        public void StartRound()
        {
            Round.Start();
            Console.WriteLine("The round has started.");
            RunFrames();
        }

        /// <summary>The ship lands and the moon's scrap spawns; the new items are listed.</summary>
        public List<GrabbableObject> Land(string moon)
        {
            Round.currentLevel = StartOfRound.Instance.levels.FirstOrDefault(l =>
                string.Equals(l.PlanetName, moon, StringComparison.OrdinalIgnoreCase) ||
                l.PlanetName.EndsWith(" " + moon, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"No moon called '{moon}'. The moons: {string.Join(", ", Moons)}");
            var before = new HashSet<GrabbableObject>(Object.FindObjectsOfType<GrabbableObject>());
            Round.SpawnScrapInLevel();
            List<GrabbableObject> landed = Object.FindObjectsOfType<GrabbableObject>().Where(g => !before.Contains(g)).ToList();
            Console.WriteLine($"Landed on {Round.currentLevel.PlanetName}; {landed.Count} items spawned:");
            foreach (GrabbableObject item in landed)
            {
                Spawned.Add(item);
                Console.WriteLine($"  {Spawned.Count}: {Describe(item)}");
            }
            RunFrames();
            return landed;
        }

        public void Grab(int number)
        {
            Console.WriteLine($"Picked up {number}: {Describe(Item(number))}");
            Item(number).GrabItem();
            RunFrames();
        }

        /// <summary>The item is dropped in the ship room.</summary>
        public void Ship(int number)
        {
            Player.SetItemInElevator(true, true, Item(number));
            Console.WriteLine($"Dropped {number}: {Describe(Item(number))} in the ship.");
            RunFrames();
        }

        /// <summary>The text is typed into the terminal and submitted; the screen is printed.</summary>
        public string Type(string text)
        {
            Terminal.terminalInUse = true;
            Terminal.screenText.text += text;
            Terminal.textAdded = text.Length;
            Terminal.OnSubmit();
            Console.WriteLine(Terminal.screenText.text);
            RunFrames();
            return Terminal.screenText.text;
        }

        public void Sell(IEnumerable<int> numbers)
        {
            Desk.itemsOnCounter.AddRange(numbers.Select(Item));
            Console.WriteLine("Selling: " + string.Join(", ", Desk.itemsOnCounter.Select(Describe)));
            Desk.SellItemsOnServer();
            RunFrames();
        }

        /// <summary>The round ends: the props outside the ship despawn, or all of them.</summary>
        public void Leave(bool all)
        {
            int before = Object.FindObjectsOfType<GrabbableObject>().Length;
            Round.DespawnPropsAtEndOfRound(all);
            Console.WriteLine($"The ship has left; {before - Object.FindObjectsOfType<GrabbableObject>().Length} items despawned.");
            RunFrames();
        }

        public void Save()
        {
            Saves.SaveItemsInShip();
            Console.WriteLine($"Saved {Saves.currentSaveFileName}.");
            RunFrames();
        }

        public void Delete()
        {
            ES3.DeleteFile(Saves.currentSaveFileName);
            Console.WriteLine($"Deleted {Saves.currentSaveFileName}.");
            RunFrames();
        }

        /// <summary>Frames and network ticks until nothing runs, printing each HUD text when it first shows.</summary>
        public void RunFrames()
        {
            bool busy;
            do
            {
                busy = CustomMessagingManager.DeliverMessages() | MonoBehaviour.RunFrame();
                foreach (TextMeshProUGUI text in Object.FindObjectsOfType<TextMeshProUGUI>())
                {
                    if (text != _tipsHeader && _shown.Add(text))
                    {
                        Console.WriteLine("HUD: " + text.text);
                    }
                }
            }
            while (busy);
        }
    }
}
