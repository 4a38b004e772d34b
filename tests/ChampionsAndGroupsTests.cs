/*
 * Exercises the competition, series-champion and group screens against the test server's stub.
 * Most tests start from a user holding card SG1001, open a panel through host commands, then read
 * the rows, names and prizes that the list helpers collect from the live scene. Dropdown changes
 * are made by setting the value and letting the host settle. Group tests restart the app on one
 * folder under different ids to play owner and friend. One test swaps the stub's seed lists and
 * puts them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChampionsAndGroupsTests
    {
        /// <summary>
        /// Stored in logical order; the shown message is compared against its RTL form.
        /// </summary>
        const string NetError = "אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.";

        /// <summary>
        /// One entry per child of the list, in child order. GetComponent gives null for a child
        /// without a ChampsItem.
        /// </summary>
        static ChampsItem[] Rows(GameObject list) => list.transform.Cast<Transform>().Select(t => t.GetComponent<ChampsItem>()).ToArray();

        /// <summary>
        /// Row names are shown reversed for RTL, so CompleteReverse brings them back to the order
        /// used in the asserts.
        /// </summary>
        static string[] Names(GameObject list) => Rows(list).Select(r => r.nameText.text.CompleteReverse()).ToArray();

        static string[] Prizes(Host host) =>
            host.Get<AlbumsManager>().bigPrizeList.transform.Cast<Transform>().Select(t => t.GetComponent<PrizeItem>().text.text).ToArray();

        /// <summary>A user with the 10 points of card SG1001, entered in my albums.</summary>
        static Host StartWithACard()
        {
            Host host = App.Start(App.NewId());
            host.Run("click MainPanelScript.OpenMyAlbums");
            host.Enter("SG1001");
            host.Run("click AlbumsManager.OnNewCardSendToAlbum");
            return host;
        }

        [Fact]
        public void CompetitionsListTheirLeadersAndPrizes()
        {
            Host host = StartWithACard();
            AlbumsManager albums = host.Get<AlbumsManager>();
            host.Run("click MainPanelScript.OpenChampsAlbums");
            Assert.Equal(new[] { "אלוף העונה", "אלוף החודש", "אלוף העונה הקודמת" },
                albums.dropDownContests.options.Select(o => o.text.CompleteReverse()));
            Assert.NotEmpty(Rows(albums.champsList));
            // The points text keeps its word reversed for display; the number 10 is the value of
            // card SG1001.
            Assert.Equal("תודוקנ 10", albums.pointsText.text);
            Assert.Equal("אלוף העונה", albums.dropDownTitle.text.CompleteReverse());

            // Setting the dropdown value fires its change handler. The title only follows once the
            // host has settled.
            albums.dropDownContests.value = 1;
            host.Settle();
            Assert.Equal("אלוף החודש", albums.dropDownTitle.text.CompleteReverse());
            Assert.False(albums.emptyListText.gameObject.activeSelf);
            host.Run("click AlbumsManager.ShowCompetitionPrizes");
            Assert.True(host.Get<PopPanelScript>().champsPrizesDynamic.activeSelf);
            Assert.Equal(new[] { "מקום ראשון" }, Prizes(host));
            host.Run("click AlbumsManager.ShowMoreCompetitions");
            Assert.True(App.Logged("Dropdown dropDownContests: "));

            // The third competition has no leaders, so the list is empty and the empty-list text
            // appears.
            albums.dropDownContests.value = 0;
            albums.dropDownContests.value = 2;
            host.Settle();
            Assert.Empty(Rows(albums.champsList));
            Assert.True(albums.emptyListText.gameObject.activeSelf);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void SeriesChampionsTheirPrizesAndAnAlbumsWinners()
        {
            Host host = StartWithACard();
            host.Run("click MainPanelScript.OpenOpeningPanel");
            host.Run("click MainPanelScript.OpenSuperChampsPanel true");
            DropdownAndList view = host.Get<ChampsPanel>().view;
            Assert.True(host.Get<MainPanelScript>().superChampsPanel.activeSelf);
            Assert.True(App.Sent("GetListSeries.aspx?Udid=" + host.Get<UserDataScript>().GetID()));
            Assert.Equal(new[] { "כוכבי הליגה", "שוערים" }, view.dropDownList.options.Select(o => o.text.CompleteReverse()));
            Assert.Equal("כוכבי הליגה", view.titleText.text.CompleteReverse());
            // At least one series row must show its closed image with the unclosed sprite.
            Assert.Contains(Rows(view.itemsList), r => r.closedImage.gameObject.activeSelf && r.closedImage.sprite?.name == "unclosed");
            host.Run("click AlbumsManager.ShowSuperChampsPrizes");
            Assert.Equal(new[] { "מקום ראשון", "מקום שני" }, Prizes(host));
            host.Run("click PopPanelScript.ClosePop");

            AlbumsManager albums = host.Get<AlbumsManager>();
            host.Run("click MainPanelScript.OpenPrizesAlbums");
            host.Run("click AlbumTeamItem.OnItemClick");
            host.Run("click AlbumsManager.ShowWinnersPop");
            Assert.True(host.Get<PopPanelScript>().competitionWinnersPop.activeSelf);
            Assert.Equal("סדרת כוכבי הליגה", albums.competitionName.text);
            Assert.NotEmpty(Rows(albums.seriesChampsPanel.view.itemsList));
            host.Run("click PopPanelScript.ClosePop");
            host.Run("click AlbumsManager.ShowBigPrizesPop");
            Assert.Equal(new[] { "מקום ראשון", "מקום שני" }, Prizes(host));
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void EmptyCompetitionAndSeriesListsLeaveTheirDropdownsEmpty()
        {
            Host host = App.Start(App.NewId());
            // The seed belongs to the stub server shared by all tests. The finally block restores
            // both lists even when a command throws, so later tests see the normal data.
            GameServerStub.Seed seed = GameServerStub.Store.S.Seed;
            (List<Album> albums, List<GameServerStub.Competition> competitions) = (seed.Albums, seed.Competitions);
            try
            {
                (seed.Albums, seed.Competitions) = (new List<Album>(), new List<GameServerStub.Competition>());
                host.Run("click MainPanelScript.OpenSuperChampsPanel true");
                host.Run("click MainPanelScript.OpenChampsAlbums");
            }
            finally
            {
                (seed.Albums, seed.Competitions) = (albums, competitions);
            }
            Assert.Empty(host.Get<ChampsPanel>().view.dropDownList.options);
            Assert.Empty(host.Get<AlbumsManager>().dropDownContests.options);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public async Task GroupsAreCreatedRenamedJoinedByInviteAndAMemberDeleted()
        {
            // A random eight-digit tail gives a phone no earlier run used. The friend is
            // registered with it first, so the owner can add that phone as a member.
            string owner = App.NewId(), friend = App.NewId(), phone = "05" + Random.Shared.Next(10000000, 99999999), folder = App.Folder();
            Host host = App.Start(owner, folder: folder);
            await new HttpClient().GetStringAsync("http://apps.example/UpdateUser.aspx?udid=" + friend + "&cellNumber=" + phone);
            host.Run("click MainPanelScript.OpenGroupsAlbums");
            GroupsManager groups = host.Get<GroupsManager>();
            host.Run("click GroupsManager.AddGroup");
            // An empty group name is refused with a message, and no request creates the group.
            Assert.Equal("נא להזין שם לקבוצה", host.Message());
            host.Run("click MainPanelScript.OnClose");
            // The owner's id doubles as a unique group name; the new group starts with one member
            // row, the owner.
            host.Run("type GroupsManager.groupNameInput " + owner);
            host.Run("click GroupsManager.AddGroup");
            Assert.Contains(owner, Names(groups.groupsList));
            Assert.Single(Rows(groups.membersList));
            host.Run("type GroupsManager.groupNameInput " + owner.ToUpper());
            host.Run("click GroupsManager.EditGroupName");
            Assert.Contains(owner.ToUpper(), Names(groups.groupsList));
            host.Run("type GroupsManager.phoneInput " + phone);
            host.Run("click GroupsManager.AddGroupUser");
            Assert.Equal(phone, Names(groups.membersList)[1]);
            // The same phone in +972 form must reach the server with the plus kept. Sent
            // URL-decodes the request, which turns a bare plus into a space, so the match holds
            // only if the app escapes it.
            host.Run("type GroupsManager.phoneInput +972" + phone.Substring(1));
            host.Run("click GroupsManager.AddGroupUser");
            Assert.True(App.Sent("&phone=+972" + phone.Substring(1)));
            host.Run("click MainPanelScript.OnClose");

            // Restarting as the friend on the same folder shows the invitation. Its text is put
            // back in logical order, and the last word is taken as the join token.
            host = App.Start(friend, folder: folder);
            Assert.Equal("הזמנה לקבוצה", host.Get<MainPanelScript>().messageTitle.text);
            string token = host.Message().RTL().Split(' ').Last();
            host.Run("click MainPanelScript.OnClose");
            host.Run("click MainPanelScript.OpenMyAlbums");
            host.Run("toggle AlbumsManager.albumsToggles[4] on");
            host.Run("type GroupsManager.tokenInput " + token);
            host.Run("click GroupsManager.JoinGroup");
            Assert.Equal(2, Rows(host.Get<GroupsManager>().membersList).Length);

            host = App.Start(owner, folder: folder);
            host.Run("click MainPanelScript.OpenGroupsAlbums");
            groups = host.Get<GroupsManager>();
            // Exactly one member row shows the trash sprite. Clicking it and settling removes that
            // member, leaving only the owner's row at 0 points.
            ChampsItem member = Rows(groups.membersList).Single(r => r.closedImage.sprite?.name == "trash");
            member.OnClosedImageClick();
            host.Settle();
            Assert.Equal(new[] { "0 נקודות" }, Rows(groups.membersList).Select(r => r.descText.text.CompleteReverse()));

            host.Run("click GroupsManager.ShowPrizes");
            Assert.Equal("פרסים לקבוצה המובילה", host.Get<PopPanelScript>().champsPrizesTMPText.text);
            Assert.Equal(new[] { "קבוצה ראשונה" }, Prizes(host));
            host.Run("click PopPanelScript.ClosePop");
            host.Run("click PopPanelScript.PopGroupsRules");
            Assert.True(host.Get<PopPanelScript>().groupsRulesPop.activeSelf);
            Assert.Equal("הקבוצה עם הכי הרבה נקודות זוכה", host.Get<PopPanelScript>().groupsRulesText.text);
            host.Run("click PopPanelScript.OnPopGroupsTakanonBtn");
            Assert.Contains("http://apps.sybetro.example/takanon.pdf", EngineHost.OpenedUrls);

            // A user who already owns a group cannot add a second one.
            host.Run("type GroupsManager.groupNameInput second");
            host.Run("click GroupsManager.AddGroup");
            Assert.Equal("כבר יש לך קבוצה", host.Message());
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void GroupCallsShowTheNetErrorWithoutAnAnswerAndTheServersMessageForAnError()
        {
            Host host = App.Start(App.NewId());
            host.Run("click MainPanelScript.OpenGroupsAlbums");
            host.Run("type GroupsManager.tokenInput NOSUCH");
            // Without any answer the network message is shown. A reachable server that rejects the
            // token has its own message shown instead, and the typed token is kept.
            App.Offline(() => host.Run("click GroupsManager.JoinGroup"));
            Assert.Equal(NetError.RTL(), host.Message());
            host.Run("click MainPanelScript.OnClose");
            host.Run("click GroupsManager.JoinGroup");
            Assert.Equal("קוד ההצטרפות אינו תקין", host.Message());
            Assert.Equal("NOSUCH", host.Get<GroupsManager>().tokenInput.text);
        }

        [Fact]
        public void AllGroupsKeepTheLastGroupsForAnErrorAnswerButNotWithoutAnAnswer()
        {
            Host host = App.Start(App.NewId());
            GroupsAPI api = host.Get<GroupsAPI>();
            // Starts the groups coroutine with an empty argument and settles the host so the
            // callback has run before the result is read.
            Groups Load()
            {
                Groups got = null;
                api.StartCoroutine(api.GetAllGroups("", g => got = g));
                host.Settle();
                return got;
            }
            // Before the groups panel has loaded anything, the error answer comes back with Error
            // set.
            Assert.True(Load().Error);
            host.Run("click MainPanelScript.OpenGroupsAlbums");
            // Once the panel has loaded groups, an error answer hands back the very same allGroups
            // object.
            Assert.Same(api.allGroups, Load());
            // With no answer at all, nothing is kept: the network message shows and the groups
            // list is empty.
            App.Offline(() => host.Run("click MainPanelScript.OpenGroupsAlbums"));
            Assert.Equal(NetError.RTL(), host.Message());
            Assert.Empty(Rows(host.Get<GroupsManager>().groupsList));
        }
    }
}
