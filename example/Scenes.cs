using UnityEngine;

// The scenes and prefabs the game loads, as the engine's editor would have saved them: the game's own scripts on
// objects with blank placeholder art (plain materials, named textures and clips).
public static class Scenes
{
    public static int players = 2;
    static GameObject halstein, mitsi, rock, spore, deathBang, ping, marker;
    static readonly Color brown = new Color(0.5f, 0.3f, 0.1f), purple = new Color(0.6f, 0.2f, 0.8f);

    public static void Register()
    {
        deathBang = Host.Prefab("DeathBang", () => Shape("DeathBang", Vector3.zero, Color.yellow, null));
        ping = Host.Prefab("Ping", () => Shape("Ping", Vector3.zero, Color.white, null));
        marker = Host.Prefab("Waypoint", () => Shape("Waypoint", Vector3.zero, Color.green, null));
        halstein = Host.Prefab("Halstein", () => Avatar("Halstein", 1, Color.blue));
        mitsi = Host.Prefab("Mitsi", () => Avatar("Mitsi", 2, Color.red));
        rock = Host.Prefab("Rock", () => Rock("Rock", 0.5f, brown, false));
        Host.Prefab("Boulder", () => Rock("Boulder", 1f, brown, true));
        spore = Host.Prefab("Spore", () => Spore());
        Host.RegisterScene("Lobby", Lobby);
        Host.RegisterScene("Tutorial", () => Level("Tutorial", "Level1"));
        Host.RegisterScene("Level1", () => Level("Level1", "Level2"));
        Host.RegisterScene("Level2", () => Level("Level2", "Level1"));
    }

    // The title screen: a click connects; New or Join, then Tutorial, Level 1 or Level 2.
    static void Lobby()
    {
        Cam(new Vector3(0f, 0f, -10f));
        GameObject go = new GameObject("Lobby");
        AudioSource click = go.AddComponent<AudioSource>();
        SimpleLobby lobby = go.AddComponent<SimpleLobby>();
        lobby.maxPlayers = players;
        click.clip = Clip("MenuClick", 0.2f);
        lobby.plane = Shape("Splash", new Vector3(0f, 0f, 1f), Color.gray, null);
        lobby.fade = Shape("Fade", new Vector3(0f, 0f, -9f), new Color(0f, 0f, 0f, 0f), null);
        lobby.particles = new GameObject("Particles").AddComponent<ParticleSystem>();
        lobby.newGame = Button("NewGame", -3f, 1f);
        lobby.joinGame = Button("JoinGame", 3f, 1f);
        lobby.tutorial = Button("TutorialButton", -4f, -2f);
        lobby.lvl1 = Button("Level1Button", 0f, -2f);
        lobby.lvl2 = Button("Level2Button", 4f, -2f);
        lobby.primeSplash = Tex("primeSplash");
        lobby.joinAvailable = Tex("joinAvailable");
        lobby.lvl1Green = Tex("lvl1Green");
        lobby.lvl1Blue = Tex("lvl1Blue");
        lobby.lvl2Green = Tex("lvl2Green");
        lobby.lvl2Blue = Tex("lvl2Blue");
        lobby.tutGreen = Tex("tutGreen");
        lobby.tutBlue = Tex("tutBlue");
    }

    static GameObject Button(string name, float x, float y)
    {
        GameObject b = Shape(name, new Vector3(x, y, 0f), Color.white, null);
        b.AddComponent<BoxCollider>().size = new Vector3(3f, 1.2f, 0.2f);
        b.renderer.enabled = false;
        return b;
    }

    // A level, 48 by 24 units on the z = 0 plane: ground, walls, an altar, the egg, a switch that opens the gate, the
    // level end behind the gate; Level1 and Level2 add a one-way ledge and a slope, Level2 rocks, spores and enemies.
    public static void Level(string name, string next)
    {
        bool more = name != "Tutorial";
        if (!more)
        {
            // The tutorial is for one player: offline, unless the lobby already went online.
            new GameObject("offline").AddComponent<offline>();
        }
        // One level group, locked on all sides (the camera holds still, framing it from (0, 6)), in Level2 at the
        // bottom only: there the camera follows the avatars and backs off to fit both; the frame is widened to the
        // screen's aspect around its centre, so the camera holds at about y 10 and sees well below the ground.
        float depth = 0.5f * Mathf.Max(24f, 48f * Screen.height / Screen.width) / Mathf.Tan(30f * Mathf.Deg2Rad);
        Cam(new Vector3(0f, 6f, -depth)).AddComponent<CameraMotion>();
        GameObject group = Obj("LevelGroup", new Vector3(0f, 6f, 0f), null);
        group.tag = "LevelMarkerGroup";
        levelGroup lg = group.AddComponent<levelGroup>();
        lg.lockLeft = lg.lockRight = lg.lockTop = name != "Level2";
        lg.lockBottom = true;
        Obj("Corner", new Vector3(-24f, -6f, 0f), group.transform);
        Obj("Corner", new Vector3(24f, 18f, 0f), group.transform);

        new GameObject("TouchManager").AddComponent<TouchManager>();
        new GameObject("GUIHolder").AddComponent<TouchReceiver>();

        GameObject spawn = Obj("SpawnPoint", new Vector3(-20f, 3f, 0f), null);
        new GameObject("RespawnController").AddComponent<RespawnController>().spawnPoint = spawn;
        Spawner(1, halstein, new Vector3(-20f, 3f, 0f));
        Spawner(2, mitsi, new Vector3(-17f, 3f, 0f));

        Block("Ground", new Vector3(0f, -1f, 0f), new Vector3(48f, 2f, 2f), "Static Platform");
        Block("WallLeft", new Vector3(-24.5f, 6f, 0f), new Vector3(1f, 24f, 2f), "Static Platform");
        Block("WallRight", new Vector3(24.5f, 6f, 0f), new Vector3(1f, 24f, 2f), "Static Platform");
        if (more)
        {
            Block("Ledge", new Vector3(4f, 3.5f, 0f), new Vector3(6f, 0.5f, 2f), "One-Way");
            Block("Slope", new Vector3(14f, 0f, 0f), new Vector3(4f, 4f, 2f), "Static Platform").transform.rotation = Quaternion.Euler(0f, 0f, 45f);
        }

        Altar(new Vector3(-12f, 0f, 0f));
        if (more)
        {
            // Only player 3, the commander, draws with it.
            GameObject commander = Shape("CommanderLine", Vector3.zero, purple, null);
            commander.AddComponent<PhotonView>();
            commander.AddComponent<CommanderLineRenderer>();
        }
        Egg(new Vector3(-6f, 2f, 0f));

        // The switch opens the gate for good; the level end switch behind it loads the next level.
        GameObject gate = Block("Gate", new Vector3(8f, 4f, 0f), new Vector3(1f, 8f, 2f), "Static Platform");
        gate.AddComponent<TemporaryBlock>().switchTurnsOn = false;
        Switch("Switch", new Vector3(0f, 0.5f, 0f), gate.GetComponent<TemporaryBlock>());
        LevelEndSwitch end = Switch("LevelEnd", new Vector3(20f, 0.5f, 0f), null).AddComponent<LevelEndSwitch>();
        end.nextScene = next;
        end.GetComponent<Switches>().switchReceivers = new IActivateSwitch[] { end };
        if (name == "Level2")
        {
            Hazards();
        }
    }

    // Level2's dangers: a rock and a spore launcher, a Flitzer and a gummer on the ledge, a bouncer, a switch that
    // throws a boulder at the Flitzer, a two-player switch, and pings.
    static void Hazards()
    {
        Launcher("RockLauncher", new Vector3(22f, 16f, 0f), new Vector3(-6f, 3f, 0f), rock, false, 4f);
        Launcher("SporeLauncher", new Vector3(-22f, 16f, 0f), new Vector3(6f, 3f, 0f), spore, true, 6f);
        Enemy("Flitzer", new Vector3(6f, 4.5f, 0f), Color.green, false).AddComponent<Flitzer>();
        Enemy("Gummer", new Vector3(2f, 4.5f, 0f), purple, true);
        Block("Bouncer", new Vector3(11f, 0.5f, 0f), new Vector3(2f, 1f, 2f), "Static Platform").AddComponent<JumpOnBounce>();
        GameObject thrower = Obj("BoulderThrower", new Vector3(-2f, 10f, 0f), null);
        SwitchReceiver boulder = thrower.AddComponent<SwitchReceiver>();
        boulder.boulder = boulder.boulderSwitch = true;
        boulder.prefabName = "Boulder";
        boulder.boulderLifetime = 5f;
        boulder.powerMult = 2f;
        boulder.powerHandle = Obj("PowerHandle", new Vector3(3f, 15.5f, 0f), thrower.transform).transform;
        Switch("BoulderSwitch", new Vector3(-4f, 0.5f, 0f), boulder).GetComponent<Switches>().multipleUse = true;
        // A two-player switch past the spawners: while both avatars stand on it, a block shows below the ground.
        GameObject hidden = Block("TwoPlayerBlock", new Vector3(-15f, -4f, 0f), new Vector3(2f, 1f, 2f), "Static Platform");
        Switches both = Switch("TwoPlayerSwitch", new Vector3(-15f, 0.5f, 0f), hidden.AddComponent<TemporaryBlock>()).GetComponent<Switches>();
        both.onePlayer = false;
        both.multipleUse = true;
        GameObject pings = new GameObject("PingHandler");
        pings.AddComponent<PingHandler>().pingEffect = ping;
    }

    static void Launcher(string name, Vector3 position, Vector3 aim, GameObject projectile, bool sticky, float rate)
    {
        RockLauncher l = Shape(name, position, brown, null).AddComponent<RockLauncher>();
        l.projectile = projectile;
        l.powerHandle = Obj("PowerHandle", position + aim, l.transform).transform;
        l.powerMult = 2f;
        l.sticky = sticky;
        l.initDelay = rate;
        l.spawnRate = rate;
    }

    // A standing enemy, or the gummer (sticky): kinematic body, trigger, visible part with its animations.
    static GameObject Enemy(string name, Vector3 position, Color color, bool sticky)
    {
        GameObject e = Obj(name, position, null);
        e.AddComponent<PhotonView>();
        Body(e).isKinematic = true;
        BoxCollider box = e.AddComponent<BoxCollider>();
        box.size = new Vector3(1.5f, 1.5f, 1f);
        box.isTrigger = true;
        GameObject look = Shape(name + "Body", position, color, null);
        look.transform.parent = e.transform;
        look.AddComponent<Animation>().clip = Anim("Walk", 1f);
        look.AddComponent<Animator>();
        BasicEnemy enemy = sticky ? e.AddComponent<BasicEnemySticky>() : e.AddComponent<BasicEnemy>();
        enemy.eggHolder = Obj("EggHolder", position + Vector3.up, e.transform).transform;
        return e;
    }

    // A launcher's rock (its launcher aims it at players) or a switch's boulder (hits enemies; its view brings the
    // lifetime and velocity).
    static GameObject Rock(string name, float radius, Color color, bool boulder)
    {
        GameObject r = Shape(name, Vector3.zero, color, null);
        if (boulder)
        {
            r.AddComponent<PhotonView>();
        }
        Body(r);
        SphereCollider c = r.AddComponent<SphereCollider>();
        c.radius = radius;
        c.isTrigger = true;
        r.AddComponent<RockPhysics>().hitsEnemies = boulder;
        r.GetComponent<DartPhysics>().radius = radius;
        return r;
    }

    static GameObject Spore()
    {
        GameObject s = Shape("Spore", Vector3.zero, Color.green, null);
        s.AddComponent<PhotonView>();
        Body(s);
        SphereCollider c = s.AddComponent<SphereCollider>();
        c.radius = 0.4f;
        c.isTrigger = true;
        s.AddComponent<StickySporePhysics>().radius = 0.4f;
        return s;
    }

    public static GameObject Cam(Vector3 position)
    {
        GameObject cam = Obj("Main Camera", position, null);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        return cam;
    }

    static void Spawner(int player, GameObject avatar, Vector3 position)
    {
        SpawnByPlayer s = Obj("Spawn" + player, position, null).AddComponent<SpawnByPlayer>();
        s.playerID = player;
        s.spawn = avatar;
    }

    // The altar: a trigger on "Draw Altar" with its view, the line renderer of both players and where the avatar stands.
    static void Altar(Vector3 floor)
    {
        GameObject altar = Shape("Altar", floor + new Vector3(0f, 2f, 0f), Color.cyan, "Draw Altar");
        BoxCollider box = altar.AddComponent<BoxCollider>();
        box.size = new Vector3(3f, 4f, 2f);
        box.isTrigger = true;
        altar.AddComponent<PhotonView>();
        AltarTexture at = altar.AddComponent<AltarTexture>();
        at.emptyTexture = Tex("altarEmpty");
        at.playerTextures = new Texture[] { Tex("altarPlayer1"), Tex("altarPlayer2") };
        Obj("CharacterPosition", floor + Vector3.up, altar.transform);
        AltarLines lines = altar.AddComponent<AltarLines>();
        lines.startDraw = altar.AddComponent<AudioSource>();
        lines.continueDraw = altar.AddComponent<AudioSource>();
        lines.startDr = Clip("StartDraw", 0.3f);
        lines.keepDr = Clip("KeepDrawing", 1f);
        // The lines' meshes are built in world space, so their objects sit at the origin.
        lines.meshFilters = new MeshFilter[]
        {
            Shape("Player1Line", Vector3.zero, Color.blue, null).GetComponent<MeshFilter>(),
            Shape("Player2Line", Vector3.zero, Color.red, null).GetComponent<MeshFilter>()
        };
    }

    static void Egg(Vector3 position)
    {
        GameObject egg = Obj("Egg", position, null);
        egg.AddComponent<PhotonView>();
        Body(egg);
        SphereCollider reach = egg.AddComponent<SphereCollider>();
        reach.radius = 1f;
        reach.isTrigger = true;
        GameObject shell = Shape("EggShell", position, Color.white, null);
        shell.transform.parent = egg.transform;
        Animation roll = shell.AddComponent<Animation>();
        roll.clip = Anim("Roll", 1f);
        egg.AddComponent<NetPhysics>().visibleAspect = shell.transform;
        EggPhysics ep = egg.AddComponent<EggPhysics>();
        ep.sphereRadius = 0.5f;
        ep.sphereOffset = 0.1f;
        ep.eggBottom = Obj("EggBottom", position + new Vector3(0f, -0.3f, 0f), egg.transform).transform;
        ep.uprightAcc = 2f;
        ep.drag = 0.5f;
        ep.gravity = 30f;
        ep.rollAnimation = roll;
        ep.visibleAspect = shell.transform;
    }

    // A trigger switch pressed under one avatar, single use, with its indicator; receiver: what it also activates.
    static GameObject Switch(string name, Vector3 position, IActivateSwitch receiver)
    {
        GameObject go = Shape(name, position, Color.gray, null);
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(2f, 1f, 2f);
        box.isTrigger = true;
        go.AddComponent<PhotonView>();
        Switches s = go.AddComponent<Switches>();
        s.onePlayer = true;
        if (receiver)
        {
            SwitchIndicator ind = go.AddComponent<SwitchIndicator>();
            ind.switchRenderer = go.renderer;
            ind.offMat = Mat(Color.gray);
            ind.onMat = Mat(Color.green);
            ind.switchGlow = Shape(name + "Glow", position + Vector3.up, Color.yellow, null).renderer;
            ind.switchGlow.transform.parent = go.transform;
            ind.switchGlow.enabled = false;
            ind.switchAnimation = go.AddComponent<Animation>();
            ind.switchAnimation.clip = Anim("SwitchPress", 0.25f);
            ind.audio = go.AddComponent<AudioSource>();
            ind.audio.clip = Clip("SwitchClick", 0.2f);
            s.switchReceivers = new IActivateSwitch[] { ind, receiver };
        }
        return go;
    }

    // A player's avatar: capsule 2 units tall around its centre, its own gravity and collision (PlatformPhysics).
    static GameObject Avatar(string name, int player, Color color)
    {
        GameObject a = new GameObject(name);
        a.AddComponent<PhotonView>();
        Body(a);
        a.AddComponent<CapsuleCollider>().isTrigger = true;
        GameObject body = Shape(name + "Body", Vector3.zero, color, null);
        body.transform.parent = a.transform;
        // On the root: NetPhysics unparents the visible part of a remote copy before PlatformPhysics looks for it.
        a.AddComponent<Animator>();
        a.AddComponent<NetPhysics>().visibleAspect = body.transform;
        PlatformPhysics p = a.AddComponent<PlatformPhysics>();
        p.playerID = player;
        p.lowSpeed = 2f;
        p.maxSpeed = 8f;
        p.groundInitialAcc = 10f;
        p.groundSustainAcc = 5f;
        p.groundDragAcc = 10f;
        p.airInitialAcc = 6f;
        p.airSustainAcc = 3f;
        p.airDragAcc = 1f;
        p.maxGroundAngle = 50f;
        p.raiseGrav = 25f;
        p.fallGrav = 40f;
        p.initialJumpSpeed = 14f;
        p.doublejumpSpeed = 10f;
        p.topPole = Obj("TopPole", new Vector3(0f, 0.4f, 0f), a.transform).transform;
        p.bottomPole = Obj("BottomPole", new Vector3(0f, -0.4f, 0f), a.transform).transform;
        p.poleRadius = 0.5f;
        p.poleOffset = 0.1f;
        p.leftFoot = Obj("LeftFoot", new Vector3(-0.3f, -0.5f, 0f), a.transform).transform;
        p.rightFoot = Obj("RightFoot", new Vector3(0.3f, -0.5f, 0f), a.transform).transform;
        p.footRadius = 0.15f;
        p.footHeight = 0.5f;
        p.footExtra = 0.3f;
        p.visibleAspect = body.transform;
        p.facingRight = new Vector3(0f, 90f, 0f);
        p.facingLeft = new Vector3(0f, 270f, 0f);
        p.deathBang = deathBang;
        p.waypointMarker = marker;
        p.player = a.AddComponent<AudioSource>();
        p.drawOut = Clip("DrawOut", 0.4f);
        PlayerHands hands = a.AddComponent<PlayerHands>();
        hands.hands = Obj("Hands", new Vector3(0f, 1.6f, 0f), a.transform).transform;
        return a;
    }

    // A rigidbody that the scripts move themselves: no engine gravity, kept on the z = 0 plane.
    static Rigidbody Body(GameObject go)
    {
        Rigidbody rb = go.AddComponent<Rigidbody>();
        rb.useGravity = false;
        rb.constraints = RigidbodyConstraints.FreezePositionZ;
        return rb;
    }

    public static GameObject Obj(string name, Vector3 position, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = position;
        return go;
    }

    // A visible object: a renderer with a plain material of that colour, on that layer.
    public static GameObject Shape(string name, Vector3 position, Color color, string layer)
    {
        GameObject go = Obj(name, position, null);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().material = Mat(color);
        if (layer != null)
        {
            go.layer = LayerMask.NameToLayer(layer);
        }
        return go;
    }

    static GameObject Block(string name, Vector3 position, Vector3 size, string layer)
    {
        GameObject go = Shape(name, position, Color.gray, layer);
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    static Material Mat(Color color)
    {
        Material m = new Material();
        m.color = color;
        return m;
    }

    static Texture Tex(string name)
    {
        Texture t = new Texture();
        t.name = name;
        return t;
    }

    public static AudioClip Clip(string name, float length)
    {
        AudioClip c = new AudioClip();
        c.name = name;
        c.length = length;
        return c;
    }

    public static AnimationClip Anim(string name, float length)
    {
        AnimationClip c = new AnimationClip();
        c.name = name;
        c.length = length;
        return c;
    }
}
