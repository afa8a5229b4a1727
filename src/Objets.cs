using System.Collections.Generic;
using UnityEngine;

namespace SlotLock;

// Identification des objets : par prefab, par nom partagé ou par catégorie.
internal static class Objets
{
    /// <summary>
    /// It starts at -1 so the first lookup always builds the index.
    /// </summary>
    private static int taille = -1;

    // nom partagé -> prefab.
    private static Dictionary<string, ItemDrop> parPartage;

    // Le nom du prefab, à défaut le nom partagé.
    internal static string NomPrefab(ItemDrop.ItemData item) =>
        item?.m_dropPrefab != null ? item.m_dropPrefab.name : item?.m_shared?.m_name;

    // Vrai si l'objet correspond : catégorie, prefab ou nom partagé.
    internal static bool Meme(ItemDrop.ItemData item, string objet)
    {
        // A null item or an empty object never matches.
        if (item?.m_shared == null || string.IsNullOrEmpty(objet)) return false;
        // Une catégorie décide elle-même.
        if (Categories.Est(objet)) return Categories.Contient(objet, item);
        // This tries the prefab name first, then the shared name as stored, then the shared name
        // resolved from a prefab name.
        return (item.m_dropPrefab != null && item.m_dropPrefab.name == objet)
            || item.m_shared.m_name == objet
            || item.m_shared.m_name == NomPartage(objet);
    }

    // Comme Meme, à partir du seul nom partagé.
    internal static bool MemeNom(string nomPartage, string objet) =>
        Categories.Est(objet)
            ? Categories.ContientNom(objet, nomPartage)
            : objet == nomPartage || NomPartage(objet) == nomPartage;

    // Retrouve le prefab, par son nom ou par son nom partagé.
    internal static ItemDrop Modele(string objet)
    {
        if (ObjectDB.instance == null || string.IsNullOrEmpty(objet)) return null;
        // The lookup by prefab name comes first. The shared-name index is the fallback.
        if (ObjectDB.instance.GetItemPrefab(objet) is GameObject go && go != null && go.TryGetComponent(out ItemDrop d)) return d;
        Indexer();
        return parPartage != null && parPartage.TryGetValue(objet, out var md) ? md : null;
    }

    internal static string NomPartage(string objet) => Modele(objet)?.m_itemData.m_shared.m_name;
    /// <summary>
    /// This returns null when nothing matches. Migrer then keeps the raw name.
    /// </summary>
    internal static string Prefab(string nomPartage) => Modele(nomPartage)?.gameObject.name;

    // La première icône seulement.
    internal static Sprite Icone(string objet)
    {
        // A category supplies its own icon, taking index 0.
        if (Categories.Est(objet)) return Categories.Icone(objet, 0);
        return Modele(objet)?.m_itemData.m_shared.m_icons is { Length: > 0 } ics ? ics[0] : null;
    }

    // Refait seulement quand ObjectDB change de taille.
    private static void Indexer()
    {
        // A change in the item count is what triggers a rebuild.
        if (ObjectDB.instance == null || ObjectDB.instance.m_items.Count == taille) return;
        taille = ObjectDB.instance.m_items.Count;
        parPartage = new Dictionary<string, ItemDrop>();
        foreach (var go in ObjectDB.instance.m_items)
            if (go != null && go.TryGetComponent(out ItemDrop d) && d.m_itemData?.m_shared != null && !parPartage.ContainsKey(d.m_itemData.m_shared.m_name))
                parPartage[d.m_itemData.m_shared.m_name] = d;
    }
}
