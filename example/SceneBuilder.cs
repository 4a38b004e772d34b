/*
 * Registers two scene builders with EngineHost. "Main" creates one GameObject per concrete
 * MonoBehaviour type in the game's assembly, except the types in itemScripts, and then fills the
 * fields scripts read from the scene: audio clips, references between scripts, prefabs, sprites,
 * toggle listeners and the parent of each UI part, hiding what starts closed. Every created
 * component is recorded by type in scripts, which Get reads and each BuildMain clears first.
 * "loadingScene" holds only a LoadingSceneScript.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.UI;
using YoutubeExtractor;

/// <summary>
/// Builds the scenes as the engine's editor would: every script of src/ on its own object, with the prefabs, lists,
/// references between scripts, hidden panels and UI events that the code relies on.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Types that get no object of their own in Main; they appear only where BuildMain adds them,
    /// as prefabs or as added components, or in the loading scene.
    /// </summary>
    static readonly Type[] itemScripts =
    {
        typeof(AlbumTeamItem), typeof(AlbumCardItem), typeof(ChampsItem), typeof(ChampionItemScript), typeof(DailyItemScript),
        typeof(PrizeItemScript), typeof(PrizeItem), typeof(BigPrizeItemTMP), typeof(LoadingSceneScript), typeof(InputReverse),
    };

    /// <summary>
    /// Holds the component Add last created for each type; the second ChampsPanel and
    /// DropdownAndList replace the first ones here, after the Get calls that needed the first ones.
    /// </summary>
    static readonly Dictionary<Type, Component> scripts = new Dictionary<Type, Component>();

    /// <summary>The wheel's segments: the points prizes and the seed's prize IDs.</summary>
    public static List<int> WheelValues = new List<int> { 50, 70, 1 };

    /// <summary>
    /// Host calls this only while no server address is recorded, so the scenes are registered once
    /// per process.
    /// </summary>
    public static void Register()
    {
        EngineHost.RegisterScene("Main", BuildMain);
        EngineHost.RegisterScene("loadingScene", () => Add<LoadingSceneScript>());
    }

    static T Add<T>() where T : Component => (T)Add(typeof(T));

    static Component Add(Type type)
    {
        // The object is named after the type, the name Show prints beside its texts.
        Component c = new GameObject(type.Name).AddComponent(type);
        scripts[type] = c;
        return c;
    }

    static T Get<T>() where T : Component => (T)scripts[typeof(T)];

    static GameObject Prefab<T>() where T : Component
    {
        // The component is added to the object EngineHost.Prefab returns, so copies made from it
        // carry T.
        GameObject go = EngineHost.Prefab(new GameObject(typeof(T).Name));
        go.AddComponent<T>();
        return go;
    }

    static Sprite Picture(string name)
    {
        // A 1×1 blank texture; only the name tells these sprites apart.
        Sprite s = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    static void Hide(params GameObject[] objects)
    {
        foreach (GameObject go in objects) go.SetActive(false);
    }

    /// <summary>Places the parts inside the panel that shows them.</summary>
    static void Into(GameObject panel, params Component[] parts)
    {
        // Reparenting makes the parts follow the panel: once the panel is hidden they are no
        // longer active in the hierarchy, and Show prints them after that panel's heading.
        foreach (Component c in parts) c.transform.SetParent(panel.transform);
    }

    /// <summary>Only one toggle of a group stays on, as a ToggleGroup keeps it.</summary>
    static void Group(params Toggle[] toggles)
    {
        // Turning one toggle on turns all the others off, and each of them raises its own
        // listeners with false; turning one off changes nothing else, so all may be off.
        foreach (Toggle t in toggles)
            t.onValueChanged.AddListener(on =>
            {
                if (on) foreach (Toggle other in toggles) if (other != t) other.isOn = false;
            });
    }

    static void BuildMain()
    {
        // Cleared so a reloaded Main scene does not look up components from the previous load.
        scripts.Clear();
        Assembly game = typeof(MainPanelScript).Assembly;
        // Abstract types are skipped because AddComponent cannot create them.
        foreach (Type t in game.GetTypes().Where(t => typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract && !itemScripts.Contains(t)))
            Add(t);
        Get<SoundScript>().gameObject.AddComponent<AudioSource>();
        SoundScript sound = Get<SoundScript>();
        // The clips are empty; only their names tell them apart.
        sound.wrongAudio = new AudioClip { name = "Lose" };
        sound.rightAudio = new AudioClip { name = "Win" };
        sound.notificationAudio = new AudioClip { name = "Notify" };
        sound.wheelAudio = new AudioClip { name = "Wheel" };
        sound.goalWinner = new AudioClip { name = "GoalWinner" };
        sound.triviaLoop = new AudioClip { name = "TriviaLoop" };
        sound.cardScan = new AudioClip { name = "CardScan" };

        MainPanelScript main = Get<MainPanelScript>();
        TriviaToggleScript tabs = Get<TriviaToggleScript>();
        QRCtrl qr = Get<QRCtrl>();
        main.triviaScript = Get<TriviaScript>();
        main.QRCtrl = qr;
        main.topToggle = Get<TopToggleScript>();
        main.video = main.gameObject.AddComponent<YoutubeVideo>();
        // QRButton moves under qrView, so it is hidden with qrView below and appears when the QR
        // view opens.
        main.QRButton.transform.SetParent(qr.qrView.transform);
        main.topToggles = new List<Toggle> { main.albumToggle, main.superChampsToggle };
        Toggle daily = new GameObject("dailyToggle").AddComponent<Toggle>();
        Toggle champions = new GameObject("championToggle").AddComponent<Toggle>();
        Toggle prizes = new GameObject("myPrizesToggle").AddComponent<Toggle>();
        main.bottomToggles = new List<Toggle> { main.newCardToggle, daily, champions, prizes };
        // The four bottom toggles act as one group, and each also passes its new value to its
        // TriviaToggleScript handler.
        Group(main.bottomToggles.ToArray());
        main.newCardToggle.onValueChanged.AddListener(tabs.NewCard);
        daily.onValueChanged.AddListener(tabs.DailyTable);
        champions.onValueChanged.AddListener(tabs.ChampionTable);
        prizes.onValueChanged.AddListener(tabs.MyPrizes);
        // These listeners ignore the value and pass the toggle itself, so the handler runs on both
        // on and off changes.
        main.triviaToggle.onValueChanged.AddListener(on => main.OnTriviaTabClicked(main.triviaToggle));
        main.albumToggle.onValueChanged.AddListener(on => main.OnAlbumTabClicked(main.albumToggle));
        main.superChampsToggle.onValueChanged.AddListener(on => main.OnOpenSuperChampsPanel(main.superChampsToggle));
        tabs.newCard = main.triviaCodePanel;
        tabs.trivia = main.triviaPanel;
        tabs.triviaGame = main.triviaScript;
        main.panelsList = new List<GameObject> { tabs.dailyTable, tabs.championTable, tabs.myPrizes, main.triviaPanel };
        // Panels, popups and camera views that start closed.
        Hide(main.userDataPanel, main.triviaPanel, main.aceSelectPanel, main.acePicPanel, main.superChampsPanel, main.messagePanel,
            main.ARCam, main.topPanel, main.triviaPanels, main.acePicButton, main.acePicShareBar, qr.qrView);
        Hide(tabs.dailyTable, tabs.championTable, tabs.myPrizes);

        // Four texts, answer1 to answer4, placed inside triviaPanel so they hide and show with it.
        Get<TriviaScript>().answerTexts = Enumerable.Range(1, 4).Select(i =>
        {
            Text t = new GameObject("answer" + i).AddComponent<Text>();
            t.transform.SetParent(main.triviaPanel.transform);
            return t;
        }).ToArray();
        Get<WinScript>().wheel = Get<SpinWheel>();
        Get<WinScript>().userData = Get<UserDataScript>();
        Get<SpinWheel>().values = WheelValues;
        Get<CodeSubmitScript>().triviaCode = Get<TriviaCodeScript>();

        AlbumsManager albums = Get<AlbumsManager>();
        // Five album tabs, albumsTab0 to albumsTab4, grouped so at most one stays on; tab i calls
        // the i-th handler of openTab.
        albums.albumsToggles = Enumerable.Range(0, 5).Select(i => new GameObject("albumsTab" + i).AddComponent<Toggle>()).ToList();
        Group(albums.albumsToggles.ToArray());
        Action<Toggle>[] openTab = { albums.OnOpenMyAlbums, albums.OnOpenPrizesAlbums, albums.OnOpenAceAlbums, albums.OnOpenChampsAlbums,
            albums.OnOpenGroups };
        for (int i = 0; i < openTab.Length; i++)
        {
            // Copied to loop locals so each listener keeps its own tab and handler; capturing i
            // would make every listener see 5 after the loop and fail the index.
            Toggle tab = albums.albumsToggles[i];
            Action<Toggle> open = openTab[i];
            tab.onValueChanged.AddListener(on => open(tab));
        }
        Into(albums.albumsToggle.gameObject, albums.albumsToggles.ToArray());
        albums.teamItemPrefab = Prefab<AlbumTeamItem>();
        albums.cardItemPrefab = Prefab<AlbumCardItem>();
        AlbumTeamItem teamItem = albums.teamItemPrefab.GetComponent<AlbumTeamItem>();
        AlbumCardItem cardItem = albums.cardItemPrefab.GetComponent<AlbumCardItem>();
        // Each number text sits inside its circle, so it hides along with the circle.
        Into(teamItem.circle, teamItem.numText);
        Into(cardItem.circle, cardItem.numText);
        albums.champItemPrefab = ChampRow();
        albums.bigPrizePrefab = Prefab<PrizeItem>();
        albums.dropDownContests.onValueChanged.AddListener(v => albums.OnDropDownClicked());
        albums.superChampsPanel = Get<ChampsPanel>();
        // A second ChampsPanel with its own DropdownAndList serves the series winners; both
        // replace their types' entries in scripts.
        albums.seriesChampsPanel = (ChampsPanel)Add(typeof(ChampsPanel));
        albums.superChampsPanel.view = Get<DropdownAndList>();
        albums.seriesChampsPanel.view = (DropdownAndList)Add(typeof(DropdownAndList));
        foreach (ChampsPanel panel in new[] { albums.superChampsPanel, albums.seriesChampsPanel })
        {
            panel.champItemPrefab = ChampRow();
            // Each dropdown calls OnDropDownClicked on its own view, which runs that view's
            // dropDownClickedCB.
            DropdownAndList view = panel.view;
            view.dropDownList.onValueChanged.AddListener(v => view.OnDropDownClicked());
        }
        Hide(albums.albumsPanel, albums.cardsPanel, albums.champsPanel, albums.groupsPanel, albums.newCardPanel);
        Into(albums.albumsPanel, albums.teamsGrid.transform, albums.cardsPanel.transform, albums.champsPanel.transform, albums.groupsPanel.transform);
        Get<GroupsManager>().champItemPrefab = ChampRow();

        ChampionScript board = Get<ChampionScript>();
        board.mainPanel = main;
        board.championItem = Prefab<ChampionItemScript>().transform;
        board.prize1 = Picture("prize1");
        board.prize2 = Picture("prize2");
        board.prize3 = Picture("prize3");
        board.prize4 = Picture("prize4");
        board.entryBg1 = Picture("bg1");
        board.entryBg2 = Picture("bg2");
        Get<DailyAwardScript>().dailyItem = Prefab<DailyItemScript>().transform;
        Get<MyPrizesScript>().prizeItem = Prefab<PrizeItemScript>().transform;
        Get<MyPrizesScript>().popPanel = Get<PopPanelScript>();
        // The loading screens start hidden.
        Hide(Get<InitialCommunicationScript>().loadingScreen, Get<UserDataScript>().loadingScreen, board.loadingScreen,
            Get<DailyAwardScript>().loadingScreen, Get<MyPrizesScript>().loadingScreen);

        PopPanelScript pop = Get<PopPanelScript>();
        // Every public GameObject field of PopPanelScript is hidden, so each popup starts closed
        // whatever fields the class declares.
        Hide(typeof(PopPanelScript).GetFields().Where(f => f.FieldType == typeof(GameObject)).Select(f => (GameObject)f.GetValue(pop)).ToArray());
        WinScript win = Get<WinScript>();
        // Message parts go inside messagePanel so they show only while a message is open.
        Into(main.messagePanel, main.messageText, main.messageTitle, main.messageImage, main.okGO.transform, main.yesNoGo.transform);
        Into(pop.prizePop, win.prizePic, win.prizeCode, win.prizeHeadline);
        Into(pop.prizeRegPop, win.prizePic2, win.prizeCode2, win.prizeHeadline2);
        Into(pop.pointsPop, win.winPts);
        Into(pop.pointsRegPop, win.winPts2);
        Into(pop.losePop, win.loseHeadline, win.loseText);
        Into(main.triviaPanel, main.triviaScript.questionText, main.triviaScript.background, main.triviaScript.timerFill);
        DailyAwardScript dailyBoard = Get<DailyAwardScript>();
        Into(tabs.dailyTable, dailyBoard.scrollingPanel, dailyBoard.userPts, dailyBoard.championPts, dailyBoard.dateLabel);
        Into(tabs.championTable, board.scrollingPanel, board.userPts);
        Into(tabs.myPrizes, Get<MyPrizesScript>().scrollingPanel);
        // All trivia-tab panels sit under triviaPanels, so hiding triviaPanels hides all of them
        // together.
        Into(main.triviaPanels, main.triviaPanel.transform, main.triviaCodePanel.transform, tabs.dailyTable.transform,
            tabs.championTable.transform, tabs.myPrizes.transform);

        AcePicManager ace = Get<AcePicManager>();
        ace.ARCam = main.ARCam;
        ace.snapButton = main.acePicButton;
        ace.mediaBar = main.acePicShareBar;
        // A prefab for the ace images, with an Image and a Button.
        ace.aceImagePrefab = EngineHost.Prefab(new GameObject("aceImage"));
        ace.aceImagePrefab.AddComponent<Image>();
        ace.aceImagePrefab.AddComponent<Button>();
        Hide(ace.loadingPanel, ace.loadingScreen);
        Into(main.acePicPanel, main.acePicText, ace.img, ace.largeShirt, ace.teamLogo, ace.snapShirtText);
        Into(main.aceSelectPanel, ace.aceImagesList.transform);
        Into(main.topPanel, main.topTitle);
        Into(main.triviaCodePanel, albums.codeInputTrivia);
        Into(albums.albumsPanel, albums.listTitle, albums.codeInput, albums.albumsToggle);
        Into(albums.cardsPanel, albums.cardsGrid, albums.cardsScroll, albums.titleBg, albums.teamImage, albums.teamTitle,
            albums.btnWinners.transform, albums.btnPrize.transform, albums.codeInput2);
        Into(albums.newCardPanel, albums.cardImage, albums.cardText, albums.updateJokerRow.transform, albums.showSaveButtonText,
            albums.codeInputUpdateJoker);
        Into(albums.champsPanel, albums.dropDownContests, albums.pointsText, albums.emptyListText, albums.dropDownTitle,
            albums.champsList.transform);
        GroupsManager groups = Get<GroupsManager>();
        Into(albums.groupsPanel, groups.groupsList.transform, groups.membersList.transform, groups.groupNameInput,
            groups.phoneInput, groups.tokenInput);
        Into(pop.champsPrizesDynamic, albums.bigPrizeList.transform, pop.champsPrizesTMPText, pop.champsPrizesStaticText.transform);
        Into(pop.groupsRulesPop, pop.groupsRulesText, pop.groupsRulesTakanonBtn.transform);
        Into(pop.competitionWinnersPop, albums.competitionName);
        // The super champs panel and the competition winners popup each receive the parts of their
        // own view.
        foreach ((GameObject panel, DropdownAndList view) in new[] { (main.superChampsPanel, albums.superChampsPanel.view),
            (pop.competitionWinnersPop, albums.seriesChampsPanel.view) })
            Into(panel, view.dropDownList, view.pointsText, view.titleText, view.itemsList.transform, view.emptyGo.transform,
                view.closedAlbumHelp.transform, view.closedSeriesHelp.transform);
        UserDataScript user = Get<UserDataScript>();
        ProfileFieldsScript form = Get<ProfileFieldsScript>();
        Into(main.userDataPanel, user.firstName, user.lastName, user.cellNo, user.address, user.city, user.zip, user.houseNo,
            user.email, user.newsToggle, form.fName, form.lName, form.street, form.houseNo, form.cellNo, form.email, form.city,
            form.zip, form.newsToggle);

        AgeConfirmPanel age = Get<AgeConfirmPanel>();
        // ageLess is turned on before any listener is added, so this first setting runs neither
        // the group nor OnAgeLessChanged.
        age.transform.SetParent(main.ageConfirmPanel.transform);
        age.ageLess.isOn = true;
        Group(age.ageMore, age.ageLess);
        age.ageLess.onValueChanged.AddListener(on => age.OnAgeLessChanged());
        // The fields whose text the code reverses on the way out hold it in display order, as InputReverse leaves it.
        foreach (InputField input in new[] { user.firstName, user.lastName, user.cellNo, user.address, user.city, user.zip, user.houseNo,
            user.email, form.fName, form.lName, form.street, form.houseNo, form.cellNo, form.email, form.city, form.zip, age.parentName,
            groups.groupNameInput })
            input.gameObject.AddComponent<InputReverse>();

        Get<PrizeButtonScript>().mainPanel = main;
        Get<ErrorMsgScript>().mainPanel = main;
        ErrorMsgScript error = Get<ErrorMsgScript>();
        // The error screen's parts start hidden.
        Hide(error.errorBackground, error.errorLabel, error.okButton);
        Get<PicToggleScript>().picNum = "2";
        Get<WhatsAppShare>().acePicPath = "SavedScreen.png";
        Get<Benchmark03>().TheFont = new Font();
    }

    /// <summary>A leaders' row, with the closed and trash icons.</summary>
    static GameObject ChampRow()
    {
        // Each call makes a separate prefab, so every list gets its own row with the unclosed and
        // trash sprites set.
        GameObject row = Prefab<ChampsItem>();
        row.GetComponent<ChampsItem>().unclosed = Picture("unclosed");
        row.GetComponent<ChampsItem>().trash = Picture("trash");
        return row;
    }
}
