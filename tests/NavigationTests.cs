/*
 * Checks screen navigation: buttons, toggles and pop-ups switch panels, Escape steps back in a
 * fixed order, scene loads return to the panel named by a command, and links open. Each test
 * starts a fresh app and drives it with host commands, some of them direct clicks or frame steps.
 * State is read straight from MainPanelScript, PopPanelScript and the other scripts. The last test
 * covers RTL input reversal and the TextMesh benchmark's spawning.
 */
using System;
using System.Linq;
using TMPro;
using TMPro.Examples;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class NavigationTests
    {
        [Fact]
        public void AllButtonsReachTheirTargets()
        {
            Host host = App.Start(App.NewId());
            MainPanelScript main = host.Get<MainPanelScript>();
            PopPanelScript pop = host.Get<PopPanelScript>();
            host.Run("click AllButtonsScript.TriviaCodeButtonPressed");
            Assert.True(main.triviaPanels.activeSelf && main.triviaToggle.isOn);
            host.Run("click AllButtonsScript.ProfileButtonPressed");
            Assert.True(main.userDataPanel.activeSelf && App.Logged("GetUser.aspx"));
            // The Pop argument picks which pop-up opens, and the three stay open together until
            // the single ClosePop call hides them all.
            host.Run("click AllButtonsScript.Pop Trivia");
            host.Run("click AllButtonsScript.Pop Champion1");
            host.Run("click AllButtonsScript.Pop Prize");
            Assert.True(pop.triviaRulesPop.activeSelf && pop.triviaChampsHowToWin.activeSelf && pop.prizePop.activeSelf);
            host.Run("click AllButtonsScript.ClosePop");
            Assert.False(pop.popOpen || pop.triviaRulesPop.activeSelf || pop.prizePop.activeSelf);
            host.Run("click AllButtonsScript.SelectDate");
            // The picked date is sent to the daily leaderboard as its DateTime Ticks value.
            host.Run("pick 2024-05-01");
            Assert.True(App.Logged("GetDailyLeaderBoard.aspx?udid=") && App.Logged("&date=" + new DateTime(2024, 5, 1).Ticks));

            // One frame after the click the loading scene is active. Settling then fills the bar
            // to 1 and returns to Main.
            host.Click("AllButtonsScript.WarButtonPressed");
            host.Frame();
            Assert.Equal("loadingScene", EngineHost.ActiveScene);
            // The bar is fetched while the loading scene is active, then read once the load has
            // finished.
            Image bar = host.Get<LoadingSceneScript>().loadBar;
            host.Settle();
            Assert.Equal(1, bar.fillAmount);
            Assert.Equal("Main", EngineHost.ActiveScene);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void PopUpsOpenAndClosePopHidesThemAll()
        {
            Host host = App.Start(App.NewId());
            PopPanelScript pop = host.Get<PopPanelScript>();
            string[] methods = { "CompetitionWinners", "ChampsPrizesDynamic", "TriviaRules", "AlbumRules", "GroupsRules", "TriviaChampsPrizesStatic",
                "TriviaChampsHowToWin", "Prize", "Points", "Lose", "PrizeReg", "PointsReg" };
            GameObject[] pops = { pop.competitionWinnersPop, pop.champsPrizesDynamic, pop.triviaRulesPop, pop.albumRulesPop, pop.groupsRulesPop,
                pop.triviaChampsPrizesStatic, pop.triviaChampsHowToWin, pop.prizePop, pop.pointsPop, pop.losePop, pop.prizeRegPop, pop.pointsRegPop };
            // Methods and pops are paired by index, and pop-ups are not closed between clicks. The
            // first seven are closeable and the last five are not.
            for (int i = 0; i < methods.Length; i++)
            {
                host.Click("PopPanelScript.Pop" + methods[i]);
                Assert.True(pops[i].activeSelf && pop.panel.activeSelf && pop.popOpen);
                Assert.Equal(i < 7, pop.popCloseable);
            }
            // Given a text, the dynamic prizes pop-up shows it in RTL form in the TMP field and
            // hides the static text.
            host.Click("PopPanelScript.PopChampsPrizesDynamic", "פרסים 2024");
            Assert.True(pop.champsPrizesTMPText.gameObject.activeSelf && !pop.champsPrizesStaticText.activeSelf);
            Assert.Equal("פרסים 2024".RTL(), pop.champsPrizesTMPText.text);
            host.Run("click PopPanelScript.ClosePop");
            Assert.False(pop.popOpen || pop.panel.activeSelf || pops.Any(p => p.activeSelf));
        }

        [Fact]
        public void EscapeStepsBackInItsOrder()
        {
            Host host = App.Start(App.NewId());
            MainPanelScript main = host.Get<MainPanelScript>();
            PopPanelScript pop = host.Get<PopPanelScript>();
            AlbumsManager albums = host.Get<AlbumsManager>();
            host.Run("click PopPanelScript.PopTriviaRules");
            host.Run("key Escape");
            Assert.False(pop.popOpen || pop.triviaRulesPop.activeSelf);
            // A non-closeable pop-up such as the lose pop survives Escape; only ClosePop hides it.
            host.Run("click PopPanelScript.PopLose");
            host.Run("key Escape");
            Assert.True(pop.losePop.activeSelf);
            host.Run("click PopPanelScript.ClosePop");

            host.Run("click MainPanelScript.OpenAceSelectPanel");
            host.Run("click Button[0].onClick");
            host.Run("key Escape");
            Assert.True(main.aceSelectPanel.activeSelf && !main.acePicPanel.activeSelf);
            host.Run("click MainPanelScript.OpenMyAlbums");
            host.Run("click QRCtrl.OnStartCam");
            host.Run("key Escape");
            Assert.True(!host.Get<QRCtrl>().qrView.activeSelf && albums.albumsPanel.activeSelf);
            host.Run("click AlbumTeamItem.OnItemClick");
            host.Run("key Escape");
            Assert.True(!albums.cardsPanel.activeSelf && albums.albumsPanel.activeSelf);
            // Escape from the albums list returns to the opening panel without quitting. One more
            // Escape on the opening panel quits.
            host.Run("key Escape");
            Assert.True(main.openingPanel.activeSelf && !albums.albumsPanel.activeSelf && !EngineHost.QuitCalled);
            host.Run("key Escape");
            Assert.True(EngineHost.QuitCalled);
        }

        [Fact]
        public void NavigationSwitchesPanelsAndOpensLinks()
        {
            Host host = App.Start(App.NewId());
            MainPanelScript main = host.Get<MainPanelScript>();
            host.Run("toggle MainPanelScript.albumToggle on");
            Assert.True(host.Get<AlbumsManager>().albumsPanel.activeSelf && !main.openingPanel.activeSelf);
            Assert.Equal("אלבום".CompleteReverse(), main.topTitle.text);
            host.Run("click MainPanelScript.OpenUserDataPanel");
            Assert.True(main.userDataPanel.activeSelf && !host.Get<AlbumsManager>().albumsPanel.activeSelf);
            host.Run("toggle MainPanelScript.triviaToggle on");
            Assert.True(main.triviaPanels.activeSelf && main.triviaCodePanel.activeSelf && !main.albumToggle.isOn);
            // Compared with the text as stored, without CompleteReverse.
            Assert.Equal("היווירט", main.topTitle.text);
            // Setting the bottom toggle directly and settling lets its handler switch from the
            // code panel to the daily table.
            main.bottomToggles[1].isOn = true;
            host.Settle();
            Assert.True(host.Get<TriviaToggleScript>().dailyTable.activeSelf && !main.triviaCodePanel.activeSelf);
            host.Run("click MainPanelScript.OpenSuperChampsPanel true");
            Assert.True(main.superChampsPanel.activeSelf && main.superChampsToggle.isOn && !main.triviaPanels.activeSelf);
            Assert.Equal("אלופי סופרגול".CompleteReverse(), main.topTitle.text);
            host.Run("click MainPanelScript.OpenUserDataPanel");
            Assert.True(main.userDataPanel.activeSelf && !main.superChampsPanel.activeSelf);
            host.Run("click MainPanelScript.OpenOpeningPanel");
            Assert.True(main.openingPanel.activeSelf && !main.superChampsPanel.activeSelf && !main.topPanel.activeSelf);

            host.Run("click MainPanelScript.GoToStore");
            host.Run("click MainPanelScript.GoToTakanon");
            Assert.Equal(new[] { "https://www.welsanex.co.il/", "http://www.sybetro.co.il/Takanon.pdf" }, EngineHost.OpenedUrls);

            // For each command the log is cleared, the loading scene is entered, and Main is
            // loaded with that command. MainPanelScript is fetched again from the new scene.
            // Exactly one of the user data panel, the trivia panels or the opening-panel log line
            // must match the command.
            foreach (string command in new[] { "Profile", "Trivia", "Home" })
            {
                EngineHost.Log.Clear();
                host.Click("AllButtonsScript.WarButtonPressed");
                host.Frame();
                DataManager.LoadScene("Main", command);
                host.Settle();
                main = host.Get<MainPanelScript>();
                Assert.Equal(new[] { command == "Profile", command == "Trivia", command == "Home" },
                    new[] { main.userDataPanel.activeSelf, main.triviaPanels.activeSelf, App.Logged("OPENING PANEL!!!") });
            }
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void ReversedInputAndBenchmarkTexts()
        {
            Host host = App.Start(App.NewId());
            InputField field = host.Get<UserDataScript>().firstName;
            host.Run("click MainPanelScript.OpenUserDataPanel");
            // The Hebrew word's letters are reversed while abc keeps its order, and the two words
            // swap places. A type command with no text leaves the field as it was.
            host.Run("type UserDataScript.firstName שלום abc");
            Assert.Equal("abc םולש", field.text);
            host.Run("type UserDataScript.firstName");
            Assert.Equal("abc םולש", field.text);

            host.Run("click InputTest.Submitted");
            Assert.Equal(1, host.Get<InputTest>().i);
            // Counts lines of the host's scene dump that end with ": @", which is 12 before the
            // benchmark starts.
            int Shown() => host.Show().Split('\n').Count(line => line.EndsWith(": @"));
            Assert.Equal(12, Shown());
            Benchmark03 bench = host.Get<Benchmark03>();
            bench.SpawnType = 1;
            // With SpawnType 1 the benchmark spawns 12 more "@" TextMesh objects, all using its
            // font's material.
            host.Run("click Benchmark03.Start");
            Assert.Equal(24, Shown());
            Assert.Equal(12, EngineHost.Objects.Count(g => g.GetComponent<TextMesh>()?.text == "@" && g.GetComponent<Renderer>().sharedMaterial == bench.TheFont.material));
        }
    }
}
