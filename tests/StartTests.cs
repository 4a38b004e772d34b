using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void NewUserIsRegisteredAndSeesTheAgePanelAndTheWelcome()
        {
            string folder = App.Folder();
            Host host = App.Start(folder: folder, closeWelcome: false);
            MainPanelScript main = host.Get<MainPanelScript>();
            Assert.True(App.Logged("initialID=<Response><Error>false</Error>"));
            Assert.True(main.ageConfirmPanel.activeSelf);
            Assert.Equal("ברוכים הבאים", main.messageTitle.text);
            Assert.StartsWith("1000&False", File.ReadAllText(Path.Combine(folder, "data", "LocalId.txt")));
            Assert.False(App.Logged("Movie"));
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
            Host host = App.Start("", confirmed: false, closeWelcome: false);
            Assert.True(host.Get<MainPanelScript>().isFatal);
            Assert.NotNull(host.Message());
            host.Run("click MainPanelScript.OnClose");
            Assert.True(EngineHost.QuitCalled);
        }
    }
}
