/*
 * Drives the ace photo flow end to end against the test server: the ace picture list is loaded
 * once, a shirt is picked, the screen is grabbed, saved to the gallery and shared to Instagram,
 * Facebook and WhatsApp. A second test covers the Facebook feed button and the grab-and-upload
 * script. Each step is a host command followed by checks on panels, files, the shown message and
 * EngineHost's log. Both tests end by requiring that no engine error was recorded.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AceAndShareTests
    {
        [Fact]
        public async Task AcePhotoIsTakenSavedOnceAndShared()
        {
            string id = App.NewId(), folder = App.Folder();
            // The first start writes the saved id into a new folder. The server call then gives
            // that id a first and last name. The second start, on the same folder, is the host the
            // test drives, so the picture caption can show the registered name.
            App.Start(id, folder: folder);
            await new HttpClient().GetStringAsync(Host.ServerUrl + "/UpdateUser.aspx?cellNumber=0501234567&firstName=דנה&lastName=כהן&udid=" + id);
            Host host = App.Start(id, folder: folder);
            MainPanelScript main = host.Get<MainPanelScript>();
            AcePicManager ace = host.Get<AcePicManager>();
            // Offline, opening the ace panel shows the network message, compared in its RTL form.
            App.Offline(() => host.Run("click MainPanelScript.OpenAceSelectPanel"));
            Assert.Equal("אנא ודא שמכשירך מחובר לרשת האינטרנט ונסה שנית.".RTL(), host.Message());
            host.Run("click MainPanelScript.OnClose");
            host.Run("click MainPanelScript.OpenAceSelectPanel");
            // Opening the panel twice must fetch the list only once: it holds two items named 1
            // and 2, and exactly one log line starts with GetAceImages=.
            host.Run("click MainPanelScript.OpenAceSelectPanel");
            Assert.Equal(new[] { "1", "2" }, ace.aceImagesList.transform.Cast<Transform>().Select(t => t.name));
            Assert.Single(EngineHost.Log, l => l.StartsWith("GetAceImages="));

            // Picking the second button loads the matching shirt 2 images and switches on the
            // front camera.
            host.Run("click Button[1].onClick");
            Assert.True(main.acePicPanel.activeSelf && main.ARCam.activeSelf);
            Assert.True(App.Logged("shirt_2_big.png") && App.Logged("shirt_2_logo.png") && ace.largeShirt.overrideSprite && ace.teamLogo.overrideSprite);
            Assert.Equal("front", ((WebCamTexture)host.Value("QRCtrl.cam")).name);
            Assert.Equal("דנה כהן".CompleteReverse(), main.acePicText.text);

            host.Run("click AcePicManager.GrabCommand");
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "SavedScreen.png")) && ace.img.gameObject.activeSelf && ace.img.sprite && main.acePicShareBar.activeSelf);
            host.Run("click AcePicManager.SaveToGallery");
            Assert.Equal("תמונתך נשמרה בגלריה", host.Message());
            // After the message is closed, saving the same grab again shows no message and adds no
            // second Gallery log line.
            host.Run("click MainPanelScript.OnClose");
            host.Run("click AcePicManager.SaveToGallery");
            Assert.Null(host.Message());
            Assert.Single(EngineHost.Log, l => l == "Gallery");

            host.Run("click AcePicManager.InstagramShare");
            Assert.True(App.Logged("Instagram 1080x1672"));
            host.Run("click AcePicManager.FBShare");
            Assert.True(App.Logged("FB.API POST me/photos"));
            Assert.Equal("תמונתך הועלתה לפייסבוק", host.Message());
            host.Run("click WhatsAppShare.ShareImageOnWhatsApp");
            Assert.True(App.Logged("WhatsApp shared SavedScreen.png"));
            Assert.Empty(EngineHost.Errors);
        }

        [Fact]
        public void FacebookFeedAndScreenGrabUpload()
        {
            Host host = App.Start(App.NewId());
            host.Run("click FacebookButtonScript.Share");
            Assert.True(App.Logged("Knew it!") && App.Logged("FB.Feed https://www.facebook.com/melrifen"));

            ExampleClass example = host.Get<ExampleClass>();
            example.grab = true;
            host.Settle();
            // This grab is written to Application.dataPath, while the ace grab above goes to
            // persistentDataPath.
            Assert.True(File.Exists(Path.Combine(Application.dataPath, "SavedScreen.png")) && example.img.gameObject.activeSelf && example.img.sprite);
            Assert.True(App.Logged("FB.API POST me/photos"));
            Assert.Empty(EngineHost.Errors);
        }
    }
}
