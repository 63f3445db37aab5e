/*
 * Handles the command line: with no arguments it prints usage. With "--update" it asks UpdateCheck
 * about the feed named in the second argument, for the channel in the third, or Stable if none is
 * given. Otherwise it loads the character at the first argument through Player, prints its fields,
 * and writes it to the second argument when one is given. PrintItems picks item IDs or names by
 * the loaded file's version, so the display follows the format the file was read in.
 */
using System;

namespace TerrariForm
{
    /// <summary>
    /// Console start: shows a character file and saves it again, or checks a feed for updates.
    /// </summary>
    class Program
    {
        internal static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("TerrariForm.exe <file.plr>                           shows a character");
                Console.WriteLine("TerrariForm.exe <file.plr> <out.plr>                 shows it, then saves it to out.plr");
                Console.WriteLine("TerrariForm.exe --update <feed> [Stable|Beta|Alpha]  shows the link of a newer release");
                return;
            }

            if (args[0] == "--update")
            {
                var filter = UpdateCheck.UpdateFilter.Stable;
                if (args.Length > 2)
                {
                    // The channel name is matched case-insensitively, so "beta" selects Beta; a
                    // name that is not a member of the enum makes Enum.Parse throw.
                    filter = (UpdateCheck.UpdateFilter)Enum.Parse(typeof(UpdateCheck.UpdateFilter), args[2], true);
                }
                Console.WriteLine(new UpdateCheck().CheckForUpdates(args[1], filter));
                return;
            }

            var player = new Player(args[0]);
            player.LoadPlayer("");

            Console.WriteLine("Version: " + player.GameVersion);
            Console.WriteLine("Name: " + player.CharName);
            Console.WriteLine("Difficulty: " + player.Difficulty);
            Console.WriteLine("Hair type: " + player.CharHairType);
            Console.WriteLine("Gender: " + (player.Gender ? "male" : "female"));
            Console.WriteLine("Life: " + player.CurrentLife + "/" + player.MaxLife);
            Console.WriteLine("Mana: " + player.CurrentMana + "/" + player.MaxMana);
            // Red sets the colour count; Green and Blue are read at the same indexes.
            for (int i = 0; i < player.Red.Length; i++)
            {
                Console.WriteLine("Colour " + i + ": " + player.Red[i] + "," + player.Green[i] + "," + player.Blue[i]);
            }
            PrintItems("Armor", player.Armor, player.GameVersion);
            PrintItems("Inventory", player.Inventory, player.GameVersion);
            PrintItems("Bank", player.Bank, player.GameVersion);
            // Slots with no buff or with type 0 are skipped; a buff's text can span several lines,
            // so its name and its time left print on separate lines.
            foreach (var buff in player.Buffs)
            {
                if (buff != null && buff.BuffType != 0)
                {
                    Console.WriteLine("Buff: " + buff + " (max " + buff.MaxBuff() + ")");
                }
            }
            for (int i = 0; i < player.spN.Length; i++)
            {
                // Spawn points are kept in four parallel arrays indexed by spN, and an empty name
                // marks an unused slot.
                if (player.spN[i] != "")
                {
                    Console.WriteLine("Spawn point: " + player.spX[i] + ", " + player.spY[i] + ", world " + player.spI[i] + ", " + player.spN[i]);
                }
            }
            Console.WriteLine("Hotbar locked: " + player.HotbarLocked);

            // Only a second argument writes the file, and it may be the same path as the input.
            if (args.Length > 1)
            {
                player.SavePlayer(args[1]);
                Console.WriteLine("Saved to " + args[1]);
            }
        }

        /// <summary>
        /// Prints each slot that holds an item: by ID from version 39 on, by name before.
        /// </summary>
        static void PrintItems(string place, Item[] items, int version)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // Armor slots 8 to 10 stay null in files below version 6.
                if (items[i] == null || (version >= 39 ? items[i].ItemID == 0 : items[i].Name == ""))
                {
                    continue;
                }
                // This uses the same version 39 switch as the check above: an item with ID 89 in a
                // version 39 file prints as "Armor 0: 89 x0, prefix 0", while a file below 39
                // prints the name instead.
                string item = version >= 39 ? items[i].ItemID.ToString() : items[i].Name;
                Console.WriteLine(place + " " + i + ": " + item + " x" + items[i].StackSize + ", prefix " + items[i].Prefix);
            }
        }
    }
}
