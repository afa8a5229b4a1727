// Stand-in du jeu : un petit monde. Les objets et les prefabs que le plug-in nomme (bois, pierres,
// minerais, lingots, résine, charbon, baies, miel, peaux, viandes et repas, bases d'hydromel,
// trophées, objets d'amélioration, le coffre en bois), avec les arbres, plantes, stations,
// créatures, cueillettes, ruche, recettes et pièces de maçonnerie d'où le plug-in tire ses
// familles ; la fenêtre d'inventaire ; le joueur local ; deux coffres, l'un à ce pair, l'autre à
// un autre pair.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static ItemDrop.ItemData;

public static class Monde
{
    public const long CePair = 1, AutrePair = 2;
    public static Container Coffre, CoffreDistant, CoffreDuProprietaire;
    public static Canvas Racine;

    // prefab, nom anglais, pile maximale, genre, nourriture, téléportable
    private static readonly (string, string, int, ItemType, float, bool)[] Objets =
    {
        ("Wood", "Wood", 100, ItemType.Material, 0, true), ("RoundLog", "Core wood", 100, ItemType.Material, 0, true),
        ("FineWood", "Fine wood", 100, ItemType.Material, 0, true), ("ElderBark", "Ancient bark", 100, ItemType.Material, 0, true),
        ("YggdrasilWood", "Yggdrasil wood", 100, ItemType.Material, 0, true), ("BeechSeeds", "Beech seeds", 100, ItemType.Material, 0, true),
        ("CarrotSeeds", "Carrot seeds", 100, ItemType.Material, 0, true),
        ("Stone", "Stone", 100, ItemType.Material, 0, true), ("Flint", "Flint", 50, ItemType.Material, 0, true),
        ("Obsidian", "Obsidian", 50, ItemType.Material, 0, true), ("Sandstone", "Sandstone", 50, ItemType.Material, 0, true),
        ("CopperOre", "Copper ore", 30, ItemType.Material, 0, false), ("TinOre", "Tin ore", 30, ItemType.Material, 0, false),
        ("IronScrap", "Scrap iron", 30, ItemType.Material, 0, false),
        ("Copper", "Copper", 50, ItemType.Material, 0, false), ("Tin", "Tin", 50, ItemType.Material, 0, false),
        ("Iron", "Iron", 50, ItemType.Material, 0, false), ("Bronze", "Bronze", 50, ItemType.Material, 0, false),
        ("Resin", "Resin", 50, ItemType.Material, 0, true), ("Coal", "Coal", 50, ItemType.Material, 0, true),
        ("Raspberry", "Raspberries", 50, ItemType.Consumable, 7, true), ("Blueberries", "Blueberries", 50, ItemType.Consumable, 8, true),
        ("Mushroom", "Mushroom", 50, ItemType.Consumable, 15, true), ("Carrot", "Carrot", 50, ItemType.Consumable, 10, true),
        ("Honey", "Honey", 50, ItemType.Consumable, 8, true),
        ("LeatherScraps", "Leather scraps", 50, ItemType.Material, 0, true), ("DeerHide", "Deer hide", 50, ItemType.Material, 0, true),
        ("TrollHide", "Troll hide", 50, ItemType.Material, 0, true),
        ("RawMeat", "Boar meat", 20, ItemType.Material, 0, true), ("DeerMeat", "Deer meat", 20, ItemType.Material, 0, true),
        ("NeckTail", "Neck tail", 20, ItemType.Material, 0, true), ("FishRaw", "Raw fish", 20, ItemType.Fish, 0, true),
        ("CookedMeat", "Cooked boar meat", 20, ItemType.Consumable, 30, true), ("CookedDeerMeat", "Cooked deer meat", 20, ItemType.Consumable, 35, true),
        ("NeckTailGrilled", "Grilled neck tail", 20, ItemType.Consumable, 25, true),
        ("BreadDough", "Bread dough", 20, ItemType.Material, 0, true), ("Bread", "Bread", 10, ItemType.Consumable, 23, true),
        ("QueensJam", "Queens jam", 10, ItemType.Consumable, 14, true), ("CarrotSoup", "Carrot soup", 10, ItemType.Consumable, 15, true),
        ("MeadBaseHealthMinor", "Mead base: Minor healing", 10, ItemType.Material, 0, true),
        ("MeadBaseTasty", "Mead base: Tasty", 10, ItemType.Material, 0, true),
        ("MeadHealthMinor", "Minor healing mead", 10, ItemType.Consumable, 0, true), ("MeadTasty", "Tasty mead", 10, ItemType.Consumable, 0, true),
        ("TrophyBoar", "Boar trophy", 20, ItemType.Trophy, 0, true), ("TrophyDeer", "Deer trophy", 20, ItemType.Trophy, 0, true),
        ("TrophyNeck", "Neck trophy", 20, ItemType.Trophy, 0, true),
        ("Upgrader0Weapon", "Weapon idol", 10, ItemType.Material, 0, true), ("Upgrader0Armor", "Armor idol", 10, ItemType.Material, 0, true),
        ("SwordBronze", "Bronze sword", 1, ItemType.OneHandedWeapon, 0, true), ("Hammer", "Hammer", 1, ItemType.Tool, 0, true),
    };

    // Ce que le joueur n'a pas encore découvert.
    public static readonly string[] Inconnus = { "YggdrasilWood", "IronScrap", "Iron", "Obsidian", "TrophyNeck", "Upgrader0Armor" };

    private static Sprite Icone(string nom)
    {
        var tex = new Texture2D(8, 8) { name = nom };
        return Sprite.Create(tex, new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
    }

    private static string Jeton(string prefab) => "item_" + prefab.ToLowerInvariant();

    private static GameObject Prefab(string nom, params System.Type[] composants)
    {
        var go = new GameObject(nom, composants);
        go.SetActive(false);
        ZNetScene.instance.m_prefabs.Add(go);
        return go;
    }

    private static ItemDrop D(string prefab) => ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>();

    private static Piece.Requirement R(string prefab, int n = 1, bool amelioration = false) =>
        new Piece.Requirement { m_resItem = D(prefab), m_amount = n, m_upgraderResource = amelioration };

    private static void Recette(string produit, params Piece.Requirement[] ressources) =>
        ObjectDB.instance.m_recipes.Add(new Recipe { name = "Recipe_" + produit, m_item = D(produit), m_resources = ressources });

    // Le monde entier, à créer une fois le chargeur passé (les patchs du plug-in sont alors posés).
    public static void Creer()
    {
        var traductions = new Dictionary<string, string>
        {
            ["inventory_stackall"] = "Place stacks", ["inventory_takeall"] = "Take all", ["hud_autopickup"] = "Auto pickup",
            ["piece_chestwood"] = "Wood chest", ["msg_stackall"] = "Stacked",
        };
        foreach (var o in Objets)
        {
            traductions[Jeton(o.Item1)] = o.Item2;
            traductions[Jeton(o.Item1) + "_description"] = "A " + o.Item2.ToLowerInvariant() + ".";
        }
        new Localization("English", traductions);

        new GameObject("_ZNetScene").AddComponent<ZNetScene>();
        new GameObject("_GameMain").AddComponent<ObjectDB>();
        foreach (var (prefab, _, pile, genre, nourriture, tp) in Objets)
        {
            var go = new GameObject(prefab);
            go.SetActive(false);
            var d = go.AddComponent<ItemDrop>();
            d.m_itemData.m_dropPrefab = go;
            d.m_itemData.m_shared = new SharedData
            {
                m_name = "$" + Jeton(prefab), m_description = "$" + Jeton(prefab) + "_description", m_maxStackSize = pile,
                m_icons = new[] { Icone(prefab) }, m_itemType = genre, m_food = nourriture, m_teleportable = tp,
            };
            ObjectDB.instance.m_items.Add(go);
            ZNetScene.instance.m_prefabs.Add(go);
        }

        // Les arbres et ce qui tombe de leur tronc ; une plante et ses graines.
        foreach (var (arbre, bois) in new[] { ("Beech_log", new[] { "Wood", "BeechSeeds" }), ("Oak_log", new[] { "FineWood" }),
            ("Pine_log", new[] { "RoundLog", "Wood" }), ("Swamp_log", new[] { "ElderBark" }), ("Ygg_log", new[] { "YggdrasilWood" }) })
            Prefab(arbre).AddComponent<TreeLog>().m_dropWhenDestroyed.m_drops.AddRange(bois.Select(b => new DropTable.DropData { m_item = D(b).gameObject }));
        Prefab("sapling_carrot", typeof(Plant)).AddComponent<Piece>().m_resources = new[] { R("CarrotSeeds") };
        Prefab("sapling_beech", typeof(Plant)).AddComponent<Piece>().m_resources = new[] { R("BeechSeeds") };

        // Les stations : feu de cuisson, four, fonderie, fermenteur.
        var feu = Prefab("piece_cookingstation").AddComponent<CookingStation>();
        foreach (var (cru, cuit) in new[] { ("RawMeat", "CookedMeat"), ("DeerMeat", "CookedDeerMeat"), ("NeckTail", "NeckTailGrilled") })
            feu.m_conversion.Add(new CookingStation.ItemConversion { m_from = D(cru), m_to = D(cuit) });
        var four = Prefab("piece_oven").AddComponent<CookingStation>();
        four.m_useFuel = true;
        four.m_conversion.Add(new CookingStation.ItemConversion { m_from = D("BreadDough"), m_to = D("Bread") });
        var fonderie = Prefab("smelter").AddComponent<Smelter>();
        foreach (var (minerai, lingot) in new[] { ("CopperOre", "Copper"), ("TinOre", "Tin"), ("IronScrap", "Iron") })
            fonderie.m_conversion.Add(new Smelter.ItemConversion { m_from = D(minerai), m_to = D(lingot) });
        var fermenteur = Prefab("fermenter").AddComponent<Fermenter>();
        foreach (var (base_, hydromel) in new[] { ("MeadBaseHealthMinor", "MeadHealthMinor"), ("MeadBaseTasty", "MeadTasty") })
            fermenteur.m_conversion.Add(new Fermenter.ItemConversion { m_from = D(base_), m_to = D(hydromel) });

        // Les créatures et leur butin ; les cueillettes et la ruche.
        foreach (var (bete, butin) in new[] { ("Boar", new[] { "RawMeat", "LeatherScraps", "TrophyBoar" }),
            ("Deer", new[] { "DeerMeat", "DeerHide", "TrophyDeer" }), ("Neck", new[] { "NeckTail", "TrophyNeck" }), ("Troll", new[] { "TrollHide" }) })
            Prefab(bete).AddComponent<CharacterDrop>().m_drops.AddRange(butin.Select(b => new CharacterDrop.Drop { m_prefab = D(b).gameObject }));
        foreach (var baie in new[] { "Raspberry", "Blueberries", "Mushroom", "Carrot" })
            Prefab("Pickable_" + baie).AddComponent<Pickable>().m_itemPrefab = D(baie).gameObject;
        Prefab("piece_beehive").AddComponent<Beehive>().m_honeyItem = D("Honey");

        // Les recettes : un alliage, deux plats, deux bases d'hydromel, une arme et ses idoles.
        Recette("Bronze", R("Copper", 2), R("Tin"));
        Recette("QueensJam", R("Raspberry", 8), R("Blueberries", 6));
        Recette("CarrotSoup", R("Mushroom"), R("Carrot", 3));
        Recette("MeadBaseHealthMinor", R("Honey", 10), R("Blueberries", 5));
        Recette("MeadBaseTasty", R("Honey", 10), R("Raspberry", 10));
        Recette("SwordBronze", R("Bronze", 8), R("Wood", 2), R("Upgrader0Weapon", 1, true), R("Upgrader0Armor", 1, true));

        // Le marteau et ses pièces de maçonnerie.
        var table = new PieceTable { name = "_HammerPieceTable" };
        D("Hammer").m_itemData.m_shared.m_buildPieces = table;
        foreach (var (piece, materiau, ressource) in new[] { ("stone_wall", WearNTear.MaterialType.Stone, "Stone"),
            ("sandstone_wall", WearNTear.MaterialType.Marble, "Sandstone"), ("sandstone_floor", WearNTear.MaterialType.Marble, "Sandstone"),
            ("wood_wall", WearNTear.MaterialType.Wood, "Wood"), ("stone_beam", WearNTear.MaterialType.Stone, "Wood"),
            ("stone_pillar", WearNTear.MaterialType.Stone, "Wood") })
        {
            var go = Prefab(piece);
            go.AddComponent<WearNTear>().m_materialType = materiau;
            go.AddComponent<Piece>().m_resources = new[] { R(ressource, 6), R("Resin", 1) };
            table.m_pieces.Add(go);
        }
        var coffrePiece = Prefab("piece_chest_wood", typeof(ZNetView));
        var p = coffrePiece.AddComponent<Piece>();
        p.m_name = "$piece_chestwood";
        p.m_icon = Icone("piece_chest_wood");

        // L'interface : un canevas racine, la fenêtre d'inventaire et les messages.
        Racine = new GameObject("GUI", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
        var rt = (RectTransform)Racine.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        var fenetre = new GameObject("Inventory_screen", typeof(RectTransform));
        var rf = (RectTransform)fenetre.transform;
        rf.SetParent(rt, false);
        rf.anchorMin = Vector2.zero;
        rf.anchorMax = Vector2.one;
        rf.sizeDelta = Vector2.zero;
        fenetre.AddComponent<InventoryGui>();
        new GameObject("Hud").AddComponent<MessageHud>();
        new GameObject("Chat").AddComponent<Chat>();

        // Le joueur, puis les deux coffres : l'un à ce pair ; l'autre à un autre pair, qui en tient
        // sa propre vue (la même ZDO).
        new GameObject("Player").AddComponent<Player>();
        Coffre = CreerCoffre(new ZDO(CePair), CePair);
        var zdo = new ZDO(AutrePair);
        CoffreDuProprietaire = CreerCoffre(zdo, AutrePair);
        CoffreDistant = CreerCoffre(zdo, CePair);
        Remettre();
    }

    private static Container CreerCoffre(ZDO zdo, long pair)
    {
        var go = new GameObject("piece_chest_wood(Clone)");
        go.AddComponent<ZNetView>().Attacher(zdo, pair);
        return go.AddComponent<Container>();
    }

    public static ItemDrop.ItemData Objet(string prefab, int n)
    {
        var d = D(prefab);
        var item = d.m_itemData.Clone();
        item.m_stack = n;
        return item;
    }

    // Pose un objet à une case, sans passer par le jeu (l'état de départ d'une scène).
    public static void Poser(Inventory inv, string prefab, int n, int x, int y)
    {
        var item = Objet(prefab, n);
        item.m_gridPos = new Vector2i(x, y);
        inv.GetAllItems().RemoveAll(i => i.m_gridPos == item.m_gridPos);
        inv.GetAllItems().Add(item);
    }

    // Une pile jetée au sol, que le ramassage automatique peut prendre.
    public static ItemDrop Jeter(string prefab, int n)
    {
        var go = new GameObject(prefab + "(Clone)");
        var d = go.AddComponent<ItemDrop>();
        d.m_itemData = Objet(prefab, n);
        ItemDrop.AuSol.Add(d);
        return d;
    }

    // L'état de départ : les piles du joueur et des coffres, aucune règle, rien au sol ni à l'écran,
    // chaque réglage des plug-ins chargés à sa valeur par défaut.
    public static void Remettre()
    {
        foreach (var info in BepInEx.Bootstrap.Chainloader.PluginInfos.Values)
            foreach (var kv in info.Instance.Config) kv.Value.BoxedValue = kv.Value.DefaultValue;
        var joueur = Player.m_localPlayer;
        joueur.m_customData.Clear();
        joueur.m_knownMaterial.Clear();
        foreach (var go in ObjectDB.instance.m_items)
            if (!Inconnus.Contains(go.name)) joueur.m_knownMaterial.Add(go.GetComponent<ItemDrop>().m_itemData.m_shared.m_name);
        var sac = joueur.GetInventory();
        sac.GetAllItems().Clear();
        Poser(sac, "Wood", 30, 0, 0);
        Poser(sac, "Stone", 20, 1, 0);
        Poser(sac, "Resin", 10, 2, 0);
        Poser(sac, "CopperOre", 15, 3, 0);
        Poser(sac, "Raspberry", 12, 4, 0);
        Poser(sac, "Flint", 8, 0, 1);
        foreach (var c in new[] { Coffre, CoffreDistant, CoffreDuProprietaire })
        {
            c.GetInventory().GetAllItems().Clear();
            c.GetComponent<ZNetView>().GetZDO().Set("SlotLock_Grid", "");
        }
        Poser(Coffre.GetInventory(), "Stone", 40, 0, 0);
        Poser(Coffre.GetInventory(), "TinOre", 10, 1, 0);
        Poser(CoffreDistant.GetInventory(), "Wood", 20, 0, 0);
        foreach (var d in ItemDrop.AuSol.ToList()) Object.Destroy(d.gameObject);
        ItemDrop.AuSol.Clear();
        MessageHud.instance.Messages.Clear();
        InventoryGui.instance.Hide();
        Localization.instance.SetLanguage("English");
    }
}
