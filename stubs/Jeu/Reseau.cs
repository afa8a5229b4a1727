// Stand-in des types du jeu : le réseau. Un ZDO garde ses textes par hachage ; plusieurs ZNetView
// d'un même ZDO figurent plusieurs pairs : chacun sait s'il est le propriétaire, et un RPC arrive
// au gestionnaire qu'a enregistré la vue du propriétaire.
using System;
using System.Collections.Generic;
using UnityEngine;

public class ZDO
{
    public long m_owner;
    private readonly Dictionary<int, string> m_strings = new Dictionary<int, string>();
    internal readonly List<ZNetView> Vues = new List<ZNetView>();

    public ZDO(long owner) { m_owner = owner; }

    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out var s) ? s : defaultValue;
    public string GetString(string name, string defaultValue = "") => GetString(name.GetStableHashCode(), defaultValue);
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(string name, string value) => Set(name.GetStableHashCode(), value);
}

public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;
    // Le pair que figure cette vue.
    public long m_peer;
    private readonly Dictionary<string, Action<long, object>> m_functions = new Dictionary<string, Action<long, object>>();

    public void Attacher(ZDO zdo, long peer)
    {
        m_zdo = zdo;
        m_peer = peer;
        zdo.Vues.Add(this);
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo != null && m_zdo.m_owner == m_peer;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (pair, o) => f(pair, (T)o);

    // L'appel va à la vue du propriétaire, qui l'exécute avec son gestionnaire.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_zdo == null) return;
        foreach (var vue in m_zdo.Vues.ToArray())
            if (vue != null && vue.IsOwner() && vue.m_functions.TryGetValue(method, out var f))
                f(m_peer, parameters.Length > 0 ? parameters[0] : null);
    }
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private void Awake() => instance = this;
    public GameObject GetPrefab(string name) => m_prefabs.Find(g => g != null && g.name == name);
}

public class Container : MonoBehaviour
{
    public string m_name = "$piece_chestwood";
    public int m_width = 5, m_height = 2;
    private ZNetView m_nview;
    private Inventory m_inventory;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, null, m_width, m_height);
    }

    public Inventory GetInventory() => m_inventory;
}
