/*
 * Checks the album screens and card entry against the test server. Codes are typed, scanned from
 * generated QR images or entered through the trivia and cards pages, then the static
 * AllAlbumsScript.albums, the encrypted save file and the shown tiles and cards are inspected.
 * Shown and Card read live app state after each command, so they must be called after the command
 * they check. Tests that pass a folder reuse it across restarts to show that what was saved
 * earlier is loaded again, or left alone.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SkiaSharp;
using UnityEngine;
using Xunit;
using ZXing;

namespace Tests
{
    public class AlbumTests
    {
        /// <summary>
        /// Collects components of type T on objects active in the hierarchy, in EngineHost.Objects
        /// order. Index-based asserts therefore rely on that order matching the on-screen order.
        /// </summary>
        static T[] Shown<T>() => EngineHost.Objects.Where(g => g.activeInHierarchy).SelectMany(EngineHost.Components).OfType<T>().ToArray();

        /// <summary>
        /// Looks a card up by id across both albums and companies. First throws when no card has
        /// that id, so a wrong id fails the test there.
        /// </summary>
        static Card Card(int id) => AllAlbumsScript.albums.Albums.Concat(AllAlbumsScript.albums.Companies).SelectMany(a => a.Cards).First(c => c.CardID == id);



        /// <summary>
        /// Runs the command lines one after another on the same host.
        /// </summary>
        static void Run(Host host, params string[] lines)
        {
            foreach (string line in lines) host.Run(line);
        }

        /// <summary>
        /// Encodes the text as a 200 by 200 QR code and writes it as a PNG under the temp
        /// album-tests folder. A fresh id in the file name keeps repeated codes from clashing. The
        /// returned path is fed to the host's camera command.
        /// </summary>
        static string QrPng(string text)
        {
            var writer = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = { Width = 200, Height = 200 } };
            var data = writer.Write(text);
            string file = Path.Combine(Path.GetTempPath(), "album-tests", text + "-" + App.NewId() + ".png");
            using (SKImage image = SKImage.FromPixelCopy(new SKImageInfo(data.Width, data.Height, SKColorType.Bgra8888), data.Pixels))
                File.WriteAllBytes(file, image.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return file;
        }

        [Fact]
        public void AlbumListsOpenPagesThatBrowseAndGoBackAndTheSavedFileServesOffline()
        {
            string id = App.NewId(), folder = App.Folder();
            Host host = App.Start(id, folder: folder);
            // SG1001 belongs to the first series, and SG2001 and SG2002 to the second. So the
            // first tile counts 1, and the second, now complete, shows its prize instead of the
            // circle.
            foreach (string code in new[] { "SG1001", "SG2001", "SG2002" }) host.Enter(code);
            Run(host, "click MainPanelScript.OnClose", "click MainPanelScript.OpenMyAlbums");
            AlbumTeamItem[] tiles = Shown<AlbumTeamItem>();
            Assert.Equal(2, tiles.Length);
            Assert.Equal("1", tiles[0].numText.text);
            Assert.True(tiles[1].prize.activeSelf && !tiles[1].circle.activeSelf);

            host.Run("click AlbumTeamItem[0].OnItemClick");
            Texture2D logo = host.Get<AlbumsManager>().teamImage.sprite.texture;
            AlbumCardItem[] cards = Shown<AlbumCardItem>();
            // The first series has three cards and only the first was entered. It hides its label
            // and number, while the two missing cards show their numbers 2 and 3 and the blue
            // tint.
            Assert.Equal(new[] { false, true, true }, cards.Select(c => c.text.gameObject.activeSelf));
            Assert.Equal(new[] { "2", "3" }, cards.Skip(1).Select(c => c.text.text));
            Assert.False(cards[0].numText.gameObject.activeInHierarchy);
            Assert.Equal(new Color(30 / 255f, 90 / 255f, 168 / 255f), cards[1].image.color);
            // With two series, going back from the first lands on the second. Going forward
            // returns to the first, and its logo texture is the very same object, not a reload.
            host.Run("click AlbumsManager.OnPrevAlbum");
            Assert.Equal("סדרת השוערים".CompleteReverse(), host.Get<AlbumsManager>().teamTitle.text);
            host.Run("click AlbumsManager.OnNextAlbum");
            Assert.Equal("סדרת כוכבי הליגה".CompleteReverse(), host.Get<AlbumsManager>().teamTitle.text);
            Assert.Same(logo, host.Get<AlbumsManager>().teamImage.sprite.texture);
            // Escape steps back one level: from the cards page to the two-tile list, then from the
            // list to the opening panel.
            host.Run("key Escape");
            Assert.False(host.Get<AlbumsManager>().cardsPanel.activeSelf);
            Assert.Equal(2, Shown<AlbumTeamItem>().Length);
            host.Run("key Escape");
            Assert.True(host.Get<MainPanelScript>().openingPanel.activeSelf);
            Assert.False(host.Get<AlbumsManager>().albumsPanel.activeSelf);

            // Toggle 1 narrows the list to one tile. Toggle 2 shows one gray tile whose single
            // card carries a company image.
            Run(host, "click MainPanelScript.OpenMyAlbums", "toggle AlbumsManager.albumsToggles[1] on");
            Assert.Single(Shown<AlbumTeamItem>());
            host.Run("toggle AlbumsManager.albumsToggles[2] on");
            Assert.Equal(Color.gray, Shown<AlbumTeamItem>().Single().image.color);
            host.Run("click AlbumTeamItem[0].OnItemClick");
            Assert.NotNull(Shown<AlbumCardItem>().Single().companyImage.sprite);

            // Restarting on the same folder and opening offline logs the two albums and an error.
            // No message is shown, and the first tile still counts 1, so the entered card survived
            // from the save file.
            host = App.Start(id, folder: folder);
            App.Offline(() => host.Run("click MainPanelScript.OpenMyAlbums"));
            Assert.True(App.Logged("albums count=2") && App.Logged("err="));
            Assert.Null(host.Message());
            Assert.Equal("1", Shown<AlbumTeamItem>()[0].numText.text);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void EnteredCardsFillTheAlbumAndCompleteIt()
        {
            string folder = App.Folder();
            Host host = App.Start(App.NewId(), folder: folder);
            AlbumsManager albums = host.Get<AlbumsManager>();
            // A code entered from the trivia page also marks the card and jumps to the albums
            // panel.
            Run(host, "click MainPanelScript.OpenTriviaPanels", "type AlbumsManager.codeInputTrivia SG2001", "click AlbumsManager.OnEnterCardTriviaPage");
            Assert.True(albums.albumsPanel.activeSelf && Card(201).Flag_Use_User);
            host.Enter("SG1001");
            Assert.True(albums.newCardPanel.activeSelf);
            Assert.StartsWith("קלף החלוץ!", albums.cardText.text);
            Assert.True(Card(101).Flag_Use_User);
            // The save file is written when the code is entered, before the card is sent to the
            // album. It is decrypted and parsed here to prove that.
            var saved = JsonConvert.DeserializeObject<AlbumsData>(Encryptor.Decrypt(File.ReadAllText(Path.Combine(folder, "data", "Albums.txt"))));
            Assert.True(saved.Albums[0].Cards[0].Flag_Use_User);
            Run(host, "click AlbumsManager.OnNewCardSendToAlbum");
            Assert.True(albums.cardsPanel.activeInHierarchy);
            // The cards page field and CodeSubmitScript are two more ways in. The third
            // league-star card completes that series, which plays the winner sound and shows the
            // completion message.
            Run(host, "type AlbumsManager.codeInput2 SG1002", "click AlbumsManager.OnEnterCard2");
            Assert.True(Card(102).Flag_Use_User);
            Run(host, "type CodeSubmitScript.codeInput SG1003", "click CodeSubmitScript.Submit");
            Assert.True(App.Logged("Sound GoalWinner"));
            Assert.Equal("השלמת את סדרת כוכבי הליגה!", host.Message());
            Run(host, "click MainPanelScript.OnClose");

            // A code already used and an unknown code each give their own message instead of a
            // card.
            host.Enter("SG1001");
            Assert.Equal("הקוד כבר הוזן", host.Message());
            Run(host, "click MainPanelScript.OnClose");
            host.Enter("NOPE99");
            Assert.Equal("הקוד אינו קיים", host.Message());
            Run(host, "click MainPanelScript.OnClose");
            // A company code closes the first company both for the series and for the user.
            // Sending it to the album opens the groups panel rather than the cards page.
            host.Enter("ACE301");
            Assert.True(AllAlbumsScript.albums.Companies[0].close && AllAlbumsScript.albums.Companies[0].closeUserCompany);
            Run(host, "click MainPanelScript.OnClose", "click AlbumsManager.OnNewCardSendToAlbum");
            Assert.True(albums.groupsPanel.activeInHierarchy);

            // The joker first refuses to be sent without a choice. After 12 is typed and applied
            // it marks card 202, which completes the goalkeepers series.
            host.Enter("JOKER1");
            Assert.True(albums.updateJokerRow.activeSelf);
            host.Run("click AlbumsManager.OnNewCardSendToAlbum");
            Assert.StartsWith("נא לבחור קלף", host.Message());
            Run(host, "click MainPanelScript.OnClose", "type AlbumsManager.codeInputUpdateJoker 12", "click AlbumsManager.OnUpdateCardJoker",
                "click AlbumsManager.OnNewCardSendToAlbum");
            Assert.True(Card(202).Flag_Use_User && albums.cardsPanel.activeInHierarchy);
            Assert.Equal("סדרת השוערים".CompleteReverse(), albums.teamTitle.text);
            Assert.Equal("השלמת את סדרת השוערים!", host.Message());

            Run(host, "click MainPanelScript.OnClose", "click TriviaToggleScript.ChampionTable true");
            Assert.Equal("100 נקודות".CompleteReverse(), host.Get<ChampionScript>().userPts.text);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void ScannedQrCodeEntersTheCardAndFromHomeOpensMyAlbums()
        {
            Host host = App.Start(App.NewId());
            AlbumsManager albums = host.Get<AlbumsManager>();
            // The scanned code goes through the same entry path as a typed one. The QR view
            // closes, and the albums panel opens on tab 0 with the new card shown.
            Run(host, "camera " + QrPng("SG1001"), "click QRCtrl.OnStartCam");
            Assert.True(App.Logged("QR=SG1001"));
            Assert.False(host.Get<QRCtrl>().qrView.activeSelf);
            Assert.True(Card(101).Flag_Use_User && albums.newCardPanel.activeSelf);
            Assert.True(albums.albumsPanel.activeSelf && albums.currTab == 0);

            // Scanning from an open cards page keeps that page open after the card is added.
            Run(host, "click AlbumTeamItem[0].OnItemClick", "camera " + QrPng("SG1002"), "click QRCtrl.OnStartCam");
            Assert.True(Card(102).Flag_Use_User && albums.cardsPanel.activeInHierarchy);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void CardTextMarksItsWwwLinkWhichOpensOnClick()
        {
            Host host = App.Start(App.NewId());
            AlbumsManager albums = host.Get<AlbumsManager>();
            host.Enter("SG1001");
            Assert.Equal("www.sybetro.example/stars", host.Value("AlbumsManager.cardTextUrl"));
            // The URL found in the card text is kept in cardTextUrl and wrapped in TMP link,
            // underline and colour tags. The link text is reversed like the rest of the RTL text.
            Assert.EndsWith("באתר <link='link_1'><u><#0000ff>srats/elpmaxe.ortebys.www</u></color></link>", albums.cardText.text);
            host.Run("click AlbumsManager.OnCardTextClick");
            Assert.Contains("www.sybetro.example/stars", EngineHost.OpenedUrls);

            // A card text without a www link clears the stored URL and keeps its text plain.
            host.Enter("SG1002");
            Assert.Null(host.Value("AlbumsManager.cardTextUrl"));
            Assert.Equal("קלף הקשר!", albums.cardText.text);
        }

        [Fact]
        public void NoUpdateAnswerKeepsTheAlbumsHeld()
        {
            string folder = App.Folder();
            Host host = App.Start(App.NewId(), folder: folder);
            host.Run("click MainPanelScript.OpenMyAlbums");
            AlbumsData held = AllAlbumsScript.albums;
            string file = Path.Combine(folder, "data", "Albums.txt");
            // Emptying the save file and reopening gets a no update answer. The app keeps the very
            // same albums object, does not rewrite the file, and still lists two tiles.
            File.WriteAllText(file, "");
            host.Run("click MainPanelScript.OpenMyAlbums");
            Assert.True(App.Logged("\"Message\":\"no update\""));
            Assert.Same(held, AllAlbumsScript.albums);
            Assert.Equal("", File.ReadAllText(file));
            Assert.Equal(2, Shown<AlbumTeamItem>().Length);
        }
    }
}
