/*
 * Runs Program.Main with arguments and checks the printed lines; other tests call Player, Buff,
 * the assembly resources and UpdateCheck directly. Copy gives each test its own copy of a fixture,
 * so saves, backups and broken files leave the Fixtures folder as it was. Run captures the console
 * for the length of one call. The v39 and v12 fixtures hold the same character in the ID-based and
 * name-based item formats, so most expectations are shared.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Resources;
using Xunit;

namespace TerrariForm
{
    /// <summary>
    /// The fixtures are written by Fixtures/make_fixtures.py, apart from Player's own writer.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// A GUID-named folder keeps the fixture's file name while keeping copies from separate
        /// tests apart; the source path is relative to the working directory.
        /// </summary>
        static string Copy(string fixture)
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, fixture);
            File.Copy(Path.Combine("Fixtures", fixture), path);
            return path;
        }

        /// <summary>
        /// The finally block puts the previous writer back even when Main throws, so later output
        /// does not end up in a StringWriter.
        /// </summary>
        static string Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Theory]
        [InlineData("v39.plr", "Version: 39", "Difficulty: 1", "Armor 0: 89 x0, prefix 0", "Inventory 0: 1 x1, prefix 39", "Inventory 5: 8 x99, prefix 0", "Bank 2: 28 x3, prefix 0", "Hotbar locked: True")]
        [InlineData("v12.plr", "Version: 12", "Difficulty: 2", "Armor 0: Copper Helmet x0, prefix 0", "Inventory 0: Iron Pickaxe x1, prefix 0", "Inventory 5: Torch x99, prefix 0", "Bank 2: Healing Potion x3, prefix 0", "Hotbar locked: False")]
        public void OpenPrintsEveryField(string fixture, params string[] byVersion)
        {
            string path = Copy(fixture);
            // Splitting on "\n" and trimming "\r" handles both Environment.NewLine and the bare
            // "\n" inside a buff's text.
            var lines = Run(path).Split('\n').Select(l => l.TrimEnd('\r')).ToList();

            var expected = byVersion.Concat(new[] { "Name: Tester", "Hair type: 5", "Gender: female", "Life: 300/400", "Mana: 100/200",
                "Colour 0: 0,1,2", "Colour 6: 60,61,62", "Time Left:  60 Seconds (max 240)", "Time Left:  300 Seconds (max 600)",
                "Buff: Obsidian Skin", "Buff: Well Fed", "Spawn point: 100, 200, world 1234, World A" });
            Assert.All(expected, line => Assert.Contains(line, lines));
            // The total is 7 colour lines, 4 item lines (Armor 0, Inventory 0 and 5, Bank 2) and 2
            // buff lines. Each buff's "Time Left" part lands on its own line after a blank one, so
            // it is matched above but not counted here.
            Assert.Equal(7 + 4 + 2, lines.Count(l => l.StartsWith("Armor") || l.StartsWith("Inventory") || l.StartsWith("Bank") || l.StartsWith("Colour") || l.StartsWith("Buff")));
            Assert.False(File.Exists(path + ".dat"));
        }

        [Theory]
        [InlineData("v39.plr")]
        [InlineData("v12.plr")]
        public void SaveLoadsBackTheSameFieldsAndKeepsTheReplacedFile(string fixture)
        {
            string path = Copy(fixture);
            string before = Run(path);

            // Saving over the opened file prints the same display plus the save line, and loading
            // the result again prints it unchanged.
            Assert.Equal(before + "Saved to " + path + Environment.NewLine, Run(path, path));
            Assert.Equal(before, Run(path));
            // The replaced file is expected at path + ".bak", byte for byte the same as the
            // fixture.
            Assert.Equal(File.ReadAllBytes(Path.Combine("Fixtures", fixture)), File.ReadAllBytes(path + ".bak"));
        }

        [Fact]
        public void BrokenFileLoadsFromItsBackup()
        {
            string path = Copy("v39.plr");
            File.Move(path, path + ".bak");
            File.WriteAllText(path, "not a character");

            var player = new Player(path);
            player.LoadPlayer("");

            Assert.Equal("Tester", player.CharName);
            Assert.Equal(8, player.Inventory[5].ItemID);
            // Loading is expected to restore the broken main file from the backup and then remove
            // the backup.
            Assert.Equal(File.ReadAllBytes(Path.Combine("Fixtures", "v39.plr")), File.ReadAllBytes(path));
            Assert.False(File.Exists(path + ".bak"));
        }

        [Fact]
        public void BuffGivesNameTimeLeftAndMaxTime()
        {
            var buff = new Buff(1, 150);

            Assert.Equal("Obsidian Skin", buff.BuffName());
            Assert.Equal(240, buff.MaxBuff());
            // With 150 as the second value the text reads 2 seconds; name and time are separated
            // by one blank line, and "Left:" is followed by two spaces.
            Assert.Equal("Obsidian Skin\n\nTime Left:  2 Seconds", buff.ToString());
        }

        [Fact]
        public void AssemblyHoldsAnIconForEachBuffType()
        {
            var assembly = typeof(Buff).Assembly;
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("TerrariForm.g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                // Every buff type known to buffName needs a PNG named images/buffs/buff_<type>.png
                // in the compiled resources.
                Assert.All(new Buff().buffName.Keys, type => Assert.Contains("images/buffs/buff_" + type + ".png", names));
            }
        }

        [Fact]
        public void EveryCharacterArtGetterReturnsABitmap()
        {
            var getters = typeof(Properties.Resources).GetProperties(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(System.Drawing.Bitmap)).ToList();

            // The count fixes the number of bitmap getters, so adding or removing one means
            // updating it; each getter is then invoked and must return a bitmap.
            Assert.Equal(43, getters.Count);
            Assert.All(getters, getter => Assert.NotNull(getter.GetValue(null)));
        }

        [Theory]
        [InlineData("Stable", "https://example.org/1.5")]
        [InlineData("Beta", "https://example.org/2.0")]
        public void UpdateCheckAnswersByChannel(string channel, string link)
        {
            string feed = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(feed, "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Releases</title><id>releases</id><updated>2026-12-01T00:00:00Z</updated>"
                + Entry("1.5.0.0", "Stable", "2026-11-01") + Entry("2.0.0.0", "Beta", "2026-12-01") + Entry("3.0.0.0", "Alpha", "2026-12-02") + "</feed>");

            // Each channel answers with its own entry's plain link, not the enclosure ZIP and not
            // a newer entry from another channel.
            Assert.Equal(link + Environment.NewLine, Run("--update", feed, channel));

            File.WriteAllText(feed, "no feed");
            // A file that is not a feed gives the no-update message rather than an exception.
            Assert.Equal("No Updates Available" + Environment.NewLine, Run("--update", feed, channel));
        }

        static string Entry(string version, string channel, string updated)
        {
            return "<entry><title>" + version + "</title><id>" + version + "</id><updated>" + updated + "T00:00:00Z</updated><category term=\""
                + channel + "\"/><link href=\"https://example.org/" + version.Substring(0, 3) + "\"/><link rel=\"enclosure\" href=\"https://example.org/" + version + ".zip\"/></entry>";
        }
    }
}
