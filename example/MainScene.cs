/*
 * Builds both scenes in code when the engine loads them. Register gives SceneManager one builder
 * per build index, and Host.Boot calls it before loading index 0, so the builders run only on
 * load. BuildSplash wires the splash's bar, mask and status into UISplash. Build makes the
 * managers, the world, and one canvas whose popups are built by helpers and handed to
 * GameUIManager. Components are linked through public fields or through Set, which writes
 * serialized private fields by reflection. Object names double as the handles that Host's click,
 * set and pick commands look up, so renaming one changes which command reaches it.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The scenes as the host would load them: the splash (build index 0) and the main scene (1)
/// with its managers, the game world, the menus and popups, wired to their handlers.
/// </summary>
static class MainScene
{
    /// <summary>Registers the scenes; genAllMidiData is the map's checkbox (the start's --gen-all-midi).</summary>
    public static void Register(bool genAllMidiData)
    {
        // Index 1 is built by a lambda, so the genAllMidiData given here is captured now and only
        // reaches the map when the main scene loads.
        SceneManager.RegisterScene(0, "Splash", BuildSplash);
        SceneManager.RegisterScene(1, "Main", () => Build(genAllMidiData));
    }

    static void BuildSplash()
    {
        // The splash has its own canvas. UISplash's three fields are then filled by name, so each
        // string must match a field that UISplash itself declares.
        var canvas = Ui.Panel("Splash", null);
        var splash = canvas.gameObject.AddComponent<UISplash>();
        var bar = Ui.Slider("Loading", canvas, 0, 100, 0);
        Set(splash, "loadingBar", bar);
        Set(splash, "imageMask", Ui.Image("Mask", canvas));
        Set(splash, "loadingStatus", Ui.Label("Status", canvas));
    }

    /// <summary>Sets a serialized private field, as the inspector does.</summary>
    static void Set(object target, string field, object value)
    {
        // With these flags, GetField finds public or private instance fields declared on the
        // runtime type, but not private fields declared on a base class. When nothing matches it
        // returns null and SetValue throws NullReferenceException. A value whose type does not fit
        // the field makes SetValue throw ArgumentException. For example, Set(box, "titleSize", 40)
        // boxes an int, so titleSize must be an int field.
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }

    static void Build(bool genAllMidiData)
    {
        // Every manager hangs under this one root, outside the canvas, so hiding a menu or popup
        // never deactivates them.
        var managers = new GameObject("Managers").transform;
        Ui.Add<LocalizationHelper>("Localization", managers);
        var gameHelper = Ui.Add<GameHelper>("GameHelper", managers);
        // The store URL on the next line embeds the same package id, so change the two together.
        gameHelper.androidAppId = "com.example.game";
        gameHelper.androidAppUrl = "http://play.google.com/store/apps/details?id=com.example.game";
        Ui.Add<AnalyticsHelper>("Analytics", managers);
        Ui.Add<ColorHelper>("Colors", managers);
        Ui.Add<EggsEventHelper>("Eggs", managers);
        Ui.Add<MidiHelper>("Midi", managers);
        Ui.Add<AdsRewardedHelper>("Ads", managers);
        var facebook = Ui.Add<FacebookHelper>("Facebook", managers);
        // initAtStart is written through Set on this helper and on the content tools below,
        // because it is not assigned as a public field.
        Set(facebook, "initAtStart", true);
        Ui.Add<FirebaseHelper>("Firebase", managers);
        Ui.Add<AppsFlyerHelper>("AppsFlyer", managers);
        Ui.Add<TapStreamHelper>("Tapstream", managers);
        Ui.Add<ApplovinHelper>("Applovin", managers);
        Ui.Add<NotifiHelper>("Notifications", managers);
        // Host.Pick looks this object up by the exact name "PickerHelper" with First, which throws
        // when no such object exists, so this name must stay as it is.
        Ui.Add<PickerHelper>("PickerHelper", managers);
        Set(Ui.Add<AmaContentTools>("Content", managers), "initAtStart", true);
        var playGames = Ui.Add<GooglePlayGamesHelper>("PlayGames", managers);
        playGames.saveName = "userdata";
        var uiManager = Ui.Add<UIManager>("UIManager", managers);
        uiManager.sfxSource = uiManager.gameObject.AddComponent<AudioSource>();
        var music = Ui.Node("Music", managers);
        // The rhythm components and MusicController share one object. The controller is kept here
        // for the UI manager and for the settings toggles built at the end.
        music.AddComponent<RhythmTool>();
        music.AddComponent<RhythmEventProvider>();
        var musicController = music.AddComponent<MusicController>();

        // The world: camera, background, the player and the map.
        var camera = Ui.Add<Camera>("Main Camera", null);
        // The camera sits 10 units back on z, so the 2D world at z 0 lies in front of it.
        camera.transform.position = new Vector3(0, 0, -10);
        var cameraFollow = camera.gameObject.AddComponent<CameraFollow>();
        cameraFollow.zoomSizes = new float[] { 5, 4, 6, 7 };
        var game = new GameObject("Game").transform;
        var player = Ui.Add<PlayerController>("Player", game);
        player.timeDelayDie = 1f;
        var light = Ui.Add<DynamicLight2D.DynamicLight>("Light", game);
        player.dynLight = light;
        player.dynLightTransform = light.transform;
        // The camera follow, the player's light fields and the map (below) all reference this same
        // PlayerController, so replacing the player means updating each of these references.
        cameraFollow.target = player;

        // BGColorHelper's camera, sprite and color particles go in through Set, while
        // defaultParticleOnBeat is a public field. Both particle systems are children of the
        // background object.
        var colors = Ui.Add<BGColorHelper>("Background", null);
        var background = colors.gameObject.AddComponent<SpriteRenderer>();
        Set(colors, "targetCamera", camera);
        Set(colors, "targetSprite", background);
        Set(colors, "particleColor", Ui.Particles("Color particles", colors.transform));
        colors.defaultParticleOnBeat = Ui.Particles("Beat particles", colors.transform);

        // The map is finished in two stages. Its player, midi flag, prefabs and effects are set
        // here, and checkPointSlider and checkPoints are set later with the in-game popup. It is
        // only complete once Build gets that far.
        var map = Ui.Add<MapRegenaration>("Map", null);
        map.player = player;
        map.genAllMidiData = genAllMidiData;
        // Both map prefab ids are the same strings that the map list's toggles use in Maps.
        map.mapPrefabs = new[] { MapPrefab("Map_01", new Color(0.1f, 0.1f, 0.3f), new Color(1f, 0.8f, 0.3f)), MapPrefab("Map_02", new Color(0.3f, 0.1f, 0.1f), new Color(0.3f, 0.9f, 1f)) };
        map.starEfxPrefab = Prefabs.Circle("StarEfx");
        map.objMoveEfxPrefab = Prefabs.MoveEfx();
        map.completedEfx = Ui.Particles("Completed", map.transform);
        map.defaultCheckpointColor = Color.gray;
        map.doneCheckpointColor = Color.yellow;

        // The UI.
        var canvas = Ui.Panel("Canvas", null);
        // GameUIManager gathers the canvas's screens. Each popup built below is stored in one of
        // its fields, and several buttons call its methods directly.
        var manager = canvas.gameObject.AddComponent<GameUIManager>();
        manager.musicController = musicController;
        manager.toastPerfectPrefab = Prefabs.Toast();
        manager.touchPanel = Ui.Add<TouchPanelEventScript>("TouchPanel", canvas, false).gameObject;
        manager.gamePlayCanvas = Ui.Panel("GamePlay", canvas).gameObject;
        Ui.Panel("Toasts", manager.gamePlayCanvas.transform);

        var stages = Ui.Popup("Stages", canvas, true);
        manager.stagesCanvas = stages;
        var stageList = stages.gameObject.AddComponent<StageListView>();
        stageList.stageViewPrefab = Prefabs.StageView();
        stageList.uiListView = stages.gameObject.AddComponent<UIListView>();
        stageList.uiListView.content = Ui.Panel("Content", stages.transform);
        // The two status blanks are in the order locked, open, and the four rank blanks are rank 0
        // to rank 3.
        stageList.statusStage = new[] { Ui.Blank("locked"), Ui.Blank("open") };
        stageList.rankStage = new[] { Ui.Blank("rank 0"), Ui.Blank("rank 1"), Ui.Blank("rank 2"), Ui.Blank("rank 3") };

        var top = Ui.Popup("Menu", canvas, true);
        manager.menuTop = top;
        // The countdown sits with the managers, so it goes on while the menu is hidden by a run.
        var lives = Ui.Add<LifeCountdownHelper>("Lives", managers);
        // Screen prints this label as "Lives/Text". Its parent is the panel under the menu, not
        // the countdown object of the same name under Managers.
        lives.lifeText = Ui.Label("Text", Ui.Panel("Lives", top.transform));

        var inGame = Ui.Popup("InGame", canvas);
        manager.menuInGame = inGame;
        // The button is named Pause and shows "||", so the command "click Pause" finds it by name.
        Ui.Button("Pause", inGame.transform, manager.GamePause, "||");
        var progress = Ui.Add<ProcessSliderHelper>("Progress", inGame.transform);
        // Three objects are named Slider: this one, the latency one and the editor's level one.
        // Host.Set also matches a slider by its parent's name, so "set Progress 0.5" reaches this
        // slider.
        progress.slider = Ui.Slider("Slider", progress.transform, 0, 1, 0);
        progress.sliderHandle = Ui.Panel("Handle", progress.slider.transform);
        map.checkPointSlider = progress;
        // The progress helper and these three star images are handed to the map, which has no
        // other link to the in-game popup.
        map.checkPoints = new List<Image> { Ui.Image("Star 1", progress.transform), Ui.Image("Star 2", progress.transform), Ui.Image("Star 3", progress.transform) };

        var pause = Ui.Popup("PauseMenu", canvas);
        manager.menuPause = pause;
        Ui.Button("Resume", pause.transform, manager.GameResume, "Resume");
        Ui.Button("Home", pause.transform, manager.BackToMenu, "Home");

        // The loading screen is a plain panel rather than a popup. UILoadGame gets its fill image
        // and status label as public fields.
        var loading = Ui.Panel("LoadStage", canvas, false);
        manager.loadStageCanvas = loading;
        var loadGame = loading.gameObject.AddComponent<UILoadGame>();
        loadGame.fill = Ui.Image("Fill", loading);
        loadGame.status = Ui.Label("Status", loading);

        // These three popups are built by helpers and stored on the manager before the menu
        // buttons that use them are made.
        manager.popupGameOver = GameOver(canvas);
        manager.popupMesBox = MessageBox(canvas, manager);
        manager.popupIAP = Shop(canvas);

        var toast = Ui.Add<UIToast>("Toast", canvas);
        toast.message = Ui.Label("Message", toast.transform);
        toast.loadingIcon = Ui.Panel("Loading", toast.transform).gameObject;

        // The character list, map list and shop button all go on the top menu, so they show and
        // hide with it.
        Characters(top.transform);
        Maps(top.transform);
        // popupIAP must already hold the shop here, because its Show method is taken as the click
        // handler when the button is built.
        Ui.Button("Shop", top.transform, manager.popupIAP.Show, "Shop");
        // The log first: its Awake reads the saved debug mode, which the gift's time depends on.
        Log(canvas, gameHelper, manager);
        // The gift's particles target the lives label, so that label, built with the countdown, is
        // passed in.
        manager.gift = Gift(canvas, lives.lifeText.transform);
        StageEditor(canvas);
        // Settings comes last because it needs the music controller, player, map, manager and both
        // helpers, all built above.
        Settings(top.transform, musicController, player, map, manager, gameHelper, playGames);
    }

    static MapPrefab MapPrefab(string name, Color background, Color light)
    {
        // Each call builds fresh prefab objects and two shades per color. Color times a float
        // scales all four channels. For a background of (0.1, 0.1, 0.3), the second shade is
        // (0.08, 0.08, 0.24) with alpha 0.8.
        return new MapPrefab
        {
            name = name,
            path = name,
            childPrefab = Prefabs.Map(),
            cornerPrefab = Prefabs.Corner(),
            jumpPrefab = Prefabs.JumpBorder(),
            trashObjPrefabs = new[] { Prefabs.Trash(name + " trash 1"), Prefabs.Trash(name + " trash 2") },
            bgColors = new[] { background, background * 0.8f },
            lightColors = new[] { light, light * 0.8f },
            normalEfxPrefab = Prefabs.Circle(name + " efx"),
            perfectEfxPrefab = Prefabs.Circle(name + " perfect efx"),
        };
    }

    static UIGameOver GameOver(Transform canvas)
    {
        // The game-over popup holds four score labels and a rank animation with one object per
        // star count from 0 to 3. It also has three buttons bound to UIGameOver's own methods and
        // an item-unlocked panel.
        var popup = Ui.Popup("GameOver", canvas);
        var gameOver = popup.gameObject.AddComponent<UIGameOver>();
        gameOver.scoreText = Ui.Label("Score", popup.transform);
        gameOver.processText = Ui.Label("Progress", popup.transform);
        gameOver.perfectText = Ui.Label("Perfect", popup.transform);
        gameOver.eggText = Ui.Label("Egg", popup.transform);
        var rank = Ui.Add<RankAnimation>("Rank", popup.transform);
        rank.anim = rank.gameObject.AddComponent<Animator>();
        rank.star_0 = Ui.Label("No star", rank.transform, "-").gameObject;
        rank.star_1 = Ui.Label("Star 1", rank.transform, "*").gameObject;
        rank.star_2 = Ui.Label("Star 2", rank.transform, "*").gameObject;
        rank.star_3 = Ui.Label("Star 3", rank.transform, "*").gameObject;
        gameOver.rankAnimation = rank;
        Ui.Button("Replay", popup.transform, gameOver.Replay, "Replay");
        Ui.Button("Home", popup.transform, gameOver.Home, "Home");
        // Continue is the only one of the three buttons kept on UIGameOver, as a GameObject.
        gameOver.continueButton = Ui.Button("Continue", popup.transform, gameOver.Continue, "Continue").gameObject;

        var unlocked = Ui.Add<ItemUnlockedHelper>("Unlocked", popup.transform, false);
        Set(unlocked, "icon", Ui.Image("Icon", unlocked.transform));
        Set(unlocked, "title", Ui.Label("Title", unlocked.transform));
        Set(unlocked, "description", Ui.Label("Description", unlocked.transform));
        var ok = Ui.Button("Ok", unlocked.transform, null, "Ok");
        // A persistent listener calls SetActive(false) on the unlocked panel, so pressing Ok hides
        // it. The button is also given to the helper through Set.
        UnityEventTools.AddBoolPersistentListener(ok.onClick, unlocked.gameObject.SetActive, false);
        Set(unlocked, "button", ok);
        gameOver.itemUnlocked = unlocked;
        return gameOver;
    }

    static UIMesBox MessageBox(Transform canvas, GameUIManager manager)
    {
        // UIMesBox's parts all go in through Set. The Ok and Cancel buttons get no handler here,
        // and their Text labels are stored separately. WatchVideo is the only button wired here,
        // to the manager's UnlockStageByVideo.
        var popup = Ui.Popup("MessageBox", canvas);
        var box = popup.gameObject.AddComponent<UIMesBox>();
        Set(box, "title", Ui.Label("Title", popup.transform));
        Set(box, "titleSize", 40);
        Set(box, "messages", Ui.Label("Message", popup.transform));
        Set(box, "note", Ui.Label("Note", popup.transform));
        var right = Ui.Button("Ok", popup.transform);
        Set(box, "rightButton", right);
        Set(box, "rightButtonContent", Ui.Label("Text", right.transform));
        var left = Ui.Button("Cancel", popup.transform);
        Set(box, "leftButton", left);
        Set(box, "leftButtonContent", Ui.Label("Text", left.transform));
        Set(box, "closeButton", Ui.Button("Close", popup.transform, null, "X"));
        Set(box, "watchAdsToUnlockButton", Ui.Button("WatchVideo", popup.transform, manager.UnlockStageByVideo, null, "WatchVideo"));
        return box;
    }

    static UIIAP Shop(Transform canvas)
    {
        var popup = Ui.Popup("Shop", canvas);
        var shop = popup.gameObject.AddComponent<UIIAP>();
        // The anim field receives the popup's transform itself.
        Set(shop, "anim", popup);
        Set(shop, "message", Ui.Label("Message", popup.transform));
        Ui.Button("Video", popup.transform, shop.WatchVideo, null, "WatchVideo");
        // Each product is registered with the codeless store listener by id and title. It then
        // gets a button named by the id and showing the title, whose click calls shop.Buy with
        // that id. For lives_50, "click lives_50" matches by name, and "click 50 lives" falls back
        // to matching the button's text.
        foreach (var product in Products)
        {
            UnityEngine.Purchasing.CodelessIAPStoreListener.Instance.AddProduct(product[0], product[1]);
            UnityEventTools.AddStringPersistentListener(Ui.Button(product[0], popup.transform, null, product[1]).onClick, shop.Buy, product[0]);
        }
        Ui.Button("Close", popup.transform, shop.Close, "X");
        return shop;
    }

    /// <summary>The store's products: id and title.</summary>
    static readonly string[][] Products =
    {
        new[] { "lives_50", "50 lives" },
        new[] { "infinite_24h", "Infinite lives 24h" },
        new[] { "removeads", "Remove ads" },
        new[] { "vip", "VIP" },
    };

    static GiftHelper Gift(Transform canvas, Transform lives)
    {
        var popup = Ui.Popup("Gift", canvas);
        var show = Ui.Button("GiftButton", popup.transform);
        // GiftHelper is added after its show button exists. Each of its parts, including the
        // clampButton and its status, goes in through Set.
        var gift = popup.gameObject.AddComponent<GiftHelper>();
        Set(gift, "showButton", show);
        Set(gift, "showButtonStatus", Ui.Label("Status", show.transform));
        var group = Ui.Panel("GiftGroup", popup.transform);
        Set(gift, "giftGroup", group.gameObject);
        Set(gift, "hideButton", Ui.Button("Background", group));
        Set(gift, "fadeImage", Ui.Image("Fade", group));
        var box = Ui.Panel("GiftBox", group);
        Set(gift, "giftGameObject", box.gameObject);
        Set(gift, "giftIconTransform", Ui.Image("Icon", box).transform);
        Set(gift, "closeButton", Ui.Button("Close", box, null, "X"));
        var claim = Ui.Button("Claim", box);
        Set(gift, "clampButton", claim);
        Set(gift, "clampButtonStatus", Ui.Label("Status", claim.transform));
        var particle = Ui.Add<ParticleLockAt>("Lives particles", group);
        particle.particle = particle.gameObject.AddComponent<ParticleSystem>();
        // The particles' target is the lives label passed from Build.
        particle.target = lives;
        Set(gift, "particleInfinityLive", particle);
        return gift;
    }

    static void StageEditor(Transform canvas)
    {
        // No reference to the editor leaves this method; its parts are reachable only as objects
        // named under the StageEdit popup.
        var popup = Ui.Popup("StageEdit", canvas);
        var editor = popup.gameObject.AddComponent<UIStageEdit>();
        var t = popup.transform;
        Set(editor, "anim", popup);
        // The inputs are named Audio, Midi, Title, Artist, Index and Id, so "set Title NAME" fills
        // the title field through Host.Set.
        Set(editor, "mp3Url", Ui.Input("Audio", t));
        Set(editor, "browseMp3UrlButton", Ui.Button("BrowseAudio", t, null, "..."));
        Set(editor, "midUrl", Ui.Input("Midi", t));
        Set(editor, "browseMidUrlButton", Ui.Button("BrowseMidi", t, null, "..."));
        Set(editor, "title", Ui.Input("Title", t));
        Set(editor, "subTitle", Ui.Input("Artist", t));
        Set(editor, "index", Ui.Input("Index", t));
        Set(editor, "id", Ui.Input("Id", t));
        Set(editor, "deleteButton", Ui.Button("Delete", t, null, "Delete"));
        Set(editor, "uploadToCloud", Ui.Button("Upload", t, null, "Upload"));
        Set(editor, "saveButton", Ui.Button("Save", t, null, "Save"));
        Set(editor, "info", Ui.Label("Info", t));
        // The three midi sliders are named directly, so "set MinRank 3" reaches one. The level
        // slider is named Slider under Level and is reached as "set Level 10" through its parent's
        // name.
        Set(editor, "minRankMidiOnSet", Ui.Slider("MinRank", t, 1, 5, 4));
        Set(editor, "minStrengthMidiOnSet", Ui.Slider("MinStrength", t, 0, 10, 5));
        Set(editor, "maxStrengthMidiOnSet", Ui.Slider("MaxStrength", t, 5, 20, 20));
        Set(editor, "createMidiButton", Ui.Button("CreateMidi", t, null, "Create midi"));
        var level = Ui.Add<UISlider>("Level", t);
        level.slider = Ui.Slider("Slider", level.transform, 0, 25, 0);
        Set(editor, "levelSlider", level);
        // A persistent SetActive(false) listener on this button hides the whole popup.
        UnityEventTools.AddBoolPersistentListener(Ui.Button("CloseEditor", t, null, "X").onClick, popup.gameObject.SetActive, false);
    }

    static void Characters(Transform menu)
    {
        var panel = Ui.Panel("Characters", menu);
        var list = panel.gameObject.AddComponent<CharacterListView>();
        // The notice goes on the menu, not on the panel, so it stays outside the list. It is a
        // private field, hence Set.
        Set(list, "notice", Ui.Label("New", menu, "!").gameObject);
        var info = Ui.Panel("Info", panel);
        Set(list, "infoGroup", info.gameObject);
        Set(list, "infoStatus", Ui.Label("Status", info));
        Set(list, "infoVideo", Ui.Label("Video", info));
        var group = panel.gameObject.AddComponent<ToggleGroup>();
        // All four views share one ToggleGroup. The random entry costs 0 and has no prefab, so its
        // player and trail stay unset.
        list.characterViewList = new List<CharacterView>
        {
            CharacterView(panel, group, "random", 0, null),
            CharacterView(panel, group, "runner", 0, "Runner"),
            CharacterView(panel, group, "robot", 2, "Robot"),
            CharacterView(panel, group, "ninja", 3, "Ninja"),
        };
        // The click calls ShowAdsToUnlockCharacter with the fixed argument 1.
        UnityEventTools.AddIntPersistentListener(Ui.Button("UnlockVideo", info, null, null, "WatchVideo").onClick, list.ShowAdsToUnlockCharacter, 1);
        Ui.Button("Suggest", panel, list.SuggestChar, "?");
    }

    static CharacterView CharacterView(Transform panel, ToggleGroup group, string id, int videos, string prefab)
    {
        // The toggle is named by the id, so "click runner" flips it. The id and the video count
        // also go into data, the count as costUnlock.
        var toggle = Ui.Toggle(id, panel, false);
        toggle.group = group;
        var view = toggle.gameObject.AddComponent<CharacterView>();
        view.data = new CharacterData { id = id, costUnlock = videos };
        view.characterToggle = toggle;
        view.mainImage = Ui.Image("Image", toggle.transform);
        view.description = Ui.Label("Description", toggle.transform);
        view.notice = Ui.Label("Notice", toggle.transform);
        if (prefab != null)
        {
            view.player = Prefabs.Character(prefab);
            view.playerTrail = Prefabs.Trail(prefab + " trail");
        }
        return view;
    }

    static void Maps(Transform menu)
    {
        var panel = Ui.Panel("Maps", menu);
        var list = panel.gameObject.AddComponent<MapListView>();
        // Unlike the character list's notice, this one is a public field.
        list.notice = Ui.Label("New", menu, "!").gameObject;
        var group = panel.gameObject.AddComponent<ToggleGroup>();
        list.mapViewList = new List<MapView> { MapView(panel, group, list, "Map_01", 0), MapView(panel, group, list, "Map_02", 3) };
    }

    static MapView MapView(Transform panel, ToggleGroup group, MapListView list, string id, int stars)
    {
        // Selecting the toggle calls list.Seclect with the map id. valueToUnlock is the stars
        // count, so Map_01 needs 0 and Map_02 needs 3.
        var toggle = Ui.Toggle(id, panel, false, list.Seclect, id);
        toggle.group = group;
        var view = toggle.gameObject.AddComponent<MapView>();
        view.data = new MapData { id = id, valueToUnlock = stars };
        view.mapToggle = toggle;
        view.mainImage = Ui.Image("Image", toggle.transform);
        view.description = Ui.Label("Description", toggle.transform);
        return view;
    }

    static void Log(Transform canvas, GameHelper gameHelper, GameUIManager manager)
    {
        // UILog gets the debug toggle, a log panel with its text, an icon and one admin group.
        // ShowLog, SendLog and EditStage live inside that group.
        var log = Ui.Add<UILog>("Log", canvas);
        log.debugToggle = Ui.Toggle("Debug", log.transform, false, log.ToggleDebug, "Debug");
        log.textLogPanel = Ui.Panel("LogPanel", log.transform, false).gameObject;
        log.textLog = Ui.Label("Text", log.textLogPanel.transform);
        log.debugIcon = Ui.Label("Icon", log.transform, "i");
        var admin = Ui.Panel("AdminTools", log.transform, false);
        log.debugGroup = new List<GameObject> { admin.gameObject };
        Ui.Toggle("ShowLog", admin, false, log.ToggleShow, "Log");
        Ui.Button("SendLog", admin, log.SendLog, "Send log");
        Ui.Button("EditStage", admin, manager.ShowStageEdit, "Edit stage");

        // The version button is on the canvas, outside the log, and calls ShowDebugMode. Its label
        // is also GameHelper.version, so the version text and the debug entry share one control.
        var version = Ui.Button("Version", canvas, log.ShowDebugMode);
        gameHelper.version = Ui.Label("Text", version.transform);
    }

    static void Settings(Transform menu, MusicController music, PlayerController player, MapRegenaration map, GameUIManager manager, GameHelper gameHelper, GooglePlayGamesHelper playGames)
    {
        var panel = Ui.Panel("SettingsPanel", menu, false);
        // A dynamic bool listener passes the toggle's state straight to the panel's SetActive, so
        // the panel follows the toggle.
        UnityEventTools.AddPersistentListener(Ui.Toggle("Settings", menu, false, "Settings", "Settings").onValueChanged, panel.gameObject.SetActive);
        var musicToggle = Ui.Toggle("Music", panel, true, music.ToggleMusic, null);
        music.musicToggle = musicToggle;
        // controlsToggle, controls and latencySlider go in through Set, and controls gets an empty
        // array rather than null.
        Set(music, "controlsToggle", Ui.Toggle("Controls", panel, false, music.CheckShowHideControls, "Controls"));
        Set(music, "controls", new GameObject[0]);
        var latency = Ui.Add<UISlider>("Latency", panel);
        latency.scale = 0.001f;
        latency.slider = Ui.Slider("Slider", latency.transform, -300, 300, 0);
        // The change event calls SliderLatency with no argument, so the slider's float is not
        // passed on. "set Latency -50" reaches this slider through its parent's name.
        UnityEventTools.AddVoidPersistentListener(latency.slider.onValueChanged, music.SliderLatency);
        Set(music, "latencySlider", latency);
        Ui.Toggle("AutoPlay", panel, false, player.CheckAutoPlay, "Auto play");
        Ui.Toggle("PerfectToast", panel, true, player.ToggleOnToastPerfect, "Perfect");
        Ui.Toggle("Trash", panel, true, map.ToogleTrash, "Trash");
        Ui.Toggle("Light", panel, true, map.ToggleLight, "Light");
        Ui.Toggle("RoadCoroutine", panel, true, map.ToggleDoUpdateRoadCoroutine, "Road");
        var language = Ui.Button("Language", panel, manager.NextLanguage, null, "Language");
        manager.languageText = Ui.Label("Name", language.transform);
        Ui.Button("Rate", panel, gameHelper.Rate, "Rate");
        UnityEventTools.AddStringPersistentListener(Ui.Button("Feedback", panel, null, "Feedback").onClick, gameHelper.Feedback, "");
        Ui.Button("Share", panel, gameHelper.ShareScreenshot, "Share");
        var restore = Ui.Add<UIButtonRestore>("Restore", panel);
        // Only the ids, the first column of Products, are passed: lives_50, infinite_24h,
        // removeads, vip. A new product row adds both a shop button and a restorable id.
        restore.productIdList = Products.Select(p => p[0]).ToList();
        Ui.Label("Text", restore.transform, "Restore purchases");
        manager.restoreButton = restore;
        playGames.authenticatedToggle = Ui.Toggle("PlayGames", panel, false, playGames.SignIn, "Play Games");
        Ui.Button("CloudLoad", panel, manager.LoadCloudData, "Load from cloud");
        // Leaderboard passes the fixed string leaderboard_score, and Feedback above passes an
        // empty string.
        UnityEventTools.AddStringPersistentListener(Ui.Button("Leaderboard", panel, null, "Leaderboard").onClick, playGames.LeaderboardUIShow, "leaderboard_score");
        Ui.Button("Achievements", panel, playGames.AchievementsShow, "Achievements");
    }
}
