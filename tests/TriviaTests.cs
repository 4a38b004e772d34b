/*
 * Exercises the trivia flow against the app harness and its server stub. Entering a code opens a
 * timed question. The answer leads to a points, prize or lose popup and sets the wheel angle. The
 * bottom toggles switch between the daily board, the champion board and the prize list. Registered
 * makes a user who has submitted the data form, and the popup variant shown depends on that. Each
 * test ends by checking that the engine logged no errors.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class TriviaTests
    {
        /// <summary>
        /// Starts a fresh user, fills and submits the data form, and closes the resulting message
        /// so later clicks reach the main panel.
        /// </summary>
        static Host Registered()
        {
            Host host = App.Start(App.NewId());
            host.Type("UserDataScript", "firstName", "Dan", "lastName", "Levi", "cellNo", "0501234567", "address", "Herzl", "city", "Haifa",
                "houseNo", "5");
            host.Run("click UserDataScript.DataSubmitted false");
            host.Run("click MainPanelScript.OnClose");
            return host;
        }

        /// <summary>
        /// The wheel's z rotation is the angle the tests compare for each kind of win.
        /// </summary>
        static float Wheel(Host host) => host.Get<SpinWheel>().wheel.localEulerAngles.z;

        [Fact]
        public void TriviaCodeAsksTheQuestionAndTheRightAnswerWinsPoints()
        {
            Host host = App.Start(App.NewId());
            host.Enter("TRIV50");
            TriviaScript trivia = host.Get<TriviaScript>();
            Assert.True(host.Get<MainPanelScript>().triviaPanel.activeInHierarchy);
            // Question text is stored in reversed display form, so it is turned back before
            // comparing.
            Assert.Equal("כמה שחקנים יש בקבוצה על המגרש?", trivia.questionText.text.CompleteReverse());
            Assert.Equal(new[] { "9", "11", "10", "12" }, trivia.answerTexts.Select(t => t.text));
            Assert.True(App.Logged("Sound TriviaLoop (loop)"));
            // A fill strictly between 0.01 and 0.99 shows the countdown has started but not run
            // out.
            Assert.InRange(trivia.timerFill.fillAmount, 0.01f, 0.99f);
            Assert.NotNull(trivia.background.sprite);

            host.Run("click TriviaScript.Answer 2");
            PopPanelScript pop = host.Get<PopPanelScript>();
            // A user who has not registered gets the "reg" variant of the points popup.
            Assert.True(pop.pointsRegPop.activeSelf);
            Assert.Equal("זכית ב 50 נקודות!!!", host.Get<WinScript>().winPts2.text.CompleteReverse());
            // This points win leaves the wheel at 0, while the registered user's wins below turn
            // it to 240 for a prize and 120 for points.
            Assert.Equal(0f, Wheel(host));
            Assert.True(App.Logged("Sound Win"));
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void PrizeAndPointsTurnTheWheelAndAWrongAnswerLoses()
        {
            Host host = Registered();
            PopPanelScript pop = host.Get<PopPanelScript>();
            WinScript win = host.Get<WinScript>();

            // The registered user starts games through three different code inputs: the trivia
            // page, the code submit field and the second album input.
            host.Run("click MainPanelScript.OpenTriviaPanels");
            host.Run("type AlbumsManager.codeInputTrivia TRIVPZ");
            host.Run("click AlbumsManager.OnEnterCardTriviaPage");
            host.Run("click TriviaScript.Answer 1");
            Assert.True(pop.prizePop.activeSelf);
            Assert.Equal(240f, Wheel(host));
            Assert.StartsWith("SG1", win.prizeCode.text);
            Assert.Contains("זכית בכדורגל", win.prizeHeadline.text.Replace("\n", " ").CompleteReverse());
            Assert.NotNull(win.prizePic.sprite);
            host.Run("click AllButtonsScript.ClosePop");

            host.Run("type CodeSubmitScript.codeInput TRIV70");
            host.Run("click CodeSubmitScript.Submit");
            host.Run("click TriviaScript.Answer 3");
            Assert.True(pop.pointsPop.activeSelf);
            Assert.Equal(120f, Wheel(host));
            Assert.Equal("זכית ב 70 נקודות!!!", win.winPts.text.CompleteReverse());
            host.Run("click AllButtonsScript.ClosePop");

            host.Run("type AlbumsManager.codeInput2 TRIV50");
            host.Run("click AlbumsManager.OnEnterCard2");
            host.Run("click TriviaScript.Answer 1");
            Assert.True(pop.losePop.activeSelf);
            Assert.Equal("תשובתך אינה נכונה!", win.loseHeadline.text.CompleteReverse());
            Assert.True(App.Logged("Sound Lose"));

            // A second user who has not registered wins the same prize and gets the registration
            // variant of the prize popup, with its own picture.
            Host other = App.Start(App.NewId());
            other.Enter("TRIVPZ");
            other.Run("click TriviaScript.Answer 1");
            Assert.True(other.Get<PopPanelScript>().prizeRegPop.activeSelf);
            Assert.NotNull(other.Get<WinScript>().prizePic2.sprite);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void TimeRunningOutLosesAndLeavingAbortsTheGame()
        {
            Host host = App.Start(App.NewId());
            TriviaScript trivia = host.Get<TriviaScript>();
            PopPanelScript pop = host.Get<PopPanelScript>();
            host.Enter("TRIV50");
            // Letting the timer pass timeLimit without answering ends in the lose popup with the
            // time-out headline.
            host.Wait(trivia.timeLimit + 1);
            Assert.True(pop.losePop.activeSelf);
            Assert.Equal("עבר הזמן!", host.Get<WinScript>().loseHeadline.text.CompleteReverse());
            host.Run("click AllButtonsScript.ClosePop");

            host.Enter("TRIV70");
            // The log is cleared so the "Sound stopped" check sees only what leaving the game
            // logs.
            EngineHost.Log.Clear();
            host.Run("click MainPanelScript.OpenOpeningPanel");
            Assert.False(trivia.questionText.gameObject.activeInHierarchy);
            Assert.True(App.Logged("Sound stopped"));
            // After leaving through the opening panel, the timer no longer ends the game, so no
            // lose popup appears.
            host.Wait(trivia.timeLimit + 1);
            Assert.False(pop.losePop.activeSelf);

            host.Enter("TRIVPZ");
            EngineHost.Log.Clear();
            host.Run("toggle MainPanelScript.bottomToggles[1] on");
            Assert.True(App.Logged("Sound stopped"));
            host.Run("click TriviaScript.Answer 1");
            // An answer clicked after switching tabs sends no answer request.
            Assert.False(App.Logged("AnswerTrivia"));

            // TRIV70 was entered above and then abandoned, yet entering it again gets the
            // already-entered message, so a code counts as used once it is entered.
            host.Enter("TRIV70");
            Assert.Equal("הקוד כבר הוזן", host.Message());
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void TriviaTabsShowTheBoardsAndMyPrizes()
        {
            Host host = App.Start(App.NewId());
            host.Enter("TRIVPZ");
            host.Run("click TriviaScript.Answer 1");
            // The popup's coupon is kept so it can be matched against the prize list entry and its
            // order link.
            string coupon = host.Get<WinScript>().prizeCode.text;
            host.Run("click AllButtonsScript.ClosePop");
            host.Run("click AllButtonsScript.TriviaCodeButtonPressed");
            TriviaToggleScript tabs = host.Get<TriviaToggleScript>();
            Assert.True(tabs.newCard.activeInHierarchy);

            host.Run("toggle MainPanelScript.bottomToggles[1] on");
            DailyAwardScript daily = host.Get<DailyAwardScript>();
            Assert.True(tabs.dailyTable.activeSelf);
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), daily.dateLabel.text);
            Assert.Equal("50 נקודות", daily.userPts.text.CompleteReverse());
            // Row texts are in reversed display form, so they are compared without reversing.
            Assert.Contains(daily.dailys, r => r.GetComponent<DailyItemScript>().ptsText.text == "'קנ 50");
            host.Run("click AllButtonsScript.SelectDate");
            // Choosing another date reloads the board: this user has 0 points there, the day's top
            // score is 50 and there are no rows.
            host.Run("pick 2024-05-06");
            Assert.Equal("06/05/2024", daily.dateLabel.text);
            Assert.Equal("0 נקודות", daily.userPts.text.CompleteReverse());
            Assert.Equal("50 נקודות", daily.championPts.text.CompleteReverse());
            Assert.Empty(daily.dailys);

            host.Run("toggle MainPanelScript.bottomToggles[2] on");
            ChampionScript board = host.Get<ChampionScript>();
            Assert.True(tabs.championTable.activeSelf);
            Assert.True(board.champions.Count >= 58);
            string Icon(int row) => board.champions[row].GetComponent<ChampionItemScript>().sprite.sprite.name;
            // The sampled rows 0 and 4 show prize1, rows 5 and 7 show prize2, and rows 8 and 57
            // show prize3.
            Assert.Equal(new[] { "prize1", "prize1", "prize2", "prize2", "prize3", "prize3" }, new[] { 0, 4, 5, 7, 8, 57 }.Select(Icon));
            Assert.Equal("50 נקודות", board.userPts.text.CompleteReverse());

            host.Run("toggle MainPanelScript.bottomToggles[3] on");
            MyPrizesScript prizes = host.Get<MyPrizesScript>();
            Assert.True(tabs.myPrizes.activeSelf);
            PrizeItemScript item = Assert.Single(prizes.prizes).GetComponent<PrizeItemScript>();
            // The prize list shows the coupon reversed, unlike the popup.
            Assert.Equal(coupon.CompleteReverse(), item.code.text);
            Assert.True(item.unrealized.activeSelf);
            Assert.NotNull(item.pic.sprite);
            host.Run("click PrizeItemScript.ClickLink");
            // The order link takes three characters of the coupon starting at index 2, plus the
            // full coupon; for a coupon beginning SG1, that part starts with 1.
            Assert.Contains("https://order.briberix.co.il/qr/?c=" + coupon.Substring(2, 3) + "=&cc=" + coupon, EngineHost.OpenedUrls);
            host.Run("click PrizeItemScript.Realize");
            Assert.Contains("מקדונלד'ס", host.Message());
            host.Run("click MainPanelScript.OnClose");

            // The new-card toggle brings back the code entry card and hides the prize list.
            host.Run("toggle MainPanelScript.newCardToggle on");
            Assert.True(tabs.newCard.activeInHierarchy);
            Assert.False(tabs.myPrizes.activeSelf);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void BoardsShowTheEndOfThePromotionAndTheServersError()
        {
            Host host = App.Start(App.NewId());
            host.Run("click AllButtonsScript.TriviaCodeButtonPressed");
            // This changes the stub's shared seed, so the finally block restores the promotion end
            // even if an assert fails, and later tests see an active promotion.
            GameServerStub.Seed seed = GameServerStub.Store.S.Seed;
            DateTime end = seed.PromotionEnd;
            try
            {
                // With the end set to yesterday, both boards show an ended message, and the
                // champion board still lists exactly 58 rows.
                seed.PromotionEnd = DateTime.Now.AddDays(-1);
                host.Run("toggle MainPanelScript.bottomToggles[1] on");
                Assert.Equal("המבצע הסתיים! לא ניתן יותר לצבור נקודות או לזכות בפרסים!".RTL(), host.Message());
                host.Run("click MainPanelScript.OnClose");
                host.Run("toggle MainPanelScript.bottomToggles[2] on");
                Assert.Equal("המבצע הסתיים".RTL(), host.Message());
                Assert.Equal(58, host.Get<ChampionScript>().champions.Count);
            }
            finally
            {
                seed.PromotionEnd = end;
            }
            host.Run("click MainPanelScript.OnClose");
            // Clearing the user id makes the daily board report the missing id and return to the
            // opening panel.
            host.Get<UserDataScript>().SetID("");
            host.Run("toggle MainPanelScript.bottomToggles[1] on");
            Assert.Equal("חסר מזהה משתמש".RTL(), host.Message());
            Assert.True(host.Get<MainPanelScript>().openingPanel.activeSelf);
            Assert.Empty(EngineHost.Errors);
        }
    }
}
