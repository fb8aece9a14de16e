// Host's stand-in for the Unity prefab files the game loads through Resources: the units
// ("Units/<Name>"), their projectiles and effects, the flag and the specials ("Prefabs/..."), built
// in code with their serialized fields set as the editor would and kept out of the scene. Bodies are
// blank placeholders: only the renderers the scripts reach are there.
using UnityEngine;
using UnityEngine.AI;
using static SceneKit;

public static class Prefabs
{
    // Per unit: what the model and its animations would give (size, mass, weapon pose, attack
    // sound) and the projectile prefab of the ranged ones.
    private struct Model
    {
        public float Size, Mass;
        public string Weapon;
        public string Sound, Shot;
        public Model(float size, float mass, string weapon, string sound, string shot = null)
        {
            Size = size; Mass = mass; Weapon = weapon; Sound = sound; Shot = shot;
        }
    }

    // Weapon poses are Character.weaponType names.
    private static Model ModelOf(string unit)
    {
        switch (unit)
        {
            case "Spearman": return new Model(0.5f, 2f, "Spear", "Spear");
            case "Cavalry": return new Model(1f, 4f, "Melee", "Sword");
            case "Brawler": return new Model(0.6f, 1f, "Melee", "Punch");
            case "Archer": return new Model(0.5f, 0f, "Bow", "Bow", "Arrow");
            case "Rifleman": return new Model(0.5f, 0f, "Rifle", "Rifle", "Bullet");
            case "Grenadier": return new Model(0.5f, 0.5f, "Grenades", "Throw", "Grenade");
            case "Dragon": return new Model(1.5f, 8f, "Dragon", "Roar", "Fireball");
            default: return new Model(0.5f, 1f, "Longsword", "Sword");
        }
    }

    // The largest unit size, so an instant hit reaches any target standing at the attacker's range.
    private const float MaxSize = 1.5f;

    public static void Register()
    {
        GameObject explosion = Asset("Prefabs/Explosion", () => Colored(Effect("Explosion", 1.5f), new Color(1f, 0.9f, 0.3f), new Color(0.6f, 0.1f, 0f)));
        Asset("Prefabs/Arrow", () => Shot("Arrow", 30f, 0f, 0f, null, 0f, new Color(0.9f, 0.8f, 0.5f)));
        Asset("Prefabs/Bullet", () => Shot("Bullet", 60f, 0f, 0f, null, 0f, new Color(1f, 0.9f, 0.3f)));
        Asset("Prefabs/Grenade", () => Shot("Grenade", 20f, 3f, 6f, explosion, 1f, new Color(0.4f, 0.4f, 0.4f)));
        Asset("Prefabs/Fireball", () => Shot("Fireball", 18f, 4f, 8f, explosion, 2f, new Color(1f, 0.4f, 0.1f)));
        // Spawned and despawned through the pools by Character (its Damage and Die), so these two
        // carry nothing that would destroy them.
        Asset("Prefabs/Blood", () => Effect("Blood", 0f));
        Asset("Prefabs/DeathPuff", () => Effect("DeathPuff", 0f));
        // Character.Heal spawns these and never takes them back.
        Asset("Prefabs/HealParticles", () => Effect("HealParticles", 1f));
        Asset("Prefabs/Flag", Flag);
        Asset("UI/Coin", () => Img("Coin", null, Sprite("Coin", "FFD700")).gameObject);
        Asset("Prefabs/Specials/HealArea", () => Area<HealArea>("HealArea", "SpecialHeal#44DD66", 10f, 1f));
        Asset("Prefabs/Specials/SpeedArea", () => Area<SpeedArea>("SpeedArea", "SpecialHaste#44AADD", 4f, 0.5f));
        Asset("Prefabs/Specials/GlobalDamage", GlobalDamage);

        foreach (string name in new[] { "Swordsman", "Archer", "Spearman", "Cavalry", "Rifleman", "Brawler", "Grenadier", "Dragon" })
        {
            // The editor's "drag below to auto fill": the prefab takes its stats from its unit asset.
            GridSlot slot = Resources.Load<GridSlot>("Units/" + name);
            Asset(slot.UnitPath, () => Unit(name, slot));
        }
    }

    private static GameObject Asset(string path, System.Func<GameObject> build)
    {
        GameObject go = Resources.MakeAsset(build);
        Resources.Register(path, go);
        return go;
    }

    private static Material Mat()
    {
        return new Material(new Shader());
    }

    private static GameObject Unit(string name, GridSlot slot)
    {
        Model m = ModelOf(name);
        var go = new GameObject(name);
        Transform t = go.transform;

        CapsuleCollider body = go.AddComponent<CapsuleCollider>();
        body.center = new Vector3(0, 1, 0);
        body.radius = m.Size;
        body.height = 2f + m.Size;

        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        agent.speed = slot.speed;
        agent.stoppingDistance = slot.range;
        agent.angularSpeed = 360f;

        // The blank body: the animated, skinned mesh the baker combines, and a team badge that
        // TeamColorable tints.
        GameObject model = Node("Body", t);
        model.AddComponent<Animator>();
        SkinnedMeshRenderer skin = model.AddComponent<SkinnedMeshRenderer>();
        skin.sharedMaterial = Mat();
        GameObject badge = Node("TeamBadge", t);
        badge.transform.localPosition = new Vector3(0, 2.2f + m.Size, 0);
        SpriteRenderer badgeSprite = badge.AddComponent<SpriteRenderer>();
        badgeSprite.sprite = Sprite("TeamBadge", "FFFFFF");
        var colorable = new Colorable();
        Set(colorable, "_target", badgeSprite);
        Set(colorable, "_blendAmount", 1f);
        Set(badge.AddComponent<TeamColorable>(), "_colorables", new[] { colorable });

        Transform fps = Node("FpsCamera", t).transform;
        fps.localPosition = new Vector3(0, 1.7f + m.Size, 0.2f);
        Transform flagHolder = Node("FlagHolder", t).transform;
        flagHolder.localPosition = new Vector3(0, 2.5f + m.Size, -0.3f);

        Character c = go.AddComponent<Character>();
        c.damage = slot.damage;
        c.lives = slot.lives;
        Set(c, "_size", m.Size);
        Set(c, "_mass", m.Mass);
        Set(c, "_bodyCenterOffset", new Vector3(0, 1, 0));
        Set(c, "_lifeSteal", slot.LifeSteal);
        Set(c, "_weaponType", System.Enum.Parse(typeof(Character).GetNestedType("weaponType", System.Reflection.BindingFlags.NonPublic), m.Weapon));
        Set(c, "_fpsCameraPosition", fps);
        Set(c, "_flagHolder", flagHolder);
        Set(c, "_renderer", skin);
        c.dieParticles = Resources.Load<ParticleSystem>("Prefabs/Blood");
        Set(c, "_healParticles", Resources.Load<ParticleSystem>("Prefabs/HealParticles"));
        Set(c, "_dieEffect", Resources.Load<GameObject>("Prefabs/DeathPuff"));

        archer a = go.AddComponent<archer>();
        // Networked units sync through their view; BattleGrid removes it from local spawns.
        go.AddComponent<PhotonView>();
        Set(a, "_shootMode", slot.shootMode);
        Set(a, "_shootRate", slot.shootRate);
        Set(a, "_accuracyMarginError", slot.accuracyMarginError);
        Set(a, "_knobackForce", slot.knockBackForce);
        Set(a, "_alternateSpawn", slot.alternateSpawn);
        Set(a, "_shootSound", new[] { Clip(m.Sound) });
        Set(a, "_originOffset", new Vector3(0, 1, 0));
        if (slot.shootMode == archer.shootMode.Projectile)
        {
            Transform spawner = Node("ArrowSpawner", t).transform;
            spawner.localPosition = new Vector3(0, 1.5f, m.Size + 0.3f);
            a.arrowSpawner = spawner;
            Set(a, "_projectilePrefab", Resources.Load<Projectile>("Prefabs/" + m.Shot));
            Set(a, "_pointAtTarget", true);
            Set(a, "_bulletDelay", 0.2f);
            // Long enough to fly past the unit's range.
            Set(a, "_bulletLifeTime", 2f);
        }
        else
        {
            // The swing: the ray must reach a target standing at the range plus its size.
            Set(a, "_distance", slot.range + MaxSize + 0.5f);
            Set(a, "_bulletDelay", 0.3f);
            Set(a, "_duration", 0.1f);
            GameObject trail = Node("Trail", t, false);
            LineRenderer line = trail.AddComponent<LineRenderer>();
            AutoDisable auto = trail.AddComponent<AutoDisable>();
            Set(auto, "_lineRenderer", line);
            Set(auto, "_disableTime", 0.1f);
            Set(a, "_trail", trail);
        }
        // Rifles aim down sights: Fire2 moves the first-person camera onto this anchor.
        if (m.Weapon == "Rifle")
        {
            Transform sight = Node("ScopeCamera", fps).transform;
            sight.localPosition = new Vector3(0, 0, 0.4f);
            Scoper scoper = go.AddComponent<Scoper>();
            Set(scoper, "_cameraContainer", sight);
            Set(c, "_scoper", scoper);
        }
        return go;
    }

    private static GameObject Shot(string name, float speed, float radius, float force, GameObject explosion, float shake, Color colour)
    {
        var go = new GameObject(name);
        TrailRenderer trail = go.AddComponent<TrailRenderer>();
        trail.sharedMaterial = Mat();
        Projectile p = go.AddComponent<Projectile>();
        p.speed = speed;
        p.trailColour = colour;
        Set(p, "_radius", radius);
        Set(p, "_force", force);
        Set(p, "_explosionEffect", explosion);
        Set(p, "_shakeCameraAmount", shake);
        return go;
    }

    // A particle effect; a positive lifetime removes it (DeleteParticles) after that many seconds.
    private static GameObject Effect(string name, float lifetime)
    {
        var go = new GameObject(name);
        go.AddComponent<ParticleSystem>();
        if (lifetime > 0f)
        {
            go.AddComponent<DeleteParticles>().lifetime = lifetime;
        }
        return go;
    }

    // The effect's colour over lifetime follows a gradient from one colour to another.
    private static GameObject Colored(GameObject effect, Color from, Color to)
    {
        var gradient = new Gradient();
        gradient.SetKeys(new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0, 1) });
        var change = new particleColorChanger.colorChange { Name = effect.name, colored_ParticleSystem = new[] { effect.GetComponent<ParticleSystem>() }, customer_Gradient = gradient };
        effect.AddComponent<particleColorChanger>().colorChangeList = new[] { change };
        return effect;
    }

    private static GameObject Flag()
    {
        var go = new GameObject("Flag");
        GameObject cloth = Node("Cloth", go.transform);
        cloth.transform.localPosition = new Vector3(0.4f, 0.5f, 0);
        cloth.AddComponent<MeshFilter>();
        MeshRenderer r = cloth.AddComponent<MeshRenderer>();
        r.sharedMaterial = Mat();
        Set(go.AddComponent<Flag>(), "_flag", r);
        return go;
    }

    private static GameObject Special(string name, string icon)
    {
        var go = new GameObject(name);
        Set(go.AddComponent<Special>(), "_icon", Resources.Load<Sprite>("Sprites/" + icon));
        go.AddComponent<ParticleSystem>();
        return go;
    }

    // A trigger zone on the ground that lasts 8 seconds.
    private static GameObject Area<T>(string name, string icon, float amount, float rate) where T : DamageArea
    {
        GameObject go = Special(name, icon);
        SphereCollider zone = go.AddComponent<SphereCollider>();
        zone.isTrigger = true;
        zone.radius = 5f;
        zone.center = new Vector3(0, 1, 0);
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.isKinematic = true;
        body.useGravity = false;
        T area = go.AddComponent<T>();
        Set(area, "_amount", amount);
        Set(area, "_rate", rate);
        go.AddComponent<destroyMe>().deathtimer = 8f;
        return go;
    }

    // Strikes every enemy once a second for 5 seconds: 100 in all.
    private static GameObject GlobalDamage()
    {
        GameObject go = Special("GlobalDamage", "SpecialMeteor#DD4422");
        GlobalDamage g = go.AddComponent<GlobalDamage>();
        Set(g, "_damage", 20);
        Set(g, "_rate", 1f);
        Set(g, "_targetTeam", global::GlobalDamage.targetTeam.Enemy);
        go.AddComponent<destroyMe>().deathtimer = 5.5f;
        return go;
    }
}
