// Stand-in for the game's loaded world: the singletons the game creates on load, a player, the
// game's status presets and a shelf of items, as the host example and the tests start them.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameHost
{
    /// <summary>The game's own status presets that the plug-in builds on or reads.</summary>
    public static readonly string[] Statuses =
    {
        "BrokenLeg", "Wet", "Sick", "Cold", "Focused", "Drunk", "Hungry", "Thirsty", "Tired", "Headache",
        "StarchAddiction", "Injured", "WellRested", "Energized", "Hydrated", "Smelly", "Numb",
    };

    /// <summary>Builds a fresh world with the player at full needs, and returns the player.</summary>
    public static Player Start()
    {
        var game = new GameObject("Game");
        game.AddComponent<SessionData>().gameTime = 20f;
        game.AddComponent<GameplayControls>();
        game.AddComponent<GameplayController>().money = 500;
        game.AddComponent<Game>();
        var toolbox = game.AddComponent<Toolbox>();
        game.AddComponent<StatusController>();
        game.AddComponent<InteractionController>();
        game.AddComponent<ActionController>();
        game.AddComponent<BioScreenController>().selectedSlot = new InventorySquare();
        game.AddComponent<FirstPersonItemController>();
        game.AddComponent<CitizenBehaviour>().timeOnLastGameWorldUpdate = 20f;
        game.AddComponent<TelephoneController>();
        game.AddComponent<DialogController>();
        game.AddComponent<CityData>();
        game.AddComponent<CitizenControls>().vomitSpatter = new SpatterPatternPreset
        { name = "Vomit", heavyMaterial = new Material(new Shader()), mediumMaterial = new Material(new Shader()), lightMaterial = new Material(new Shader()) };
        foreach (string s in Statuses) toolbox.allStatuses.Add(new StatusPreset { name = s, presetName = s });

        Item("Coffee", 1f, new RetailItemPreset { alertness = 0.6f, hydration = 0.2f, energy = 0.1f });
        Item("Beer", 1f, new RetailItemPreset { drunk = 0.3f, hydration = 0.2f });
        Item("Whiskey", 1f, new RetailItemPreset { drunk = 1f, hydration = 0.1f });
        Item("Sandwich", 1f, new RetailItemPreset { nourishment = 0.5f });
        Item("Water", 1f, new RetailItemPreset { hydration = 0.5f, numb = -0.1f });
        Item("Cigarettes", 10f, new RetailItemPreset());
        Item("Painkillers", 8f, new RetailItemPreset { headache = -0.5f, numb = 0.3f });
        Item("CoughMedicine", 4f, new RetailItemPreset { sick = -0.1f });
        Item("Sleeping Pills", 8f, new RetailItemPreset { energy = -0.2f });
        Item("HeatPack", 1f, new RetailItemPreset { heat = 0.5f });
        Item("Splint", 1f, new RetailItemPreset());

        Camera.main = new GameObject("Camera").AddComponent<Camera>();
        return NewPlayer();
    }

    /// <summary>A new player at full needs, at home, who becomes Player.Instance.</summary>
    public static Player NewPlayer()
    {
        var player = new GameObject("Player").AddComponent<Player>();
        player.name = "Player";
        player.currentRoom = new NewRoom { name = "Bedroom" };
        player.currentGameLocation = new NewAddress { name = "Home", addressPreset = new AddressPreset { name = "Apartment" } };
        return player;
    }

    private static void Item(string name, float units, RetailItemPreset retail)
    {
        retail.name = name;
        Toolbox.Instance.objectPresetDictionary[name] = new InteractablePreset
        { name = name, presetName = name, retailItem = retail, isConsumable = true, consumableAmount = units };
    }

    /// <summary>Puts a fresh item of the named preset in the player's hand.</summary>
    public static Interactable Hold(string preset)
    {
        var p = Toolbox.Instance.objectPresetDictionary[preset];
        var item = new Interactable { preset = p, name = preset, cs = p.consumableAmount };
        BioScreenController.Instance.selectedSlot.interactable = item;
        return item;
    }

    /// <summary>Runs frames of the given length for a span of real seconds.</summary>
    public static void Run(float seconds, float dt = 0.1f)
    {
        for (float t = 0f; t < seconds; t += dt) PlayerLoop.Frame(dt);
    }
}
