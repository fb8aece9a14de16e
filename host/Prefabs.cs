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
            case "Crossbowman": return new Model(0.5f, 0f, "Crossbow", "Bow", "Bolt");
            case "Flamer": return new Model(0.5f, 1f, "MiniGun", "Flame");
            case "Bomber": return new Model(0.5f, 0.5f, "Clown", "Boom");
            case "Mage": return new Model(0.5f, 0.5f, "Mage", "Spell");
            case "Ninja": return new Model(0.5f, 0.5f, "Teleport", "Sword");
            case "Wizard": return new Model(0.5f, 0.5f, "Sourcer", "Spell");
            case "Wolf": return new Model(0.6f, 1f, "Melee", "Bite");
            case "Lancer": return new Model(1f, 4f, "Spear", "Spear");
            case "Boar": return new Model(0.8f, 3f, "Boar", "Grunt");
            case "Helicopter": return new Model(1f, 6f, "Helicopter", "Rifle", "Rocket");
            case "Horse": return new Model(1f, 20f, "NoWeapon", "Neigh");
            case "Mole": return new Model(0.5f, 1f, "Throw", "Throw", "Rock");
            case "Shieldbearer": return new Model(0.5f, 2f, "SwordAndShield", "Sword");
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

        Asset("Prefabs/Bolt", Bolt);
        Asset("Prefabs/Rocket", () => Shaped(Shot("Rocket", 30f, 0f, 0f, explosion, 0f, new Color(0.8f, 0.8f, 0.8f)), Projectile.collisionType.Thick, 0.5f, 0f));
        Asset("Prefabs/Rock", () => Shaped(Shot("Rock", 20f, 0f, 0f, null, 0f, new Color(0.5f, 0.4f, 0.3f)), Projectile.collisionType.Ray, 0f, 30f));
        Asset("Prefabs/Cannonball", () => Shaped(Shot("Cannonball", 25f, 0f, 0f, explosion, 0.5f, new Color(0.2f, 0.2f, 0.2f)), Projectile.collisionType.Thick, 0.4f, 0f));
        Asset("Prefabs/Smoke", () => Effect("Smoke", 1f));
        foreach (string name in new[] { "Crossbowman", "Flamer", "Bomber", "Mage", "Ninja", "Wizard", "Wolf", "Lancer", "Boar", "Helicopter", "Horse", "Knight", "Mole", "Shieldbearer" })
        {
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
        // The blob shadow under the unit, which the setup's DisableShadows removes.
        Node("Shadow", t).AddComponent<LostPolygon.SwiftShadows.SwiftShadow>();

        Transform fps = Node("FpsCamera", t).transform;
        fps.localPosition = new Vector3(0, 1.7f + m.Size, 0.2f);
        Transform flagHolder = Node("FlagHolder", t).transform;
        flagHolder.localPosition = new Vector3(0, 2.5f + m.Size, -0.3f);

        Character c = name == "Horse" ? go.AddComponent<Rideable>() : go.AddComponent<Character>();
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
        Kind(name, slot, m, go, c, a);
        return go;
    }

    // Air units fly this much above the ground: their bodies, aim and shots are raised by it.
    private const float AirHeight = 4f;

    // Each kind's own parts beyond the common shape: the shoot mode's children and settings, then
    // the unit's attack mode, terrain, targets, seat, riding and ability.
    private static void Kind(string name, GridSlot slot, Model m, GameObject go, Character c, archer a)
    {
        Transform t = go.transform;
        // The upper body a controlling player pitches to aim up or down (at air units).
        Set(c, "_verticalRotator", Child("VerticalRotator", t, new Vector3(0, 1, 0)));
        switch (slot.shootMode)
        {
            case archer.shootMode.Rigidbody:
                a.arrowSpawner = Child("ArrowSpawner", t, new Vector3(0, 1.5f, m.Size + 0.3f));
                a.arrow = Resources.Load<Arrow>("Prefabs/" + m.Shot);
                Set(a, "_pointAtTarget", true);
                break;
            case archer.shootMode.DamageArea:
                // A box of the unit's range in front of it; Unity raises its trigger messages
                // through the kinematic body.
                GameObject zone = Node("DamageArea", t);
                BoxCollider box = zone.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(2f, 2f, slot.range);
                box.center = new Vector3(0, 1, m.Size + slot.range / 2f);
                zone.AddComponent<Rigidbody>().isKinematic = true;
                Set(a, "_damageArea", zone.AddComponent<DamageArea>());
                break;
            case archer.shootMode.Bomber:
            case archer.shootMode.InstantArea:
                Set(a, "_radius", 4f);
                Set(a, "_force", 12f);
                Set(a, "_forwardOriginOffset", slot.range);
                Set(a, "_explosionEffect", Resources.Load<GameObject>("Prefabs/Explosion"));
                break;
            case archer.shootMode.Teleport:
                Set(a, "_teleportDistance", 12f);
                Set(a, "_teleportEffect", Resources.Load<GameObject>("Prefabs/Smoke"));
                break;
            case archer.shootMode.Beam:
                a.arrowSpawner = Child("ArrowSpawner", t, new Vector3(0, 1.5f, m.Size + 0.3f));
                Set(a, "_pointAtTarget", true);
                Set(a, "_attackCharge", 1f);
                // Long enough to reach the enemies standing behind the target.
                Set(a, "_distance", slot.range * 2f);
                break;
        }
        switch (name)
        {
            case "Wolf": Set(c, "_attackMode", Character.attackMode.CircleAround); break;
            case "Lancer": Set(c, "_attackMode", Character.attackMode.PassThrough); break;
            case "Boar": Set(c, "_attackMode", Character.attackMode.Tackle); break;
            case "Wizard": Set(c, "_targetType", Character.targetType.AirThenGround); break;
            case "Knight": Set(c, "_canRide", true); break;
            case "Dragon":
                // Its reach (Size) takes in the wings: the body that takes hits is narrower, and the
                // fire leaves from within it, so a unit at melee range stands outside both.
                go.GetComponent<CapsuleCollider>().radius = 1f;
                a.arrowSpawner.localPosition = new Vector3(0, 1.5f, 0.5f);
                break;
            case "Helicopter":
                Set(c, "_terrainType", Character.terrainType.Air);
                go.GetComponent<CapsuleCollider>().center += Vector3.up * AirHeight;
                Set(c, "_bodyCenterOffset", new Vector3(0, 1 + AirHeight, 0));
                Set(a, "_originOffset", new Vector3(0, 1 + AirHeight, 0));
                a.arrowSpawner.localPosition += Vector3.up * AirHeight;
                // Two side guns that take turns with the nose gun (the slot's alternateSpawn).
                Set(a, "_extraSpawners", new[]
                {
                    Child("GunLeft", t, new Vector3(-1f, 1.5f + AirHeight, 0.5f)),
                    Child("GunRight", t, new Vector3(1f, 1.5f + AirHeight, 0.5f)),
                });
                break;
            case "Horse":
                // A free mount: its agent runs only while ridden, and a rider that walks into its
                // trigger takes the seat.
                go.GetComponent<NavMeshAgent>().enabled = false;
                SphereCollider reach = go.AddComponent<SphereCollider>();
                reach.isTrigger = true;
                reach.radius = 1f;
                reach.center = new Vector3(0, 1, 0);
                Set(c, "_seat", Child("Seat", t, new Vector3(0, 0.5f, 0)));
                break;
            case "Mole":
                Set(c, "_ability", Resources.MakeAsset(ScriptableObject.CreateInstance<UndergroundAbility>()));
                // Thrown level: the rock's gravity bends it down onto the target.
                Set(a, "_pointAtTarget", false);
                break;
            case "Shieldbearer":
                Set(c, "_ability", Resources.MakeAsset(ScriptableObject.CreateInstance<ReflectProjectileAbility>()));
                break;
        }
    }

    private static Transform Child(string name, Transform parent, Vector3 position)
    {
        Transform child = Node(name, parent).transform;
        child.localPosition = position;
        return child;
    }

    // A crossbow bolt: a trigger body pushed forward by a constant force, hitting by Arrow's rules.
    private static GameObject Bolt()
    {
        var go = new GameObject("Bolt");
        SphereCollider tip = go.AddComponent<SphereCollider>();
        tip.isTrigger = true;
        tip.radius = 0.2f;
        Rigidbody body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 0.1f;
        go.AddComponent<ConstantForce>().relativeForce = new Vector3(0, 0, 6f);
        go.AddComponent<Arrow>();
        return go;
    }

    private static GameObject Shaped(GameObject shot, Projectile.collisionType collision, float collisionRadius, float gravity)
    {
        Projectile p = shot.GetComponent<Projectile>();
        Set(p, "_collisionType", collision);
        Set(p, "_collisionRadius", collisionRadius);
        Set(p, "_gravity", gravity);
        return shot;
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
