// Stand-in for the game's server: its endpoints, each answered from the request and the server's state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace GameServerStub
{
    internal class Reply { public string Body; public bool Json; }

    internal class Query
    {
        readonly IQueryCollection q;
        public Query(IQueryCollection q) { this.q = q; }
        // Keys are case-insensitive; values come URL-decoded.
        public string this[string key] => q.TryGetValue(key, out var v) ? v.ToString() : "";
        public string T(string key) => this[key].Trim();
        public int Int(string key) => int.TryParse(T(key), out int n) ? n : 0;
    }

    internal static class Endpoints
    {
        static Store S => Store.S;
        static Seed Seed => Store.S.Seed;

        public static Reply Dispatch(string name, Query q)
        {
            switch (name)
            {
                // XML answers
                case "getshortuser": return XU(q, u => GetShortUser(q, u));
                case "getuser": return q.T("udid") == "" ? XErr(NoUdid) : GetUser(S.Find(q.T("udid")));
                case "updateuser": return XU(q, u => UpdateUser(q, u));
                case "updategamethriveid": return XU(q, u => { u.GameThriveId = q["gameThriveId"]; return X(); });
                case "getmessages": return XU(q, u => X(Messages(u)));
                case "getleaderboard": return q.T("udid") == "" ? XErr(NoUdid) : LeaderBoard(S.Find(q.T("udid")));
                case "getdailyleaderboard": return q.T("udid") == "" ? XErr(NoUdid) : DailyLeaderBoard(q, S.Find(q.T("udid")));
                case "getprizesofuser": return XU(q, u => X(new XElement("prizes", u.Prizes.Select(p => new XElement("prize",
                    new XElement("coupon", p.Coupon), new XElement("image", p.Image),
                    new XElement("description", p.Description), new XElement("used", p.Used))))));
                case "answertrivia": return XU(q, u => AnswerTrivia(q, u));
                // JSON answers
                case "updateage": return JU(q, u => UpdateAge(q, u));
                case "updateparent": return JU(q, u => UpdateParent(q, u));
                case "getuseralbum": return JU(q, u => UserAlbum(q, u));
                case "entercard_code": return JU(q, u => EnterCode(q, u));
                case "updatecardjoker": return JU(q, u => UpdateCardJoker(q, u));
                case "getallcompetition": return J(new { Error = false, List = Seed.Competitions.Select(c => new {
                    c.ID, closeS = false, c.Name, c.Date_Start, c.Date_End, c.Prizes }) });
                case "getcompetitionowners": return CompetitionOwners(q);
                case "getlistseries": return ListSeries(S.Find(q.T("udid")));
                case "getseriesowners": return SeriesOwners(q);
                case "getusergroups": return JU(q, UserGroups);
                case "getmygroup": return JU(q, u => GroupUsers(u, true));
                case "getusergroup": return JU(q, u => GroupUsers(u, false));
                case "addgroup": return JU(q, u => AddGroup(q, u));
                case "updategroup": return UpdateGroup(q);
                case "addgroupuser": return AddGroupUser(q);
                case "updategroupuser": return JU(q, u => JoinGroup(q, u));
                case "deletegroupuser": return DeleteGroupUser(q);
                case "getassuper": return J(new { Error = false, Message = (string)null, ListImagesAs = Seed.Aces });
                default: return null;
            }
        }

        // ---- answer helpers

        const string NoUdid = "חסר מזהה משתמש";

        static Reply X(params object[] content) =>
            new Reply { Body = new XElement("Response", new XElement("Error", false), content).ToString(SaveOptions.DisableFormatting) };

        static Reply XErr(string message) =>
            new Reply { Body = new XElement("Response", new XElement("Error", true), new XElement("Message", message)).ToString(SaveOptions.DisableFormatting) };

        static Reply J(object o) => new Reply { Body = JsonConvert.SerializeObject(o), Json = true };

        static Reply JErr(string message) => J(new { Error = true, Message = message });

        static Reply Ok() => J(new { Error = false, Message = "" });

        // Endpoints that need a udid (an unknown one gets a new, unregistered user).
        static Reply XU(Query q, Func<User, Reply> f) => q.T("udid") == "" ? XErr(NoUdid) : f(S.User(q.T("udid")));
        static Reply JU(Query q, Func<User, Reply> f) => q.T("udid") == "" ? JErr(NoUdid) : f(S.User(q.T("udid")));

        static bool Digits(string s, int min, int max) => s.Length >= min && s.Length <= max && s.All(char.IsAsciiDigit);

        static XElement Messages(User u)
        {
            var x = new XElement("messages", u.Messages.Select(m => new XElement("message",
                new XElement("title", m.Title), new XElement("content", m.Content), new XElement("image", m.Image ?? ""))));
            u.Messages.Clear();
            return x;
        }

        // ---- user

        static Reply GetShortUser(Query q, User u)
        {
            bool isNew = !u.Registered;
            if (isNew)
            {
                u.Registered = true;
                Msg w = Seed.Welcome;
                if (w != null)
                    u.Messages.Insert(0, new Msg { Title = w.Title, Content = w.Content, Image = w.Image });
            }
            u.Os = q["os"];
            u.Ver = q["ver"];
            return X(new XElement("StoreUrl", Seed.StoreUrl),
                new XElement("User", new XElement("New", isNew), new XElement("firstName", u.FirstName),
                    new XElement("lastName", u.LastName), new XElement("flgEnter", u.FlgEnter)),
                Messages(u),
                string.IsNullOrEmpty(Seed.VideoLink) ? null
                    : new XElement("YouTubes", new XElement("YouTube", new XElement("link", Seed.VideoLink))));
        }

        static Reply GetUser(User u)
        {
            bool isNew = u == null || !u.Registered;
            u ??= new User();
            return X(new XElement("User", new XElement("New", isNew),
                new XElement("firstName", u.FirstName), new XElement("lastName", u.LastName),
                new XElement("cellNumber", u.Cell), new XElement("address", u.Address),
                new XElement("houseNumber", u.HouseNumber), new XElement("city", u.City), new XElement("zip", u.Zip),
                new XElement("email", u.Email), new XElement("flgNewsLetter", u.NewsLetter)));
        }

        static Reply UpdateUser(Query q, User u)
        {
            string cell = q.T("cellNumber");
            if (!Digits(cell, 9, 10))
                return XErr("מספר הטלפון אינו תקין");
            u.FirstName = q["firstName"];
            u.LastName = q["lastName"];
            u.Cell = cell;
            u.Address = q["address"];
            u.City = q["city"];
            u.Zip = q["zip"];
            u.HouseNumber = q["houseNumber"];
            u.Email = q["email"];
            u.NewsLetter = q["flgNewsLetter"] == "true";
            if (q["gameThriveId"] != "")
                u.GameThriveId = q["gameThriveId"];
            return X();
        }

        static Reply UpdateAge(Query q, User u)
        {
            int age = q.Int("Age");
            if (age != 2)
                return JErr(age == 1 ? "נדרש אישור הורה" : "גיל לא תקין");
            u.Age = 2;
            u.FlgEnter = true;
            u.NewsLetter = q["flgNewsLetter"] == "true";
            return Ok();
        }

        static Reply UpdateParent(Query q, User u)
        {
            string phone = q.T("ParentPhone");
            if (!Digits(phone, 1, 15))
                return JErr("מספר הטלפון של ההורה אינו תקין");
            u.Age = q.Int("Age");
            u.ParentName = q["ParentnName"];
            u.ParentPhone = phone;
            // The stand-in parent approves at once.
            u.FlgEnter = true;
            S.Queue(u.Udid, "אישור בקרת הורים", "ההורה אישר את השימוש באפליקציה");
            return Ok();
        }

        // ---- boards and prizes

        static Reply LeaderBoard(User me)
        {
            var leaders = S.Users.Values.Where(u => u.Points > 0).OrderByDescending(u => u.Points)
                .Select(u => new XElement("leader", new XElement("firstName", u.FirstName),
                    new XElement("lastName", u.LastName), new XElement("points", u.Points)));
            return X(Promotion(), new XElement("User", new XElement("points", me?.Points ?? 0)),
                new XElement("leaders", leaders));
        }

        // The promotion runs until the seed's PromotionEnd; after it the boards say so.
        static XElement[] Promotion() => DateTime.Now < Seed.PromotionEnd
            ? new[] { new XElement("isActive", true) }
            : new[] { new XElement("isActive", false), new XElement("Message", "המבצע הסתיים") };

        static Reply DailyLeaderBoard(Query q, User me)
        {
            // The date comes as DateTime ticks.
            DateTime date = long.TryParse(q.T("date"), out long ticks) && ticks >= 0 && ticks <= DateTime.MaxValue.Ticks
                ? new DateTime(ticks) : DateTime.Today;
            string day = Store.Day(date);
            int DayPoints(User u) => u.Daily.TryGetValue(day, out int p) ? p : 0;
            var leaders = S.Users.Values.Where(u => DayPoints(u) > 0).OrderByDescending(DayPoints)
                .Select(u => new XElement("leader", new XElement("firstName", u.FirstName),
                    new XElement("lastName", u.LastName), new XElement("dailyPoints", DayPoints(u))));
            return X(Promotion(),
                new XElement("User", new XElement("points", me == null ? 0 : DayPoints(me)), new XElement("totalPoints", me?.Points ?? 0)),
                new XElement("leaders", leaders));
        }

        static Reply AnswerTrivia(Query q, User u)
        {
            CodeEntry code = FindCode(q.T("Code_Number"));
            Question question = code?.Type == "trivia" ? Seed.Questions.FirstOrDefault(x => x.ID == code.QuestionID) : null;
            if (question == null)
                return XErr("קוד הטריוויה אינו תקין");
            if (!u.Answered.Add(code.Code))
                return XErr("כבר ענית על שאלה זו");
            if (q.Int("Answer") != question.Right)
                return X(new XElement("points", 0));
            S.AddPoints(u, question.Points);
            Prize prize = Seed.TriviaPrizes.FirstOrDefault(p => question.PrizeID > 0 && p.PrizeID == question.PrizeID);
            if (prize == null)
                return X(new XElement("points", question.Points));
            var won = new UserPrize { Coupon = "SG" + (100000 + S.NextCoupon++), Image = prize.Pic_Big, Description = prize.Description };
            u.Prizes.Add(won);
            return X(new XElement("points", question.Points), new XElement("Prize",
                new XElement("prizeCode", won.Coupon), new XElement("prizeDescription", won.Description),
                new XElement("prizeID", prize.PrizeID), new XElement("prizeImageLink", won.Image)));
        }

        // ---- albums and codes

        static CodeEntry FindCode(string text) => Seed.Codes.FirstOrDefault(c => c.Code.Equals(text, StringComparison.OrdinalIgnoreCase));

        static Reply UserAlbum(Query q, User u)
        {
            string last = S.LastUpdate(u);
            if (q.T("LastUpdate") == last)
                return J(new { Error = false, Message = "no update", TimeDelay = Seed.TimeDelay, Albums = (object)null, Companies = (object)null, LastUpdate = last });
            return J(new { Error = false, Message = "", TimeDelay = Seed.TimeDelay,
                Albums = Seed.Albums.Select(a => S.UserAlbum(a, u)), Companies = Seed.Companies.Select(a => S.UserAlbum(a, u)), LastUpdate = last });
        }

        static Reply EnterCode(Query q, User u)
        {
            CodeEntry code = FindCode(q.T("Code_Number"));
            Card card = code == null ? null : S.AllCards.FirstOrDefault(c => c.CardID == code.CardID);
            Question x = code == null ? null : Seed.Questions.FirstOrDefault(t => t.ID == code.QuestionID);
            bool known = code != null && (code.Type == "joker" || (code.Type == "trivia" ? x != null : card != null));
            if (!known)
                return JErr("הקוד אינו קיים");
            if (!u.Codes.Add(code.Code))
                return JErr("הקוד כבר הוזן");
            if (code.Type == "trivia")
                return J(new { Error = false, Message = "", typeCard = 2, Card = (object)null, question = new {
                    x.question, x.answer1, x.answer2, x.answer3, x.answer4, x.backGroundS } });
            if (code.Type != "joker")
                return Own(u, card, code.Type == "company" ? 3 : 1);
            u.Jokers.Add(code.Code);
            Card joker = Store.Clone(Seed.Joker);
            joker.IsJoker = true;
            return J(new { Error = false, Message = "", closeSeriesID = false, CloseCompanyID = false, closeUser = false,
                closeUserCompany = false, Card = joker, typeCard = 1, question = (object)null });
        }

        // The user gets one more of the card; answers it with its albums' close flags.
        static Reply Own(User u, Card card, int typeCard)
        {
            u.Cards[card.CardID] = u.Owned(card.CardID) + 1;
            u.AlbumVersion++;
            S.AddPoints(u, card.Points_Gain);
            Album series = Seed.Albums.FirstOrDefault(a => card.SeriesID > 0 && a.SeriesID == card.SeriesID);
            Album company = Seed.Companies.FirstOrDefault(a => card.Company_As_ID > 0 && a.Company_As_ID == card.Company_As_ID);
            bool closeSeries = series != null && Store.Complete(series, u);
            bool closeCompany = company != null && Store.Complete(company, u);
            return J(new { Error = false, Message = "", closeSeriesID = closeSeries, CloseCompanyID = closeCompany,
                closeUser = closeSeries, closeUserCompany = closeCompany, Card = S.UserCard(card, u), typeCard, question = (object)null });
        }

        static Reply UpdateCardJoker(Query q, User u)
        {
            string code = q.T("Code_Number");
            if (!u.Jokers.Contains(code))
                return JErr("הג'וקר אינו שייך למשתמש");
            Card card = Seed.Albums.SelectMany(a => a.Cards).FirstOrDefault(c => c.numID == q.T("numID"));
            if (card == null)
                return JErr("קלף לא נמצא");
            u.Jokers.Remove(code);
            return Own(u, card, 1);
        }

        static string PrizePic(List<Prize> prizes, int rank) => prizes.FirstOrDefault(p => p.Prize_Rank == rank)?.Pic_Small;

        static string Date(string s, string fallback) =>
            DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) ? Store.Day(d) : fallback;

        // Points that the users gained within the competition's dates.
        static Reply CompetitionOwners(Query q)
        {
            Competition c = Seed.Competitions.FirstOrDefault(x => x.ID == q.Int("ID"));
            if (c == null)
                return JErr("התחרות אינה קיימת");
            string from = Date(c.Date_Start, "0001-01-01"), to = Date(c.Date_End, "9999-12-31");
            int Points(User u) => u.Daily.Where(d => string.CompareOrdinal(d.Key, from) >= 0 && string.CompareOrdinal(d.Key, to) <= 0).Sum(d => d.Value);
            var leaders = S.Users.Values.Where(u => Points(u) > 0).OrderByDescending(Points).Select((u, i) => new {
                UDID = u.Udid, firstName = u.FirstName, lastName = u.LastName, myPointsToday = Points(u),
                PrizePic_Small = PrizePic(c.Prizes, i + 1), closeS = false }).ToList();
            return J(new { Error = false, leaders, c.Prizes, Title = c.Name, Desc = c.Desc });
        }

        static Reply ListSeries(User u) =>
            J(new { Error = false, List = Seed.Albums.Where(a => a.SeriesID > 0).Select(a => new {
                ID = a.SeriesID, closeS = Store.Complete(a, u), a.Name,
                Date_Start = a.Date_Start.HasValue ? Store.Day(a.Date_Start.Value) : null,
                Date_End = a.Date_End.HasValue ? Store.Day(a.Date_End.Value) : null, a.Prizes }) });

        // Users who own cards of the series; myPointsToday carries how many of its cards they own.
        static Reply SeriesOwners(Query q)
        {
            Album a = Seed.Albums.FirstOrDefault(x => x.SeriesID > 0 && x.SeriesID == q.Int("ID"));
            if (a == null)
                return JErr("הסדרה אינה קיימת");
            int Count(User u) => a.Cards.Count(c => u.Owned(c.CardID) > 0);
            var leaders = S.Users.Values.Where(u => Count(u) > 0).OrderByDescending(Count).Select((u, i) => new {
                UDID = u.Udid, firstName = u.FirstName, lastName = u.LastName, myPointsToday = Count(u),
                PrizePic_Small = PrizePic(a.Prizes, i + 1), closeS = Count(u) == a.Cards.Count }).ToList();
            return J(new { Error = false, leaders, a.Prizes, Title = a.Name, Desc = a.Description });
        }

        // ---- groups

        static object GroupData(Group g) => new {
            GroupID = g.Id, GroupName = g.Name, g.Area, Udid = g.Owner,
            iconImg = "http://apps.sybetro.example/images/group_" + g.Id + ".png",
            countP = g.Members.Count(m => m.Status != "pending"), IsClose = false };

        static Reply UserGroups(User u)
        {
            Group mine = S.MyGroup(u.Udid);
            string Text(string k) => Seed.GroupTexts.TryGetValue(k, out string v) ? v : "";
            return J(new { Error = false, Message = "", groups = S.Groups.Select(GroupData), myGroup = mine == null ? null : GroupData(mine),
                FLAGJOIN = S.Joined(u.Udid) != null, FLAGOWNER = S.Owned(u.Udid) != null,
                NewGroup = Text("NewGroup"), TextJoin = Text("TextJoin"), textUsers = Text("textUsers"),
                textPrizes = Text("textPrizes"), RulesGame = Text("RulesGame"), TakanonUrl = Text("TakanonUrl"), prizes = Seed.GroupPrizes });
        }

        // The group that the user owns (owner view: members can be deleted) or joined.
        static Reply GroupUsers(User me, bool owned)
        {
            Group g = owned ? S.Owned(me.Udid) : S.Joined(me.Udid);
            if (g == null)
                return JErr(owned ? "אין לך קבוצה" : "לא הצטרפת לקבוצה");
            var users = g.Members.Select(m => {
                User u = S.Find(m.Udid);
                return new { GroupUserID = m.Id, Name = u == null || u.FullName == "" ? m.Phone : u.FullName, status = m.Status,
                    flgDel = owned && m.Status != "owner", iconImg = "", myPoints = u?.Points ?? 0 };
            });
            return J(new { Error = false, Message = "", myGroup = GroupData(g), Users = users });
        }

        static Reply AddGroup(Query q, User u)
        {
            string name = q.T("GroupName");
            if (name == "")
                return JErr("נא להזין שם לקבוצה");
            if (S.Owned(u.Udid) != null)
                return JErr("כבר יש לך קבוצה");
            var group = new Group { Id = S.NextGroupId++, Name = name, Area = q["area"], Owner = u.Udid };
            group.Members.Add(new Member { Id = S.NextMemberId++, Udid = u.Udid, Phone = u.Cell, Status = "owner" });
            S.Groups.Add(group);
            return J(new { Error = false, Message = "", GroupID = group.Id });
        }

        static Group OwnedGroup(Query q, out Reply error)
        {
            Group g = S.Groups.FirstOrDefault(x => x.Id == q.Int("GroupID"));
            error = g == null ? JErr("הקבוצה אינה קיימת") : g.Owner != q.T("udid") ? JErr("רק מנהל הקבוצה יכול לעשות זאת") : null;
            return error == null ? g : null;
        }

        static Reply UpdateGroup(Query q)
        {
            Group g = OwnedGroup(q, out Reply error);
            if (g == null)
                return error;
            if (q.T("GroupName") == "")
                return JErr("נא להזין שם לקבוצה");
            g.Name = q.T("GroupName");
            return Ok();
        }

        // Invites a phone number; the user with that cell number gets the join token as a message.
        static Reply AddGroupUser(Query q)
        {
            Group g = OwnedGroup(q, out Reply error);
            if (g == null)
                return error;
            string phone = q.T("phone");
            if (!Digits(phone, 9, 10))
                return JErr("מספר הטלפון אינו תקין");
            if (g.Members.Any(m => m.Phone == phone))
                return JErr("המספר כבר הוזמן לקבוצה");
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string token = new string(Enumerable.Range(0, 6).Select(_ => chars[S.Rnd.Next(chars.Length)]).ToArray());
            g.Members.Add(new Member { Id = S.NextMemberId++, Phone = phone, Token = token, Status = "pending" });
            foreach (User invited in S.Users.Values.Where(u => u.Cell == phone).ToList())
                S.Queue(invited.Udid, "הזמנה לקבוצה", "הוזמנת לקבוצה " + g.Name + ". קוד הצטרפות: " + token);
            return Ok();
        }

        static Reply JoinGroup(Query q, User u)
        {
            string token = q.T("token");
            Member m = S.Groups.SelectMany(g => g.Members).FirstOrDefault(x => x.Status == "pending" && token != "" && x.Token == token);
            if (m == null)
                return JErr("קוד ההצטרפות אינו תקין");
            if (S.MyGroup(u.Udid) != null)
                return JErr("כבר יש לך קבוצה");
            m.Udid = u.Udid;
            m.Status = "joined";
            return Ok();
        }

        static Reply DeleteGroupUser(Query q)
        {
            int id = q.Int("GroupUserID");
            Group g = S.Groups.FirstOrDefault(x => x.Members.Any(m => m.Id == id));
            Member member = g?.Members.First(m => m.Id == id);
            if (member == null)
                return JErr("החבר אינו קיים");
            if (member.Status == "owner")
                return JErr("לא ניתן להסיר את מנהל הקבוצה");
            g.Members.Remove(member);
            return Ok();
        }
    }
}
