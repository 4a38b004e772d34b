/*
 * Drives the album screen: its tabs (own series albums, prize albums, company albums,
 * competitions, groups), the icon grid of albums, the card grid of one album, entering a card
 * code, and the prize and leaderboard popups. Each tab opener resets the panels through
 * SetAlbumsTab and starts a coroutine that first awaits AllAlbumsScript.GetAlbums, then fills a
 * grid one item at a time, loading each sprite before it creates the prefab. A fill compares the
 * list or album it was started with against the shared currAlbumsList or currAlbum fields, and it
 * stops once another opener has replaced them. Entering a code runs EnterCard, then the new-card
 * panel, then OnNewCardSendToAlbum, which may send the joker choice and then opens the card's
 * album. newCardData, newCardAlbum, currCode, currNumID and cardIdx carry state between these
 * steps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QRCode;
using TMPro;


public class AlbumsManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake to the instance that woke last; other scripts reach this manager through it.
	/// </summary>
	public static AlbumsManager instance;
	public GameObject albumsPanel;
	public InputField codeInput;
	public InputField codeInput2;
	public InputField codeInputTrivia;
	public InputField codeInputUpdateJoker;
	public Text listTitle;

	public ToggleGroup albumsToggle;
	public List<Toggle> albumsToggles;

	public GameObject centerSupergolLogo;

	// teams
	public GridLayoutGroup teamsGrid;
	public GameObject teamItemPrefab;

	public GameObject cardItemPrefab;

	public GameObject champItemPrefab;

	// cards
	public GameObject cardsPanel;
	public ScrollRect cardsScroll;
	public GridLayoutGroup cardsGrid;
	public Image titleBg;
	public Image teamImage;
	public Text teamTitle;
	public GameObject btnWinners;
	public GameObject btnPrize;

	/// <summary>
	/// The list the icon grid was last filled from. FillAlbums compares against it to notice
	/// navigation, and next/previous album cycling walks it.
	/// </summary>
	List<Album> currAlbumsList;
	/// <summary>
	/// The album shown in the card grid; FillAlbum stops once this no longer matches its own album.
	/// </summary>
	Album currAlbum;
	/// <summary>
	/// Album of the last entered card, set by EnterCardUpdateData or through ref by
	/// FindCardByNumID; OnNewCardSendToAlbumCo does nothing while it is null.
	/// </summary>
	Album newCardAlbum;

	public GameObject bigPrizeList;
	public GameObject bigPrizePrefab;

	public GameObject winnersList;
	public GameObject winnersPrefab;

	public TextMeshProUGUI competitionName;

	/// <summary>
	/// Position of the new card within its album, used once by FillAlbum to scroll to it; -1 means
	/// no scroll.
	/// </summary>
	int cardIdx = -1;

	/// <summary>
	/// 0 my albums, 1 prizes, 2 company albums, 3 competitions, 4 groups; -1 until a tab has been
	/// opened, which InitIfNeeded checks.
	/// </summary>
	public int currTab { get; set; }

	// contests
	public GameObject champsPanel;
	public Dropdown dropDownContests;
	public Text pointsText;
	public Text emptyListText;
	public Text dropDownTitle;

	public GameObject champsList;
	LeadersData currLeaderData;
	/// <summary>
	/// The running GetLeaders coroutine, kept so that a new dropdown choice can stop it.
	/// </summary>
	Coroutine leadersCo;

	// groups
	public GameObject groupsPanel;

	// new card panel
	public GameObject newCardPanel;
	public Image cardImage;
	public TextMeshProUGUI cardText;
	public GameObject updateJokerRow;
	public Text showSaveButtonText;
	/// <summary>
	/// Code last passed to EnterCard, sent again with the picked numID when a joker is saved.
	/// </summary>
	string currCode;
	/// <summary>
	/// numID of the entered card or of the card previewed for a joker; while a joker has none,
	/// OnNewCardSendToAlbum refuses to save.
	/// </summary>
	string currNumID;
	/// <summary>
	/// Text from the first "www" up to the next space, opened by OnCardTextClick; null when the
	/// message has no "www".
	/// </summary>
	string cardTextUrl;
	NewCardData newCardData;

	// super card panel
	public ChampsPanel superChampsPanel;

	// series card panel
	public ChampsPanel seriesChampsPanel;

	/// <summary>
	/// When true, FillAlbum loads the picture of every card, not only of cards the user owns.
	/// </summary>
	bool openAllCards = false;

	void Awake() {
		// -1 makes InitIfNeeded open the own-albums tab on first use.
		currTab = -1;

		instance = this;
	}
		
	public void ShowAlbums(bool val) {
		albumsPanel.SetActive(val);
		Debug.Log("currtab="+currTab);
		string title= "אלבום";
		// Tabs 1 and 2 get their own titles; every other tab value gets the default one.
		if (currTab==1)
			title = "פרסים וסדרות";
		else if (currTab==2) {
			title = "תחרויות";
		}
		SetTopTitle(ReverseStr.CompleteReverse(title));
	}

	public void InitIfNeeded() {
		if (currTab == -1) {
			OpenMyAlbums();
		}
	}

	// return true if we stay in home panel, false if we stay here
	public bool GoBack() {
		// From a card grid, tabs 0 to 2 reopen their icon grid, which refetches and refills it;
		// other tabs only hide the card panel.
		if (cardsPanel.activeInHierarchy) {
			if (currTab == 0)
				OpenMyAlbums();
			else if (currTab == 1)
				OpenPrizesAlbums();
			else if (currTab == 2)
				OpenAceAlbums();
			cardsPanel.SetActive(false);
			return false;
		} else {
			// Leaving the screen clears the icon grid, so the next opening builds it again.
			ShowAlbums(false);
			ClearChildren(teamsGrid.gameObject);
			return true;
		}
	}

	public void OnOpenMyAlbums(Toggle t) {
		// Acts only for the toggle switched on, so the toggle switched off in the same group does
		// not reopen its tab.
		if (t.isOn)
			OpenMyAlbums();
	}

	public void OnOpenPrizesAlbums(Toggle t) {
		if (t.isOn)
			OpenPrizesAlbums();
	}

	public void OnOpenAceAlbums(Toggle t) {
		if (t.isOn)
			OpenAceAlbums();
	}
		
	public void OnOpenChampsAlbums(Toggle t) {
		if (t.isOn)
			OpenChampsAlbums();
	}

	public void OnOpenGroups(Toggle t) {
		if (t.isOn)
			OpenGroups();
	}

	public void OpenMyAlbums() {
		Debug.Log("OpenMyAlbums");
		SetAlbumsTab(0);
		listTitle.text = ReverseStr.CompleteReverse("האלבום שלי");
		SetTopTitle(ReverseStr.CompleteReverse("אלבום"));
		// Earlier fills are not stopped here; each ends on its own once FillAlbums sees that
		// currAlbumsList was replaced.
		StartCoroutine(InitMyAlbums());
	}

	public void OpenPrizesAlbums() {
		Debug.Log("OpenPrizesAlbums");
		SetAlbumsTab(1);
		listTitle.text = ReverseStr.CompleteReverse("פרסים וסדרות");
		SetTopTitle(ReverseStr.CompleteReverse("פרסים וסדרות"));
		StartCoroutine(InitPrizesAlbums());
	}

	public void OpenAceAlbums() {
		Debug.Log("OpenAceAlbums");
		SetAlbumsTab(2);
		listTitle.text = ReverseStr.CompleteReverse("אסים");
		SetTopTitle(ReverseStr.CompleteReverse("אלבום"));
		StartCoroutine(InitAceAlbums());
	}

	public void OpenChampsAlbums() {
		Debug.Log("OpenChampsAlbums");
		SetAlbumsTab(3);
		SetTopTitle(ReverseStr.CompleteReverse("תחרויות"));
		champsPanel.SetActive(true);
		centerSupergolLogo.SetActive(false);
		// Stops every coroutine of this component, including grid fills and leader loading, before
		// the competitions list is built.
		StopAllCoroutines();
		StartCoroutine(InitChampsPanel());
	}

	public void OpenGroups() {
		Debug.Log("OpenGroups");
		SetAlbumsTab(4);
		SetTopTitle(ReverseStr.CompleteReverse("קבוצות"));
		groupsPanel.SetActive(true);
		centerSupergolLogo.SetActive(false);
		StopAllCoroutines();
		GroupsManager.instance.Init();
	}

	/// <summary>
	/// Every opener starts from the same state: card, competitions and groups panels hidden and the
	/// center logo shown. Each opener then shows its own panel.
	/// </summary>
	void SetAlbumsTab(int idx) {
		cardsPanel.SetActive(false);
		champsPanel.SetActive(false);
		groupsPanel.SetActive(false);
		centerSupergolLogo.SetActive(true);
		currTab = idx;
		Toggle toggle = albumsToggles[idx];
		if (toggle == null)
			return;
	}

	void SetTopTitle(string str) {
		MainPanelScript.instance.topTitle.text = str;
	}

	public void OnUpdateCardJoker() {
		UpdateCardJoker(codeInputUpdateJoker.text);
	}

	public void OnEnterCard() {
		StartCoroutine(EnterCard(codeInput.text));
	}

	public void OnEnterCard2() {
		StartCoroutine(EnterCard(codeInput2.text));
	}

	public void OnEnterCardTriviaPage() {
		StartCoroutine(EnterCard(codeInputTrivia.text));
	}

	public void QrScanFinished(string str) {
		Debug.Log("QrScanFinished="+str);
		StartCoroutine(EnterCard(str));
	}

	public void QrScanFinishedFromHomePanel(string str) {
		Debug.Log("QrScanFinished="+str);
		StartCoroutine(EnterCard(str));
		MainPanelScript.instance.OpenMyAlbums();
	}

	/// <summary>
	/// Refreshes the albums first, so EnterCardUpdateData can find the card's albums, then sends
	/// the code and branches on the reply. A null reply is a network error, and Error shows the
	/// server message. typeCard 2 hands the code and question to trivia; any other type shows the
	/// new-card panel. A joker only shows the panel; its album data changes after the user previews
	/// a numID and saves.
	/// </summary>
	public IEnumerator EnterCard(string code) {
		string udid = UserDataScript.instance.GetID();
		newCardData = null;
		yield return StartCoroutine(AllAlbumsScript.instance.GetAlbums());
		yield return StartCoroutine(AllAlbumsScript.instance.EnterCard(udid, code, (val) =>
		{
			newCardData = val;
		} ));
		// Cleared before branching, so a joker reply starts with no previewed card and cannot be
		// saved until one is picked.
		newCardAlbum = null;
		currNumID = null;
		codeInput.text = codeInput2.text = string.Empty;
		currCode = code;
		if (newCardData == null) {
			ShowNetError();
		} else if (newCardData.Error) {
			ShowErrorMsg(newCardData.Message);
		} else if (newCardData.typeCard == 2) {
			// trivia!
			MainPanelScript.instance.OpenTriviaPanels();
			MainPanelScript.instance.OpenTriviaPanel();
			TriviaScript.instance.Activate2017(code, newCardData.question);
		} else {
			SoundScript.instance.PlayClip("CardScan");
			// A scan from the trivia screen switches back to the albums screen before the panel
			// appears.
			if (MainPanelScript.instance.triviaPanels.activeSelf)
				MainPanelScript.instance.OpenMyAlbums();

			Card newCard = newCardData.Card;

			// Also sets cardTextUrl for the tap handler.
			string message = FindAndMarkUrl(newCard.Messagetxt);

			if (newCardData.Card.IsJoker) {
				// show joker panel, no button, and allow numid selection
				Debug.Log("JOKER!");
				cardText.text = message;
				updateJokerRow.SetActive(true);
				showSaveButtonText.text = ReverseStr.CompleteReverse("שמור באלבום שלי");
				newCardPanel.SetActive(true);
				StartCoroutine(ImageLoaderScript.instance.GetSprite(newCard.Card_Pic, (value) => {
					cardImage.sprite = value;
				}));
			} else {
				// show button for comapny card or non-joker
				if (newCardData.typeCard == 3) {
					showSaveButtonText.text = ReverseStr.CompleteReverse("הצג בקבוצה");
				} else {
					showSaveButtonText.text = ReverseStr.CompleteReverse("הצג באלבום");
				}
				cardText.text = message;
				updateJokerRow.SetActive(false);
				newCardPanel.SetActive(true);

				// wait one frame because since cardText value may change height of the new card panel
				yield return new WaitForEndOfFrame();
				StartCoroutine(ImageLoaderScript.instance.GetSprite(newCard.Card_Pic, (value) => {
					cardImage.sprite = value;
				}));

				// Non-joker cards are stored at once, which sets newCardAlbum and currNumID for
				// the save button.
				EnterCardUpdateData(newCardData);
			}
		}
	}

	// update data after new card, joker update, or save card
	void EnterCardUpdateData(NewCardData newCardData) {
		// Replaces the card entry, matched by CardID, in its series album and in its company
		// album. It copies the closed flags from the reply, saves all albums to file, and keeps
		// the series album, or else the company album, as the one to open. At least one album must
		// be found, and the card must be in each found album's list, since FindIndex gives -1
		// otherwise.
		Card newCard = newCardData.Card;
		currNumID = newCard.numID;

		Album album1 = AllAlbumsScript.albums.FindAlbum(newCard.SeriesID);
		Album album2 = AllAlbumsScript.albums.FindCompanyAlbum(newCard.Company_As_ID);
		if (album1 != null) {
			cardIdx = album1.Cards.FindIndex((c) => c.CardID == newCard.CardID);
			album1.Cards[cardIdx] = newCard;
			album1.close = newCardData.closeSeriesID;
			album1.closeUser = newCardData.closeUser;
		}
		if (album2 != null) {
			// Same precondition for the company album. When a card belongs to both albums, the
			// scroll target stays the series one, since the series album is shown.
			int companyIdx = album2.Cards.FindIndex((c) => c.CardID == newCard.CardID);
			album2.Cards[companyIdx] = newCard;
			if (album1 == null)
				cardIdx = companyIdx;
			album2.close = newCardData.CloseCompanyID;
			album2.closeUserCompany = newCardData.closeUserCompany;
		}
		if (album1 == null)
			album1 = album2;
		newCardAlbum = album1;
		Debug.Log("newCardAlbum="+album1.Description + " numID="+newCard.numID + " "+newCard.Name);
		AllAlbumsScript.instance.SaveAlbumsToFile();

		// if user closed album show popup
		bool closeUser = album1.SeriesID > 0 ? album1.closeUser : album1.closeUserCompany;
		if (closeUser == true) {
			SoundScript.instance.PlayClip("GoalWinner");
			MainPanelScript.instance.OpenMsg(album1.MessageClose);
		}
	}

	void UpdateCardJoker(string numID) {
		// Only previews the choice: it looks the card up locally, shows its picture and records
		// currNumID and, through ref, newCardAlbum. Nothing is sent until the save button runs
		// UpdateCardJokerFinal.
		Card newCard = AllAlbumsScript.albums.FindCardByNumID(numID, ref newCardAlbum);
		if (newCard == null) {
			ShowErrorMsg("קלף לא נמצא!");
		} else {
			StartCoroutine(ImageLoaderScript.instance.GetSprite(newCard.Card_Pic, (value) => {
				cardImage.sprite = value;
			}));
			currNumID = numID;
		}
	}

	IEnumerator UpdateCardJokerFinal() {
		string udid = UserDataScript.instance.GetID();
		NewCardData newCardData = null;
		// Sends the scanned code together with the previewed numID; a good reply is applied like a
		// freshly entered card.
		yield return StartCoroutine(AllAlbumsScript.instance.UpdateCardJoker(udid, currCode, currNumID, (val) =>
		{
			newCardData = val;
		} ));
		codeInputUpdateJoker.text = string.Empty;
		if (newCardData == null) {
			ShowNetError();
		} else if (newCardData.Error) {
			ShowErrorMsg(newCardData.Message);
		} else {
			// wait one frame because since cardText value may change height of the new card panel
			yield return new WaitForEndOfFrame();
			EnterCardUpdateData(newCardData);
		}
	}

	// in response to user click SHOW IN CARD, SAVE IN MY ALBUM after joker select or company card
	public void OnNewCardSendToAlbum() {
		if (newCardData.typeCard == 3) {
			// company album, now get it from group
			newCardPanel.SetActive(false);
			OpenGroups();
		}
		else if (updateJokerRow.activeSelf && String.IsNullOrEmpty(currNumID)) {
			// A joker with no previewed card yet gets a message, and the panel stays open.
			ShowErrorMsg("נא לבחור קלף וללחוץ על הצג קלף. לאחר הצגת הקלף יש ללחוץ על שמור באלבום.");
		} else {
			StartCoroutine(OnNewCardSendToAlbumCo());
		}
	}

	IEnumerator OnNewCardSendToAlbumCo() {
		// The joker choice is sent before the album opens, so the grid shows the updated card. The
		// competitions tab is swapped for tab 0, so GoBack then returns to an icon grid.
		newCardPanel.SetActive(false);
		if (newCardAlbum != null) {
			if (updateJokerRow.activeSelf) {
				yield return StartCoroutine(UpdateCardJokerFinal());
			}
			currNumID = null;
			// Contains compares references, so the list that holds newCardAlbum decides whether
			// next/previous cycles series or company albums.
			if (AllAlbumsScript.albums.Albums.Contains(newCardAlbum)) {
				currAlbumsList = AllAlbumsScript.albums.Albums.FindAll((a)=> {return a.Connect_Album == true && a.Active == true;});
			} else {
				currAlbumsList = AllAlbumsScript.albums.Companies.FindAll((a)=> {return a.Connect_Album == true && a.Active == true;});
			}
			if (currTab == 3)
				SetAlbumsTab(0);
			InitAlbum(newCardAlbum);
		}
	}

	string FindAndMarkUrl(string text) {
		// Keeps the word from "www" up to the next space, or to the end, as cardTextUrl, converts
		// the text with ReverseStr.RTL, then wraps the link in TextMeshPro link, underline and
		// color tags. The closing tags follow each "www"; the opening tags go at the space found
		// before the first "www", or at 0. Example: "www" starting at 6 gives idx2 9, and a space
		// at 6 in Utils.ReverseString of the first 9 characters puts the opening tags at 3.
		int idx = text.IndexOf("www");
		if (idx == -1) {
			cardTextUrl = null;
			return ReverseStr.RTL(text);
		} else {
			int idx2 = text.IndexOf(" ", idx);
			if (idx2 == -1)
				idx2 = text.Length;
			cardTextUrl = text.Substring(idx, idx2-idx);
			text = ReverseStr.RTL(text);
			idx2 = text.IndexOf("www") + 3;
			int cnt = Utils.ReverseString(text.Substring(0, idx2)).IndexOf(" ");
			if (cnt >= 0)
				idx = idx2 - cnt;
			else
				idx = 0;
			text = text.Replace("www", "www</u></color></link>");
			// Insert runs after Replace without shifting idx, because idx lies before the first
			// "www" and Replace only adds text after it.
			text = text.Insert(idx, "<link='link_1'><u><#0000ff>");
			return text;
		}
	}

	public void OnCardTextClick() {
		// Opens the string kept by FindAndMarkUrl as it is, with no scheme added.
		Application.OpenURL(cardTextUrl);
	}

	void ClearChildren(GameObject go) {
		Utils.DestroyChildren(go);
	}

	IEnumerator InitMyAlbums() {
		yield return StartCoroutine(AllAlbumsScript.instance.GetAlbums());
		AlbumsData albums = AllAlbumsScript.albums;
		// The grid is cleared and resized only when album data came back, so a failed fetch leaves
		// the old icons in place.
		if (albums != null && albums.Albums != null) {
			ClearChildren(teamsGrid.gameObject);
			teamsGrid.cellSize = new Vector2(180 , 180);
			teamsGrid.spacing = new Vector2(70 , 130);
			List<Album> Albums = albums.Albums.FindAll((a)=> {return a.Connect_Album == true && a.Active == true;});
			StartCoroutine(FillAlbums(Albums));
		}
	}

	IEnumerator InitPrizesAlbums() {
		yield return StartCoroutine(AllAlbumsScript.instance.GetAlbums());
		AlbumsData albums = AllAlbumsScript.albums;
		if (albums != null && albums.Albums != null) {
			ClearChildren(teamsGrid.gameObject);
			teamsGrid.cellSize = new Vector2(180 , 180);
			teamsGrid.spacing = new Vector2(70 , 130);
			// The prize tab lists active albums with at least one prize, whether connected or not.
			List<Album> Albums = albums.Albums.FindAll((a)=> {return a.Prizes.Count > 0 && a.Active == true;});
			StartCoroutine(FillAlbums(Albums));
		}
	}

	// initialize album icons
	IEnumerator InitAceAlbums() {
		yield return StartCoroutine(AllAlbumsScript.instance.GetAlbums());
		// Unlike the other two tabs, this clears the grid even when no album data came back.
		ClearChildren(teamsGrid.gameObject);
		AlbumsData albums = AllAlbumsScript.albums;
		if (albums != null && albums.Albums != null) {
			teamsGrid.cellSize = new Vector2(280 , 250);
			teamsGrid.spacing = new Vector2(70 , 100);
			List<Album> Companies = albums.Companies.FindAll((a) => { return a.Connect_Album == true && a.Active == true; });
			StartCoroutine(FillAlbums(Companies));
		}
	}

	IEnumerator FillAlbums(List<Album> Albums) {
		// Storing the list first makes any earlier fill stop at its next check. Icons follow list
		// order, each waiting for its sprite, and the count passed is the number of cards with
		// Flag_Use_User.
		currAlbumsList = Albums;
		// create the icon items
		for (int i = 0; i < Albums.Count; i++) {
			Album album = Albums[i];
			int userCards = album.Cards.FindAll((c)=> {return c.Flag_Use_User == true;}).Count;
			Sprite sprite = null;
			yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(album.Icon, (value)=> {
				sprite = value;
			}));
			GameObject item = Instantiate(teamItemPrefab);
			item.GetComponent<AlbumTeamItem>().InitTeam(album, userCards, sprite);

			// if you navigated away abort everything
			if (Albums != currAlbumsList)
				yield break;
			
			item.transform.SetParent(teamsGrid.transform);
			item.transform.localScale = Vector3.one;
		}
	}

	public void InitAlbum(Album album) {
		SetTopTitle(ReverseStr.CompleteReverse("אלבום הסדרה"));
		StartCoroutine(InitAlbumCo(album));
	} 

	IEnumerator InitAlbumCo(Album album) {
		// currAlbum is set before any wait, so an older FillAlbum stops at its next check. The
		// prize and winners buttons show only for albums with prizes.
		currAlbum = album;
		titleBg.color = Utils.hexToColor(album.Banner);
		teamTitle.text = ReverseStr.CompleteReverse(album.Description);
		teamTitle.color = Utils.hexToColor(album.BannerC);
		yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(album.Logo, (value)=> {
			teamImage.sprite = value;
		}));
	
		bool show = album.Prizes.Count > 0;
		btnWinners.SetActive(show);
		btnPrize.SetActive(show);
		cardsPanel.SetActive(true);
		yield return StartCoroutine(FillAlbum(album));
	}

	IEnumerator FillAlbum(Album album) {
		// set cards icons
		ClearChildren(cardsGrid.gameObject);

		// flgPazel albums use landscape cells with no spacing, a left padding of 90 and a count of
		// 0 per card; other albums use portrait cells and pass Count_Use_User.
		if (!album.flgPazel) {
			cardsGrid.cellSize = new Vector2(250, 365);
			cardsGrid.spacing = new Vector2(70, 100);
			cardsGrid.padding.left = 0;
		} else {
			cardsGrid.cellSize = new Vector2(365, 250);
			cardsGrid.spacing = new Vector2(0, 0);
			cardsGrid.padding.left = 90;
		}

		for (int i = 0; i < album.Cards.Count; i++) {

			// if you navigated away abort everything
			if (currAlbum != album)
				yield break;

			Card card = album.Cards[i];
			Sprite sprite = null;
			Sprite companySprite = null;
			// Owned cards show their picture. An unowned Is_As card shows the logo of its company
			// album, and any other unowned card gets null sprites.
			if (openAllCards || card.Flag_Use_User) {
				//This card is in my album, show it
				string imageUrl = card.Card_Pic;
				yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(imageUrl, (value)=> {
					sprite = value;
				}));
			} else if (card.Is_As) {
				//This card is NOT in my album, but it has a company
				Album companyAlbum = AllAlbumsScript.albums.FindCompanyAlbum(card.Company_As_ID);
				if (companyAlbum != null) {
					yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(companyAlbum.Logo, (value) =>
					{
						companySprite = value;
					}));
				}
			}
			GameObject item = Instantiate(cardItemPrefab);
			if (!album.flgPazel) {
				item.GetComponent<AlbumCardItem>().InitCard(sprite, card.numID.ToString(), Utils.hexToColor(album.Background), Utils.hexToColor(album.BackgroundC), companySprite, card.Count_Use_User);
			} else {
				item.GetComponent<AlbumCardItem>().InitCard(sprite, card.numID.ToString(), Utils.hexToColor(album.Background), Utils.hexToColor(album.BackgroundC), companySprite, 0);
			}

			// if you navigated away abort everything
			if (currAlbum != album)
				yield break;
			
			item.transform.SetParent(cardsGrid.transform);
			item.transform.localScale = Vector3.one;
		}

		if (cardIdx >= 0) {
			// in case click on search result link, scroll to new card...
			float relative = (float)(cardIdx/3) / Mathf.Max(1, currAlbum.Cards.Count/3);
			cardsScroll.verticalNormalizedPosition = 1 - relative;
		}
		// Reset, so later album openings do not scroll.
		cardIdx = -1;

	}

	public void OnNextAlbum() {
		int idx = currAlbumsList.IndexOf(currAlbum);
		// Wraps from the last album to the first; an album missing from the list gives IndexOf -1,
		// so this opens index 0.
		idx = (idx+1) % currAlbumsList.Count;
		StartCoroutine(InitAlbumCo(currAlbumsList[idx]));
	}

	public void OnPrevAlbum() {
		int idx = currAlbumsList.IndexOf(currAlbum);
		// Adding Count before % turns index 0 into the last index instead of -1.
		idx = (idx-1 + currAlbumsList.Count) % currAlbumsList.Count;
		StartCoroutine(InitAlbumCo(currAlbumsList[idx]));
	}

	public void ShowBigPrizesPop() {
		PopPanelScript.instance.PopChampsPrizesDynamic();
		StartCoroutine(FillBigPrizes(currAlbum.Prizes));
	}

	IEnumerator FillBigPrizes(List<Prize> prizes) {
		ClearChildren(bigPrizeList);
		// Keeps the first prize of each PrizeID, in the order first seen. Each row is added before
		// its picture loads and gets its content once the sprite arrives.
		List<Prize> uniquePrizes = prizes.GroupBy(p=>p.PrizeID).Select(g=>g.FirstOrDefault()).ToList();

		foreach (Prize p in uniquePrizes) {
			var newRowPanel = Instantiate(bigPrizePrefab);
			newRowPanel.transform.SetParent(bigPrizeList.transform);
			newRowPanel.transform.localScale = Vector3.one;
			Sprite sprite = null;
			yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(p.Pic_Big, (value) =>
			{
				sprite = value;
			}));
			newRowPanel.GetComponent<PrizeItem>().InitPrize(p, sprite, null);
		}
	}

	public void ShowWinnersPop() {
		StartCoroutine(InitSeriesChampsPanel());
	}

	IEnumerator InitChampsPanel() {
		// Rebuilds the dropdown from the competitions list, then loads the leaders of the first
		// entry.
		ClearChildren(champsList);
		emptyListText.gameObject.SetActive(false);
		CompetitionsData data = null;
		yield return StartCoroutine(AllAlbumsScript.instance.GetAllCompetition((val) =>
		{
			data = val;
		} ));
		if (data == null) {
			ShowNetError();
		} else
		{
			if (data.List == null)
				yield break;
			dropDownContests.options.Clear();
			foreach(Competition comp in data.List)
			{                   
				dropDownContests.options.Add(new Dropdown.OptionData() {text=ReverseStr.CompleteReverse(comp.Name)});
			}
			if (data.List.Count == 0)
				yield break;

			//avoid send double message
			if (dropDownContests.value != 0) {
				dropDownContests.value = 0;
			} else {
				OnDropDownClicked();
			}
		}
	}

	public void OnDropDownClicked() {
		Debug.Log("OnDropDownClicked=" + dropDownContests.value);
		// Indexes the list stored in AllAlbumsScript.instance.competitionsData, so the dropdown
		// order must match that list.
		Competition comp = AllAlbumsScript.instance.competitionsData.List[dropDownContests.value];
		// The earlier choice's load stops, so that its rows don't join this list.
		if (leadersCo != null)
			StopCoroutine(leadersCo);
		leadersCo = StartCoroutine(GetLeaders(comp));
	}

	public IEnumerator GetLeaders(Competition competition) {
		string udid =  UserDataScript.instance.GetID();
		LeadersData data = null;
		// Cleared before the request, so ShowCompetitionPrizes does nothing while the list loads.
		currLeaderData = null;
		ClearChildren(champsList);
		emptyListText.gameObject.SetActive(false);
		yield return StartCoroutine(AllAlbumsScript.instance.GetCompetitionLeaders(udid, competition.ID, (val) =>
		{
			data = val;
		} ));
		if (data == null) {
			ShowNetError();
		} else {
			currLeaderData = data;
			int myPoints = 0;
			// Points come from the current user's row, found by UDID, or are 0 if that row is
			// absent. Rows alternate white and light grey by index.
			Leader me = data.leaders.Find((item) => item.UDID == udid);
			if (me != null) {
				myPoints = me.myPointsToday;
			}
			pointsText.text = "תודוקנ" + ' ' + myPoints;
			dropDownTitle.text = ReverseStr.CompleteReverse(currLeaderData.Title);
			for (int i = 0; i < data.leaders.Count; ++i) {
				Leader leader = data.leaders[i];
				Color bgColor = i % 2 == 0 ? Color.white : new Color(0.9f, 0.9f, 0.9f);
				Sprite sprite = null;
				yield return StartCoroutine(ImageLoaderScript.instance.GetSprite(leader.PrizePic_Small, (value) =>
				{
					sprite = value;
				}));
				GameObject item = Instantiate(champItemPrefab);
				string name = leader.firstName + " " + leader.lastName;
				string desc = leader.myPointsToday + " נקודות";
				item.GetComponent<ChampsItem>().LoadChampion(name, desc, sprite, bgColor, -1);
				item.transform.SetParent(champsList.transform);
				item.transform.localScale = Vector3.one;
			}
			if (data.leaders.Count == 0) {
				emptyListText.gameObject.SetActive(true);
			}
		}
	}

	public void ShowCompetitionPrizes() {
		Debug.Log("ShowCompetitionPrizes");
		if (currLeaderData == null || currLeaderData.Prizes == null)
			return;
		Debug.Log("ShowCompetitionPrizes " + currLeaderData.Prizes.Count);
		PopPanelScript.instance.PopChampsPrizesDynamic();
		StartCoroutine(FillBigPrizes(currLeaderData.Prizes));
	}

	public void ShowMoreCompetitions() {
		PointerEventData pt = new PointerEventData(EventSystem.current);
		// Opens the dropdown by sending it a simulated pointer click.
		ExecuteEvents.Execute(dropDownContests.gameObject, pt, ExecuteEvents.pointerClickHandler);
	}

	// series page

	public IEnumerator InitSuperChampsPanel() {
		CompetitionsData data = null;
		yield return StartCoroutine(AllAlbumsScript.instance.GetSeriesList((val) =>
		{
			data = val;
		} ));
		// data stays null when the request fails and is passed on as is.
		superChampsPanel.Init(data);
	}

	IEnumerator InitSeriesChampsPanel() {
		PopPanelScript.instance.PopCompetitionWinners();
		// Leaders are fetched by the current album's SeriesID, and the popup title is then taken
		// from the loaded data.
		yield return StartCoroutine(seriesChampsPanel.GetLeaders(currAlbum.SeriesID));
		competitionName.text = ReverseStr.RTL(seriesChampsPanel.CurrLeadersData.Desc);
	}
		
	public void ShowSuperChampsPrizes() {
		PopPanelScript.instance.PopChampsPrizesDynamic();
		// The popup opens even without prize data and then stays empty.
		if (superChampsPanel.CurrLeadersData != null && superChampsPanel.CurrLeadersData.Prizes != null)
			StartCoroutine(FillBigPrizes(superChampsPanel.CurrLeadersData.Prizes));
	}

	public void ShowPrizes(List<Prize> prizes, string bottomText) {
		PopPanelScript.instance.PopChampsPrizesDynamic(bottomText);
		// Same as above: a null list opens an empty popup with the given bottom text.
		if (prizes != null)
			StartCoroutine(FillBigPrizes(prizes));
	}

	// error handling
	public void ShowNetError() {
		// Both error paths show MainPanelScript popups.
		MainPanelScript.instance.OpenNetError();
	}

	public void ShowErrorMsg(string str) {
		MainPanelScript.instance.OpenMsg(str);
	}
}
