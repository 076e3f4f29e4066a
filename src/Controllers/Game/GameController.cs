/*
 * Drives the merge game screen: CardGenerator draws random names, messages, profile lines and part
 * indices for a card, and GameController reacts to grid events by building cards, drawing them and
 * keeping the score. When the grid reports a spawn, a fresh card is generated and stored under the
 * tile index, and its sprites are loaded and pushed to both the tile and a new message entry. When
 * two tiles merge, Regen blends the two stored cards into the entry for the first index, the score
 * grows by two to the power of the merge level, and the tile is redrawn. Game over shows a panel
 * whose buttons either reset the board or post the score and then reset.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using MyEngine;
using SOLLAZO;
using SOLLAZO.Controllers.Ending;

namespace SOLLAZO.Controllers.Game
{
    /// <summary>
    /// Generates and recombines card stats; Initialize must run before Gen, Regen or GetProf,
    /// because those index the text lists it loads.
    /// </summary>
    public sealed class CardGenerator
    {
        /// <summary>
        /// Each constant is the exclusive upper bound of Random.Range, so BaseMax 19 yields base
        /// indices 0 to 18, and a part rolled from 1 never gets 0, e.g. EyeBrowTypes 5 yields 1 to
        /// 4.
        /// </summary>
        public const int BaseMax = 19;
        public const int EyeBrowTypes = 5;
        public const int EyeTypes = 7;
        public const int EyeMax = 7;
        public const int MouseTypes = 8;
        public const int HairMax = 11;
        public const int HairBackTypes = 5;
        public const int HairFrontTypes = 3;
        public const int HairTwinTypes = 5;
        public const int DressMax = 10;
        public const int RibbonMax = 14;
        public const int SocksTypes = 4;
        public const int HeadDressMax = 10;
        private List<string> names;
        private List<string> familynames;
        private List<string> messages;
        private List<string> profs;

        /// <summary>
        /// Loads four CSV text assets from Resources under Csv/ and keeps the value column of every
        /// row as a string, in file order.
        /// </summary>
        public void Initialize()
        {
            var reader = new CSVReader();

            var asset = Resources.Load<TextAsset>(Utility.Path.GetCsv("jk_name"));
            this.names = reader.Read(asset.text).ConvertAll(i => i["value"].ToString());
            asset = Resources.Load<TextAsset>(Utility.Path.GetCsv("jk_familyname"));
            this.familynames = reader.Read(asset.text).ConvertAll(i => i["value"].ToString());
            asset = Resources.Load<TextAsset>(Utility.Path.GetCsv("jk_message"));
            this.messages = reader.Read(asset.text).ConvertAll(i => i["value"].ToString());
            asset = Resources.Load<TextAsset>(Utility.Path.GetCsv("jk_prof"));
            this.profs = reader.Read(asset.text).ConvertAll(i => i["value"].ToString());
        }

        /// <summary>
        /// Each list must hold at least one entry, because Random.Range(0, 0) returns 0 and
        /// indexing an empty list throws. The two profile lines are drawn independently, so they
        /// can be the same line.
        /// </summary>
        public CardStats Gen()
        {
            var name = this.names[UnityEngine.Random.Range(0, this.names.Count)];
            var familyName = this.familynames[UnityEngine.Random.Range(0, this.familynames.Count)];
            var prof1 = this.GetProf();
            var prof2 = this.GetProf();
            var message = this.messages[UnityEngine.Random.Range(0, this.messages.Count)];
            var res = new CardStats();
            // Family name and given name are joined with no separator.
            res.Name = familyName + name;
            res.Message = message;
            res.Profs = new List<string>();
            res.Profs.Add(prof1);
            res.Profs.Add(prof2);
            // Integer Random.Range excludes its maximum, so HeadDressIndex spans -1 to 9,
            // HairFrontType 0 to 2 and MouseType 1 to 7.
            res.BaseIndex = UnityEngine.Random.Range(0, BaseMax);
            res.EyeBrowType = UnityEngine.Random.Range(1, EyeBrowTypes);
            res.EyeType = UnityEngine.Random.Range(1, EyeTypes);
            res.EyeIndex = UnityEngine.Random.Range(0, EyeMax);
            res.MouseType = UnityEngine.Random.Range(1, MouseTypes);
            res.HairIndex = UnityEngine.Random.Range(0, HairMax);
            res.HairBackType = UnityEngine.Random.Range(1, HairBackTypes);
            res.HairFrontType = UnityEngine.Random.Range(0, HairFrontTypes);
            res.HairTwinType = UnityEngine.Random.Range(0, HairTwinTypes);
            res.DressIndex = UnityEngine.Random.Range(0, DressMax);
            res.RibbonIndex = UnityEngine.Random.Range(0, RibbonMax);
            res.SocksType = UnityEngine.Random.Range(0, SocksTypes);
            res.HeadDressIndex = UnityEngine.Random.Range(-1, HeadDressMax);

            // 特殊な字君
            if (UnityEngine.Random.Range(0, 10) == 0)
            {
                // Range(0, 10) == 0 gives a one in ten chance; the base then becomes 901, 902 or
                // 903, and dress, ribbon and socks become -1, which GetSprites turns into paths
                // such as Parts/Dress/dress--20.
                res.BaseIndex = UnityEngine.Random.Range(901, 904);
                res.DressIndex = -1;
                res.RibbonIndex = -1;
                res.SocksType = -1;
            }

            return res;
        }

        /// <summary>
        /// Returns the changed copy of stats. Only the Profs list is shared with the caller's entry,
        /// so the caller stores the result.
        /// </summary>
        public CardStats Regen(CardStats stats, CardStats addStats, int power)
        {
            // The pool is the first card's lines followed by the second's, so two cards with two
            // lines each give four candidates; ordering by fresh Guids shuffles them and Take
            // keeps power of them, or all of them if fewer exist.
            stats.Profs.AddRange(addStats.Profs);
            stats.Profs = stats.Profs.OrderBy(i => Guid.NewGuid()).Take(power).ToList();

            // Base, eye index and hair index each come from either parent with even odds, since
            // Range(0, 2) yields 0 or 1; eyebrow, eye type, mouth type, name and message stay as
            // they were in stats.
            stats.BaseIndex = UnityEngine.Random.Range(0, 2) == 0 ? stats.BaseIndex : addStats.BaseIndex;
            stats.EyeIndex = UnityEngine.Random.Range(0, 2) == 0 ? stats.EyeIndex : addStats.EyeIndex;
            stats.HairIndex = UnityEngine.Random.Range(0, 2) == 0 ? stats.HairIndex : addStats.HairIndex;
            // Hair styles, dress, ribbon, socks and head dress are rolled fresh over the same
            // ranges as Gen instead of being inherited.
            stats.HairBackType = UnityEngine.Random.Range(1, HairBackTypes);
            stats.HairFrontType = UnityEngine.Random.Range(0, HairFrontTypes);
            stats.HairTwinType = UnityEngine.Random.Range(0, HairTwinTypes);
            stats.DressIndex = UnityEngine.Random.Range(0, DressMax);
            stats.RibbonIndex = UnityEngine.Random.Range(0, RibbonMax);
            stats.SocksType = UnityEngine.Random.Range(0, SocksTypes);
            stats.HeadDressIndex = UnityEngine.Random.Range(-1, HeadDressMax);

            // 特殊な字君
            if (stats.BaseIndex >= 901)
            {
                // A base of 901 or more can come from either parent, and it clears the dress,
                // ribbon and socks that were just rolled.
                stats.DressIndex = -1;
                stats.RibbonIndex = -1;
                stats.SocksType = -1;
            }

            return stats;
        }

        public string GetProf() => this.profs[UnityEngine.Random.Range(0, this.profs.Count)];

        /// <summary>
        /// Loads one sprite per part in a fixed order, and callers use the list position as the
        /// slot number for SetSprite, so reordering these lines changes which slot each part fills.
        /// Resources.Load gives null for a path with no asset, and that null goes into the list.
        /// </summary>
        public static List<Sprite> GetSprites(CardStats stats)
        {
            var res = new List<Sprite>();
            res.Add(Resources.Load<Sprite>(Utility.Path.GetHairTwin(stats.HairTwinType, stats.HairIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetHairBack(stats.HairBackType, stats.HairIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetBase(stats.BaseIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetEyeBrow(stats.EyeBrowType)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetEye(stats.EyeType, stats.EyeIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetMouse(stats.MouseType)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetHairBase(stats.HairIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetHairFront(stats.HairFrontType, stats.HairIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetDress(stats.DressIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetRibbon(stats.RibbonIndex)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetSocks(stats.SocksType)));
            res.Add(Resources.Load<Sprite>(Utility.Path.GetHeadDress(stats.HeadDressIndex)));

            return res;
        }
    }

    public sealed class GameController : Controller
    {
        public sealed class Context : ViewContext
        {
        }

        [SerializeField]
        private Text scoreText;
        [SerializeField]
        private GridManager gridManager;
        [SerializeField]
        private MessagePanel messagePanel;
        [SerializeField]
        private GameOverPanel gameOverPanel;
        [SerializeField]
        private RankingManager ranking;
        /// <summary>
        /// Card stats keyed by the tile index that the spawn and merge events report.
        /// </summary>
        private Dictionary<int, CardStats> statsList = new Dictionary<int, CardStats>();
        private const int bgmsCount = 17;
        /// <summary>
        /// Running total of merge points, shown in scoreText and set to 0 by Reset.
        /// </summary>
        private int score;
        private CardGenerator generator;

        /// <summary>
        /// Handlers are attached first, and the generator loads its lists before Play starts the
        /// grid, so Gen has data by the time a spawn event reaches OnSpawned.
        /// </summary>
        public override IEnumerator OnViewLoaded(ViewContext viewContext)
        {
            this.gridManager.Spawned += this.OnSpawned;
            this.gridManager.Succeed += this.OnSucceed;
            this.gridManager.Finished += this.OnFinished;
            this.gridManager.GameOvered += this.OnGameOvered;
            this.gameOverPanel.ResetButtonClicked += this.OnResetButtonClicked;
            this.gameOverPanel.SendRankingButtonClicked += this.OnSendRankingButtonClicked;
            this.generator = new CardGenerator();
            this.generator.Initialize();
            this.gridManager.Play();

            SingletonMonoBehaviour<MyEngine.SoundService>.Instance.PlayBgm("GGJ2021_BGM01");

            yield break;
        }

        private void OnSpawned(Tile tile, int index)
        {
            var stats = this.generator.Gen();
            this.statsList.Add(index, stats);
            var message = this.messagePanel.Add(false, stats.Name, stats.Message);
            var resources = CardGenerator.GetSprites(stats);

            // The same sprite list feeds the tile and the message entry, so both show the
            // identical card.
            for (var n = 0; n < resources.Count; n++)
            {
                tile.SetSprite(n, resources[n]);
                message.SetSprite(n, resources[n]);
            }
        }

        private void OnSucceed(Tile tile, int index1, int index2, int power)
        {
            SingletonMonoBehaviour<MyEngine.SoundService>.Instance.PlaySe("Pickup_coin 2");
            // Points double with each level: power 3 adds 2^3 = 8 and power 1 adds 2; FloorToInt
            // converts the float from Mathf.Pow.
            var number = Mathf.FloorToInt(Mathf.Pow(2, power));
            this.score += number;
            this.scoreText.text = this.score.ToString();
            // The first index's card is blended with the second's and written back under index1;
            // the entry for index2 stays in the dictionary.
            var stats = this.generator.Regen(this.statsList[index1], this.statsList[index2], power);
            this.statsList[index1] = stats;

            var builder = new StringBuilder();

            // The merge message lists the kept profile lines one per line in place of the card's
            // own message.
            foreach (var prof in stats.Profs)
                builder.AppendLine(prof);

            var message = this.messagePanel.Add(true, stats.Name, builder.ToString());
            var resources = CardGenerator.GetSprites(stats);

            for (var n = 0; n < resources.Count; n++)
            {
                tile.SetSprite(n, resources[n]);
                message.SetSprite(n, resources[n]);
            }

            // The tile shows the merge level itself, not the points it earned.
            tile.SetNumber(power);
            tile.PlayEffect();
        }

        public void OnEndingButtonClicked()
        {
            SingletonMonoBehaviour<MyEngine.ViewService>.Instance.ChangeView(new EndingController.Context());
        }

        private void OnFinished()
        {
        }

        private void OnGameOvered()
        {
            this.gameOverPanel.Show();
        }

        private void OnResetButtonClicked()
        {
            this.gameOverPanel.Hide();
            this.Reset();
        }

        public void OnSendRankingButtonClicked(string name)
        {
            // score.ToString() is evaluated here, before OnResetButtonClicked sets the score to 0,
            // so the posted value is the finished game's score even though the coroutine runs
            // later.
            StartCoroutine(this.ranking.Post(name, this.score.ToString()));
            this.OnResetButtonClicked();
        }

        private void Reset()
        {
            this.score = 0;
            this.scoreText.text = this.score.ToString();
            this.messagePanel.Clear();
            this.gridManager.Reset();
        }

        public void OnChangeBgmButtonClicked()
        {
            // bgmsCount is exclusive, so index falls between 1 and 16, and the 00 format pads it,
            // e.g. 7 gives GGJ2021_BGM07.
            var index = UnityEngine.Random.Range(1, bgmsCount);
            SingletonMonoBehaviour<MyEngine.SoundService>.Instance.PlayBgm($"GGJ2021_BGM{index.ToString("00")}");
        }
    }
}
