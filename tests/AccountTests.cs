using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Reads the id file the app writes under the start folder. Its content is the id, an
        /// ampersand, then the confirmation flag as True or False.
        /// </summary>
        static string SavedId(string folder) => File.ReadAllText(Path.Combine(folder, "data", "LocalId.txt"));


        [Fact]
        public void OlderUserConfirmsWithTheTermsAndYoungerOneThroughTheParent()
        {
            // The folder is kept so the saved id file can be read after the app has written it.
            string folder = App.Folder(), id = App.NewId();
            Host host = App.Start(id, confirmed: false, folder: folder);
            MainPanelScript main = host.Get<MainPanelScript>();
            // Turning on the older-age toggle must leave the younger one off, so the two act as
            // exclusive choices.
            host.Run("toggle AgeConfirmPanel.ageMore on");
            Assert.False(host.Get<AgeConfirmPanel>().ageLess.isOn);
            // Without the terms toggle, sending is refused with a message and the panel stays
            // open.
            host.Run("click AgeConfirmPanel.OnSend");
            Assert.Equal("לא ניתן לעשות שימוש באפליקציה ללא אישור תנאי השימוש ומדיניות הפרטיות", host.Message());
            host.Run("click MainPanelScript.OnClose");
            host.Run("toggle AgeConfirmPanel.toggleTerms on");
            host.Run("click AgeConfirmPanel.OnSend");
            Assert.False(main.ageConfirmPanel.activeSelf);
            // An older user's confirmation is stored straight away, so the saved id ends in
            // "&True".
            Assert.Equal(id + "&True", SavedId(folder));

            // A fresh start with no age chosen shows the parent panel by default.
            host = App.Start(App.NewId(), confirmed: false);
            main = host.Get<MainPanelScript>();
            Assert.True(host.Get<AgeConfirmPanel>().lessPanel.activeSelf);
            host.Run("type AgeConfirmPanel.parentName דנה כהן");
            // With only the parent's name filled, sending is refused.
            host.Run("click AgeConfirmPanel.OnSend");
            Assert.Equal("אנא מלאו פרטי ההורה", host.Message());
            host.Run("click MainPanelScript.OnClose");
            // Once both parent fields are filled the request goes out, but the panel stays open
            // until the parent confirms.
            host.Run("type AgeConfirmPanel.parentPhone 0521234567");
            host.Run("click AgeConfirmPanel.OnSend");
            Assert.StartsWith("נשלחה הודעה לאישור ההורה", host.Message());
            host.Run("click MainPanelScript.OnClose");
            Assert.True(main.ageConfirmPanel.activeSelf);
            // A push that arrives while waiting shows the parent-confirmation title. The age panel
            // closes only after two closes.
            host.Run("push שלום");
            Assert.Equal("אישור בקרת הורים", main.messageTitle.text);
            host.Run("click MainPanelScript.OnClose");
            host.Run("click MainPanelScript.OnClose");
            Assert.False(main.ageConfirmPanel.activeSelf);
            // No engine errors may have been recorded at any point in the flow.
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void ProfileIsSavedFromBothFormsAndComesBackOnTheNextOpen()
        {
            Host host = App.Start(App.NewId());
            MainPanelScript main = host.Get<MainPanelScript>();
            UserDataScript user = host.Get<UserDataScript>();
            host.Run("click MainPanelScript.OpenUserDataPanel");
            Assert.True(main.userDataPanel.activeSelf);
            // Submitting the empty form is refused with a message.
            host.Run("click ProfileFieldsScript.Submit");
            Assert.Equal("נא למלא את כל השדות", host.Message());
            host.Run("click MainPanelScript.OnClose");
            // The values are in the same order as the fields compared below, so the two lists can
            // be matched position by position.
            string[] typed = { "דני", "Cohen", "0521234567", "הרצל 5", "12א", "תל אביב", "61000", "dani@mail.example" };
            host.Type("ProfileFieldsScript", "fName", typed[0], "lName", typed[1], "cellNo", typed[2], "street", typed[3], "houseNo", typed[4],
                "city", typed[5], "zip", typed[6], "email", typed[7]);
            host.Run("toggle ProfileFieldsScript.newsToggle on");
            host.Run("click ProfileFieldsScript.Submit");
            Assert.Equal("פרטיך נקלטו בהצלחה!", host.Message());
            // Only the fields listed here are checked in the sent request.
            Assert.True(App.Sent("firstName=דני&lastName=Cohen&cellNumber=0521234567&address=הרצל 5&city=תל אביב"));
            Assert.True(main.openingPanel.activeSelf);
            Assert.False(main.userDataPanel.activeSelf);
            host.Run("click MainPanelScript.OnClose");

            // Clearing the fields and the toggle on screen proves that reopening the panel reloads
            // them rather than keeping what is shown.
            user.firstName.text = user.email.text = "";
            host.Run("toggle UserDataScript.newsToggle off");
            host.Run("click MainPanelScript.OpenUserDataPanel");
            // Reloaded values come back passed through CompleteReverse, so each expected value
            // goes through it too.
            Assert.Equal(typed.Select(t => t.CompleteReverse()), new[] { user.firstName.text, user.lastName.text, user.cellNo.text,
                user.address.text, user.houseNo.text, user.city.text, user.zip.text, user.email.text });
            Assert.True(user.newsToggle.isOn);
            host.Run("type UserDataScript.city חיפה");
            // The second form saves with the argument false and still reports success. The changed
            // city is what comes back on the next open.
            host.Run("click UserDataScript.DataSubmitted false");
            Assert.Equal("פרטיך נקלטו בהצלחה!", host.Message());
            host.Run("click MainPanelScript.OnClose");
            host.Run("click MainPanelScript.OpenUserDataPanel");
            Assert.Equal("חיפה".CompleteReverse(), user.city.text);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void ChosenPictureIsReadAtTheNextStart()
        {
            string folder = App.Folder();
            Host host = App.Start(App.NewId(), folder: folder);
            // Choosing the picture hides the toggle's own image.
            host.Run("click PicToggleScript.Selected true");
            Assert.False(host.Get<PicToggleScript>().img.enabled);
            // This restart passes a folder but no id, so picture number 2 can only come from the
            // state saved in that folder.
            host = App.Start(folder: folder);
            Assert.Equal(2, host.Get<UserDataScript>().profilePicNum);
        }

        [Fact]
        public void PushFetchesTheMessagesOneAtATimeAndTheLastLinkOpens()
        {
            string id = App.NewId();
            Host host = App.Start(id);
            MainPanelScript main = host.Get<MainPanelScript>();
            string playerId = host.Get<UserDataScript>().gameThriveId;
            // A player id must exist at start, and it is reported to the server together with the
            // device id.
            Assert.False(string.IsNullOrEmpty(playerId));
            Assert.True(App.Sent("UpdateGameThriveId.aspx/?udid=" + id + "&gameThriveId=" + playerId));

            // The message queued on the server is shown first, before the push text itself.
            GameServer.QueueMessage(id, "ראשונה", "הודעה ראשונה");
            host.Run("push חדש באתר www.sybetro.example/news היום");
            Assert.Equal("ראשונה", main.messageTitle.text);
            host.Run("click MainPanelScript.OnClose");
            // The push text follows, passed through RTL. After closing it no message is left, so
            // messages are shown one at a time.
            Assert.Equal("חדש באתר www.sybetro.example/news היום".RTL(), host.Message());
            host.Run("click MainPanelScript.OnClose");
            Assert.Null(host.Message());
            host.Run("click InitialCommunicationScript.GoToLastLink");
            // The www link from the last push is opened with an http scheme added.
            Assert.Equal(new[] { "http://www.sybetro.example/news" }, EngineHost.OpenedUrls);
        }

        [Fact]
        public void MessageDialogCallsBackOnlyOnYesOrOkAndFatalQuits()
        {
            Host host = App.Start(App.NewId());
            MainPanelScript main = host.Get<MainPanelScript>();
            int calls = 0;
            // The callback counts its calls. It must fire only on a yes answer or on the ok
            // button.
            void Open(bool yesNo) => main.OpenMsg("שאלה", null, null, () => calls++, yesNo);
            Open(true);
            Assert.True(main.yesNoGo.activeSelf);
            Assert.False(main.okGO.activeSelf);
            // When no title is given, the dialog shows a default title.
            Assert.Equal("הודעה", main.messageTitle.text);
            host.Run("click MainPanelScript.OnYesNo false");
            Open(true);
            host.Run("click MainPanelScript.OnClose");
            // A no answer and a plain close both leave the count at zero.
            Assert.Equal(0, calls);
            Open(true);
            host.Run("click MainPanelScript.OnYesNo true");
            Open(false);
            Assert.True(main.okGO.activeSelf);
            host.Run("click MainPanelScript.OnClose");
            // One yes and one ok give exactly two calls, and no dialog is left open.
            Assert.Equal(2, calls);
            Assert.Null(host.Message());

            ErrorMsgScript error = host.Get<ErrorMsgScript>();
            // onError is already set at start, and closing the error view clears it.
            Assert.True(main.onError);
            host.Run("click ErrorMsgScript.OpenError x");
            Assert.True(error.errorLabel.activeSelf && error.errorBackground.activeSelf && error.okButton.activeSelf);
            host.Run("click ErrorMsgScript.CloseError");
            Assert.False(error.errorLabel.activeSelf || error.errorBackground.activeSelf || error.okButton.activeSelf);
            Assert.False(main.onError);

            main.OpenFatalErrMsg();
            Assert.StartsWith("שגיאת התחברות", host.Message());
            // A yes on the fatal dialog quits the application.
            host.Run("click MainPanelScript.OnYesNo true");
            Assert.True(EngineHost.QuitCalled);
        }

        [Fact]
        public void ServerErrorAnswersShowTheirMessageAndLeaveTheScreen()
        {
            string folder = App.Folder(), id = App.NewId();
            Host host = App.Start(id, confirmed: false, folder: folder);
            MainPanelScript main = host.Get<MainPanelScript>();
            host.Run("type AgeConfirmPanel.parentName דני");
            host.Run("type AgeConfirmPanel.parentPhone 052-123");
            host.Run("click AgeConfirmPanel.OnSend");
            // A malformed parent phone gets the server's own error text.
            Assert.Equal("מספר הטלפון של ההורה אינו תקין", host.Message());
            host.Run("click MainPanelScript.OnClose");
            // Updating the age while unconfirmed returns an error, keeps the panel open, and
            // leaves the saved flag False.
            host.Run("click AgeConfirmPanel.UpdateAge");
            Assert.Equal("נדרש אישור הורה", host.Message());
            host.Run("click MainPanelScript.OnClose");
            Assert.True(main.ageConfirmPanel.activeSelf);
            Assert.Equal(id + "&False", SavedId(folder));

            host.Run("click MainPanelScript.OpenUserDataPanel");
            host.Type("UserDataScript", "firstName", "דני", "lastName", "כהן", "cellNo", "12345", "address", "הרצל",
                "city", "חולון", "houseNo", "3");
            host.Run("click UserDataScript.DataSubmitted true");
            // With an invalid phone, the server's message is shown and the data panel stays open.
            Assert.Equal("מספר הטלפון אינו תקין", host.Message());
            Assert.True(main.userDataPanel.activeSelf);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void MissingOptionalUserNodesClearTheirFields()
        {
            Host host = App.Start(App.NewId());
            UserDataScript user = host.Get<UserDataScript>();
            user.houseNo.text = "7";
            user.email.text = "old@mail.example";
            user.newsToggle.isOn = true;
            XmlDocument doc = new XmlDocument();
            // The houseNo, email and news nodes are absent here, and zip is present but empty.
            doc.LoadXml("<Response><Error>false</Error><User><New>false</New><firstName>דני</firstName><lastName>כהן</lastName>" +
                "<cellNumber>0521234567</cellNumber><address>הרצל</address><city>חולון</city><zip></zip></User></Response>");
            user.DataFetched(doc);
            // Absent optional nodes clear their fields instead of keeping old values. The news
            // toggle keeps its previous state.
            Assert.Equal("", user.houseNo.text);
            Assert.Equal("", user.email.text);
            Assert.True(user.newsToggle.isOn);
            Assert.True(user.isRegistered());
            // The name is written to this file as first and last name joined by a space, then
            // reversed character by character.
            Assert.Equal("ןהכ ינד", File.ReadAllText(Path.Combine(Application.persistentDataPath, "LocalUsername.txt")).Trim());
        }
    }
}
