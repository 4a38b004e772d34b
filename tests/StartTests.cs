/*
 * Drives the app end to end through the App and Host harness, checking first-run registration, the
 * confirmed-user path and the server-error path. The first test starts the app twice on one data
 * folder, so the second start reads the local id file that the first start wrote. Host.Run clicks,
 * toggles and types by "Script.member" paths, and the static EngineHost records opened links,
 * errors and the quit call.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void NewUserIsRegisteredAndSeesTheAgePanelAndTheWelcomeAndTheNextStartKnowsThem()
        {
            // Both starts below share this folder, and the second start depends on the saved id
            // the first one writes here.
            string folder = App.Folder();
            Host host = App.Start(folder: folder, closeWelcome: false);
            MainPanelScript main = host.Get<MainPanelScript>();
            Assert.True(App.Logged("initialID=<Response><Error>false</Error>"));
            Assert.True(main.ageConfirmPanel.activeSelf);
            Assert.Equal("ברוכים הבאים", main.messageTitle.text);
            // The local id file should begin with the id and the unconfirmed flag, joined by an
            // ampersand.
            Assert.StartsWith("1000&False", File.ReadAllText(Path.Combine(folder, "data", "LocalId.txt")));
            // An unconfirmed user gets no video logged, unlike in ConfirmedUserGetsTheVideo.
            Assert.False(App.Logged("Movie"));
            // Order matters here: the welcome message is closed first, then the age panel's two
            // toggles are set and sent, then the user data form is filled and submitted.
            host.Run("click MainPanelScript.OnClose");
            host.Run("toggle AgeConfirmPanel.ageMore on");
            host.Run("toggle AgeConfirmPanel.toggleTerms on");
            host.Run("click AgeConfirmPanel.OnSend");
            host.Run("click MainPanelScript.OpenUserDataPanel");
            host.Type("UserDataScript", "firstName", "דנה", "lastName", "כהן", "cellNo", "0521234567", "address", "הרצל", "city", "חולון",
                "houseNo", "5");
            host.Run("click UserDataScript.DataSubmitted false");

            // Restarting as id 1000 on the same folder, the log should show the server treats the
            // user as not new, no message appears and the age panel stays closed.
            host = App.Start("1000", confirmed: false, folder: folder, closeWelcome: false);
            Assert.True(App.Logged("<New>false</New>"));
            Assert.Null(host.Message());
            Assert.False(host.Get<MainPanelScript>().ageConfirmPanel.activeSelf);
            // The stored first name comes back in reversed display form, so the expected value is
            // reversed too.
            Assert.Equal("דנה".CompleteReverse(), host.Get<UserDataScript>().firstName.text);
            host.Run("click MainPanelScript.GoToStore");
            // These are read from the static EngineHost, so they cover everything recorded across
            // both starts in this test.
            Assert.Equal(new[] { "http://apps.sybetro.example/store/" }, EngineHost.OpenedUrls);
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void ConfirmedUserGetsTheVideo()
        {
            App.Start(App.NewId(), confirmed: true);
            Assert.True(App.Logged("Movie http://apps.sybetro.example/video/intro.mp4"));
        }

        [Fact]
        public void ServerErrorEndsInTheFatalMessageWhoseClosingQuits()
        {
            // An empty id makes the server return an error, so the main panel goes fatal and shows
            // a message; closing that message calls quit.
            Host host = App.Start("", confirmed: false, closeWelcome: false);
            Assert.True(host.Get<MainPanelScript>().isFatal);
            Assert.NotNull(host.Message());
            host.Run("click MainPanelScript.OnClose");
            Assert.True(EngineHost.QuitCalled);
        }
    }
}
