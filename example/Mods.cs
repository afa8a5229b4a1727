// Les gestes des deux autres mods, quand l'hôte les a chargés (option --mods).
using System;
using System.Linq;
using BepInEx.Bootstrap;
using InventorySlots;
using OttoStash;

/// <summary>
/// Runs the five mod commands against the real player, and against the open chest when one is
/// needed.
/// </summary>
public static class Mods
{
    /// <summary>
    /// m is the whole split command line, and m[0] is one of the five mod commands the host routes
    /// here. "store" needs OttoStash and every other command needs InventorySlots; if the needed
    /// mod is missing, the ArgumentException below is printed by the host as a "!" line.
    /// </summary>
    public static void Executer(string[] m)
    {
        bool cases = Chainloader.PluginInfos.ContainsKey("sighsorry.InventorySlots"), rangement = Chainloader.PluginInfos.ContainsKey("potto007.OttoStash");
        if (m[0] == "store" ? !rangement : !cases) throw new ArgumentException("that mod is not loaded (start with --mods)");
        var joueur = Player.m_localPlayer;
        var sac = joueur.GetInventory();
        // This is null when the window shows no container. Only the three commands that use the
        // chest throw "no open chest", so hotbar and sort still work without one.
        var coffre = InventoryGui.instance.GetContainer()?.GetInventory();
        switch (m[0])
        {
            case "hotbar": InventorySlotsPlugin.HandleHotbarSwitch(joueur); break;
            // Passing true puts the first row among the action slots, which otherwise start at row
            // 1. The null filter lets every item in those slots be sorted.
            case "sort": InventorySlotsPlugin.SortInventoryInternal(sac, InventorySlotsPlugin.GetPlayerActionSlots(sac, true), null); break;
            case "tocontainer":
                {
                    // m[1] and m[2] are the x and y of the player's cell. A missing or non-numeric
                    // one throws, and the host prints the message.
                    var item = sac.GetItemAt(int.Parse(m[1]), int.Parse(m[2])) ?? throw new ArgumentException("empty slot");
                    System.Console.WriteLine("moved: " + InventorySlotsPlugin.MoveItemToContainerTopFirst(joueur, sac, coffre ?? throw new ArgumentException("no open chest"), item));
                    break;
                }
            case "quickstack":
                {
                    // Les candidats : les objets des cases d'action du mod.
                    var casesAction = InventorySlotsPlugin.GetPlayerActionSlots(sac, true);
                    // The mod's special cells are not in the action slots, so items there are
                    // never offered for quick stacking.
                    var candidats = sac.GetAllItems().Where(i => casesAction.Contains(i.m_gridPos)).ToList();
                    System.Console.WriteLine("stacks moved: " + InventorySlotsPlugin.QuickStackItemsIntoContainer(joueur, sac, coffre ?? throw new ArgumentException("no open chest"), candidats));
                    break;
                }
            case "store": System.Console.WriteLine("stored: " + OttoStashPlugin.StoreAll(joueur, coffre ?? throw new ArgumentException("no open chest"))); break;
        }
    }
}
