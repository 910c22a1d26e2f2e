// Stand-in for the game's own assembly (Assembly-CSharp): scrap items and moons, the round, the player, the
// ship's terminal, the HUD, the save calls and the company desk, as far as the plug-in and the host use them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public class Item : ScriptableObject
{
    public string itemName;
    public Sprite itemIcon;
    public GameObject spawnPrefab;
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;

    public SpawnableItemWithRarity(Item spawnableItem, int rarity)
    {
        this.spawnableItem = spawnableItem;
        this.rarity = rarity;
    }
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public List<SpawnableItemWithRarity> spawnableScrap = new List<SpawnableItemWithRarity>();
    public int minScrap;
    public int maxScrap;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public bool isInShipRoom;

    /// <summary>Runs when a player picks the item up.</summary>
    public virtual void GrabItem()
    {
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;
    public SelectableLevel[] levels;

    void Awake()
    {
        Instance = this;
    }
}

// The methods that the plug-in patches are kept out of their callers, so that a patch always runs.
public class RoundManager : NetworkBehaviour
{
    public SelectableLevel currentLevel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
    }

    /// <summary>Draws minScrap to maxScrap items from the moon's pool by rarity and spawns each one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SpawnScrapInLevel()
    {
        List<SpawnableItemWithRarity> pool = currentLevel.spawnableScrap.Where(e => e.rarity > 0).ToList();
        int total = pool.Sum(e => e.rarity);
        for (int n = total > 0 ? Random.Range(currentLevel.minScrap, currentLevel.maxScrap + 1) : 0; n > 0; n--)
        {
            int roll = Random.Range(0, total);
            SpawnableItemWithRarity drawn = pool.First(e => (roll -= e.rarity) < 0);
            GameObject spawned = Object.Instantiate(drawn.spawnableItem.spawnPrefab);
            spawned.SetActive(true);
            spawned.GetComponent<NetworkObject>().Spawn();
        }
    }

    /// <summary>Despawns the props outside the ship, or every prop.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false)
    {
        if (!IsServer)
        {
            return;
        }
        foreach (GrabbableObject item in FindObjectsOfType<GrabbableObject>())
        {
            if (despawnAllItems || !item.isInShipRoom)
            {
                item.NetworkObject.Despawn();
            }
        }
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetItemInElevator(bool droppedInShipRoom, bool droppedInElevator, GrabbableObject gObject)
        {
            gObject.isInShipRoom = droppedInShipRoom;
        }
    }
}

public class TerminalNode : ScriptableObject
{
    public string displayText;
    public bool clearPreviousText;
    public string terminalEvent;
    public bool acceptAnything;
}

public class Terminal : NetworkBehaviour
{
    public bool terminalInUse;
    public int textAdded;
    public TMP_InputField screenText;
    public TerminalNode currentNode;

    /// <summary>The game's own commands are not rebuilt: what reaches them is answered with a plain node that
    /// names what was typed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSubmit()
    {
        if (!terminalInUse || textAdded <= 0)
        {
            return;
        }
        string typed = screenText.text.Substring(System.Math.Max(0, screenText.text.Length - textAdded)).Trim();
        TerminalNode node = ScriptableObject.CreateInstance<TerminalNode>();
        node.displayText = $"[The game's terminal handled \"{typed}\".]\n";
        node.clearPreviousText = true;
        LoadNewNode(node);
    }

    public void LoadNewNode(TerminalNode node)
    {
        screenText.text = node.clearPreviousText ? node.displayText : screenText.text + node.displayText;
        currentNode = node;
        textAdded = 0;
    }
}

public class ScrapItemBox
{
    public TextMeshProUGUI headerText;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance;
    public ScrapItemBox[] ScrapItemBoxes;
    public TextMeshProUGUI tipsPanelHeader;
    public AudioSource UIAudio;

    void Awake()
    {
        Instance = this;
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance;
    public string currentSaveFileName = "LCSaveFile1";

    void Awake()
    {
        Instance = this;
    }

    /// <summary>Saves the names of the items in the ship to the save file.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveItemsInShip()
    {
        string[] inShip = Object.FindObjectsOfType<GrabbableObject>().Where(g => g.isInShipRoom)
            .Select(g => g.itemProperties.name).ToArray();
        ES3.Save("shipItems", inShip, currentSaveFileName);
    }

    /// <summary>Starts the save over with an empty ship.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetSavedGameValues()
    {
        ES3.Save("shipItems", new string[0], currentSaveFileName);
    }
}

public class DepositItemsDesk : NetworkBehaviour
{
    public List<GrabbableObject> itemsOnCounter = new List<GrabbableObject>();

    /// <summary>The items on the counter are sold: they leave the game.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SellItemsOnServer()
    {
        if (!IsServer)
        {
            return;
        }
        foreach (GrabbableObject item in itemsOnCounter)
        {
            item.NetworkObject.Despawn();
        }
        itemsOnCounter.Clear();
    }
}
