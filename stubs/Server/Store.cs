// Stand-in for the game's server: its state, seeded from data.json and kept in a file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#pragma warning disable CS0649 // seed fields are set by the JSON reader

namespace GameServerStub
{
    // The albums, cards and prizes are the app's own classes (src/AllAlbumsScript.cs), so the answers carry its property names.
    // Seed-only shapes.
    internal class Msg { public string Title, Content, Image; }
    internal class CodeEntry { public string Code, Type; public int CardID, QuestionID; }
    internal class Question
    {
        public int ID, Right, Points, PrizeID;
        public string question, answer1, answer2, answer3, answer4, backGroundS;
    }
    internal class Competition
    {
        public int ID;
        public string Name, Desc, Date_Start, Date_End;
        public List<Prize> Prizes = new List<Prize>();
    }

    internal class Seed
    {
        public string StoreUrl, VideoLink;
        public int TimeDelay;
        public DateTime PromotionEnd;
        public Msg Welcome;
        public List<Album> Albums = new List<Album>(), Companies = new List<Album>();
        public Card Joker;
        public List<CodeEntry> Codes = new List<CodeEntry>();
        public List<Question> Questions = new List<Question>();
        public List<Prize> TriviaPrizes = new List<Prize>(), GroupPrizes = new List<Prize>();
        public List<Competition> Competitions = new List<Competition>();
        public JArray Aces = new JArray();
        public Dictionary<string, string> GroupTexts = new Dictionary<string, string>();
    }

    internal class UserPrize { public string Coupon, Image, Description, Used = "0001-01-01"; }

    internal class User
    {
        public string Udid, FirstName = "", LastName = "", Cell = "", Address = "", HouseNumber = "",
            City = "", Zip = "", Email = "", GameThriveId = "", Os = "", Ver = "", ParentName = "", ParentPhone = "";
        public bool Registered, FlgEnter, NewsLetter;
        public int Age, Points, AlbumVersion;
        public Dictionary<string, int> Daily = new Dictionary<string, int>();
        public Dictionary<int, int> Cards = new Dictionary<int, int>();
        public HashSet<string> Codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Answered = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> Jokers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public List<UserPrize> Prizes = new List<UserPrize>();
        public List<Msg> Messages = new List<Msg>();

        public string FullName => (FirstName + " " + LastName).Trim();
        public int Owned(int cardId) => Cards.TryGetValue(cardId, out int n) ? n : 0;
    }

    internal class Member { public int Id; public string Udid, Phone, Token, Status; }

    internal class Group
    {
        public int Id;
        public string Name, Area, Owner;
        public List<Member> Members = new List<Member>();
    }

    [JsonObject(MemberSerialization.OptIn)]
    internal class Store
    {
        public static readonly object Gate = new object();
        static Store instance;
        public static Store S { get { lock (Gate) return instance; } }

        public readonly Seed Seed;
        [JsonProperty] public readonly Dictionary<string, User> Users = new Dictionary<string, User>();
        [JsonProperty] public readonly List<Group> Groups = new List<Group>();
        [JsonProperty] public int NextGroupId = 1, NextMemberId = 1, NextCoupon = 1;
        public readonly Random Rnd = new Random();
        // Part of every LastUpdate, so an album cached under another state never matches.
        [JsonProperty] string stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff");
        // The state's file, and its text as last read or written.
        readonly string file;
        string saved;

        Store(string file)
        {
            Seed = JsonConvert.DeserializeObject<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            this.file = file;
            if (File.Exists(file))
                JsonConvert.PopulateObject(saved = File.ReadAllText(file), this);
        }

        /// <summary>Reads the state kept in the data folder; a new folder starts empty.</summary>
        public static void Open(string dataFolder)
        {
            lock (Gate)
                instance = new Store(Path.Combine(Path.GetFullPath(dataFolder), "server.json"));
        }

        /// <summary>Writes the state to its file when it has changed.</summary>
        public void Save()
        {
            string json = JsonConvert.SerializeObject(this);
            if (json != saved)
                File.WriteAllText(file, saved = json);
        }

        public User User(string udid)
        {
            if (!Users.TryGetValue(udid, out User u))
                Users[udid] = u = new User { Udid = udid };
            return u;
        }

        public User Find(string udid) => udid != null && Users.TryGetValue(udid, out User u) ? u : null;

        public void Queue(string udid, string title, string content, string image = "")
        {
            User(udid).Messages.Add(new Msg { Title = title, Content = content, Image = image });
        }

        public string LastUpdate(User u) => stamp + "." + u.Udid + "." + u.AlbumVersion;

        public static string Day(DateTime d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        public void AddPoints(User u, int points)
        {
            u.Points += points;
            string today = Day(DateTime.Today);
            u.Daily[today] = (u.Daily.TryGetValue(today, out int d) ? d : 0) + points;
        }

        public IEnumerable<Card> AllCards => Seed.Albums.Concat(Seed.Companies).SelectMany(a => a.Cards);

        public static bool Complete(Album a, User u) => u != null && a.Cards.Count > 0 && a.Cards.All(c => u.Owned(c.CardID) > 0);

        public static T Clone<T>(T o) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o));

        public Card UserCard(Card c, User u)
        {
            Card copy = Clone(c);
            copy.Count_Use_User = u == null ? 0 : u.Owned(c.CardID);
            copy.Flag_Use_User = copy.Count_Use_User > 0;
            return copy;
        }

        public Album UserAlbum(Album a, User u)
        {
            Album copy = Clone(a);
            copy.Cards = a.Cards.Select(c => UserCard(c, u)).ToList();
            copy.close = copy.closeUser = copy.closeUserCompany = Complete(a, u);
            return copy;
        }

        // The group that the user owns, else the one that they joined.
        public Group MyGroup(string udid) => Owned(udid) ?? Joined(udid);

        public Group Owned(string udid) => Groups.FirstOrDefault(g => g.Owner == udid);

        public Group Joined(string udid) =>
            Groups.FirstOrDefault(g => g.Owner != udid && g.Members.Any(m => m.Udid == udid && m.Status == "joined"));
    }
}
