/*
 * Loads and saves a character file that is stored encrypted. LoadPlayer decrypts the file into a
 * temporary plaintext copy, reads the version number and name, then hands the reader to one of two
 * field-by-field parsers chosen by that version. SavePlayer runs the mirror path, writing
 * plaintext through the matching writer and encrypting it back over the target. Files from version
 * 39 on hold items as numeric IDs, while older files hold item names and include many fields only
 * from certain versions. Each save first copies the existing file to a .bak beside it, and a
 * failed load restores that copy and retries once. Each reader and its writer must keep the same
 * field order, since the stream carries no field tags.
 */
using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace TerrariForm
{
    /// <summary>
    /// Holds one character's data in fixed-size arrays created by the constructor; the load and
    /// save methods index them with matching literal counts.
    /// </summary>
    class Player
    {
        public int GameVersion { get; set; }
        public string CharName { get; set; }
        public byte Difficulty { get; set; }
        public int CharHairType { get; set; }
        public bool Gender { get; set; }
        public int CurrentLife { get; set; }
        public int MaxLife { get; set; }
        public int CurrentMana { get; set; }
        public int MaxMana { get; set; }
        public byte[] Red { get; set; }
        public byte[] Blue { get; set; }
        public byte[] Green { get; set; }
        public Item[] Armor { get; set; }
        public Item[] Inventory { get; set; }
        public Item[] Bank { get; set; }
        public Item[] Bank2 { get; set; }   // This array is never saved
        public Buff[] Buffs { get; set; }

        /// <summary>
        /// Four parallel arrays of 200 spawn entries, one entry per index: X, Y, an integer and a
        /// name.
        /// </summary>
        public int[] spX { get; set; }
        public int[] spY { get; set; }
        public int[] spI { get; set; }
        public string[] spN { get; set; }

        public int holderInt;

        public bool HotbarLocked { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Allocates every array at the size the parsers loop over (11 armor, 48 inventory, 40
        /// bank, 10 buffs, 7 colour triples) and fills the spawn names with empty strings, because
        /// BinaryWriter throws when asked to write a null string.
        /// </summary>
        public Player(string path)
        {
            FilePath = path;

            spX = new int[200];
            spY = new int[200];
            spI = new int[200];
            spN = new string[200];
            for (int SpawnItem = 0; SpawnItem < 200; SpawnItem++)
            {
                spN[SpawnItem] = "";
            }

            Red = new byte[7];
            Blue = new byte[7];
            Green = new byte[7];
            Armor = new Item[11];
            Inventory = new Item[48];
            Bank = new Item[40];
            Bank2 = new Item[40];
            Buffs = new Buff[10];
        }

        public void LoadPlayer(string path)
        {
            // An empty path falls back to the stored FilePath.
            string filepath;
            if (path == "")
                filepath = FilePath;
            else
                filepath = path;

            bool brokeOnLoad;
            // The temporary plaintext always goes beside FilePath, not beside the file being read,
            // so loading a different path still writes the .dat next to the stored one.
            string outputPath = FilePath + ".dat";

            try
            {
                // DecryptFile returns true when the ciphertext cannot be decrypted; a missing
                // input file throws instead, and the catch below turns that into the same flag.
                brokeOnLoad = DecryptFile(filepath, outputPath);

                if (!brokeOnLoad)
                    using (var fStream = new FileStream(outputPath, FileMode.Open))
                    {
                        using (var binaryReader = new BinaryReader(fStream))
                        {
                            GameVersion = binaryReader.ReadInt32();
                            CharName = binaryReader.ReadString();
                            // Versions 39 and up use the ID-based layout; a file reporting 38, for
                            // example, goes to GetVersionOld and reads its items by name.
                            if (GameVersion >= 39)
                            {
                                GetVersion39(binaryReader);
                            }
                            else
                            {
                                GetVersionOld(binaryReader);
                            }
                            // Closing the reader also closes fStream, so the file is no longer
                            // held open when it is deleted just below.
                            binaryReader.Close();
                        }

                        File.Delete(outputPath);
                    }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // A file that decrypts but cannot be read leaves its decrypted copy behind.
                if (File.Exists(outputPath))
                    File.Delete(outputPath);
                brokeOnLoad = true;
            }

            // The broken file is replaced by its .bak and loading runs again. Because the move
            // consumes the backup, a retry that also fails finds no .bak, so the recursion stops
            // after one extra attempt.
            if (brokeOnLoad)
            {
                string backupFile = filepath + ".bak";

                if (File.Exists(backupFile))
                {
                    File.Delete(filepath);
                    File.Move(backupFile, filepath);
                    LoadPlayer(filepath);
                }
            }
        }

        /// <summary>
        /// Parses the layout used before version 39, where items are stored by name and later
        /// versions add fields. GameVersion must already be set, since almost every branch tests
        /// it.
        /// </summary>
        private void GetVersionOld(BinaryReader reader)
        {
            // Below version 10 nothing is stored and Difficulty keeps its current value; 10 to 16
            // store one flag that maps true to 2; from 17 the byte itself is stored.
            if (GameVersion >= 10)
            {
                if (GameVersion >= 17)
                {
                    Difficulty = reader.ReadByte();
                }
                else if (reader.ReadBoolean())
                {
                    Difficulty = 2;
                }
            }
            CharHairType = reader.ReadInt32();
            // Up to version 17 gender is not stored and is inferred from the hair type: types 5,
            // 6, 9 and 11 give false, and any other type gives true.
            if (GameVersion <= 17)
            {
                if (CharHairType == 5 || CharHairType == 6 || CharHairType == 9 || CharHairType == 11)
                {
                    Gender = false;
                }
                else
                {
                    Gender = true;
                }
            }
            else
            {
                Gender = reader.ReadBoolean();
            }
            CurrentLife = reader.ReadInt32();
            MaxLife = reader.ReadInt32();
            CurrentMana = reader.ReadInt32();
            MaxMana = reader.ReadInt32();

            // The seven colour triples are interleaved per index as red, green, blue, so one loop
            // over Red fills all three arrays.
            for (int i = 0; i < Red.Length; i++)
            {
                Red[i] = reader.ReadByte();
                Green[i] = reader.ReadByte();
                Blue[i] = reader.ReadByte();
            }

            // Armor slots 0 to 7 exist in every version and slots 8 to 10 from version 6; below 6
            // those three keep their previous contents. From version 36 every slot is followed by
            // a prefix byte.
            for (int i = 0; i < 11; i++)
            {
                if (i < 8)
                {
                    Armor[i] = new Item(reader.ReadString());
                }
                if (GameVersion >= 6 && i > 7)
                {
                    Armor[i] = new Item(reader.ReadString());
                }
                if (GameVersion >= 36)
                {
                    Armor[i].Prefix = reader.ReadByte();
                }
            }
            // The first 44 inventory slots are always present as a name plus a stack count. Slots
            // 44 to 47 appear from version 15; older files get empty items there so that no slot
            // is left null.
            for (int j = 0; j < 44; j++)
            {
                Inventory[j] = new Item(reader.ReadString(), reader.ReadInt32());
                if (GameVersion >= 36)
                {
                    Inventory[j].Prefix = reader.ReadByte();
                }
            }
            if (GameVersion >= 15)
            {
                for (int k = 44; k < Inventory.Length; k++)
                {
                    Inventory[k] = new Item(reader.ReadString(), reader.ReadInt32());
                    if (GameVersion >= 36)
                    {
                        Inventory[k].Prefix = reader.ReadByte();
                    }
                }
            }
            else
            {
                for (int k = 44; k < Inventory.Length; k++)
                {
                    Inventory[k] = new Item();
                }
            }
            // The bank stores 20 slots before version 20 and 40 from then on; the null check fills
            // any slot a shorter file does not carry.
            for (int j = 0; j < 40; j++)
            {
                if (j < 20)
                {
                    Bank[j] = new Item(reader.ReadString(), reader.ReadInt32());
                    if (GameVersion >= 36)
                    {
                        Bank[j].Prefix = reader.ReadByte();
                    }
                }
                if (GameVersion >= 20 && j > 19)
                {
                    Bank[j] = new Item(reader.ReadString(), reader.ReadInt32());
                    if (GameVersion >= 36)
                    {
                        Bank[j].Prefix = reader.ReadByte();
                    }
                }
                if (Bank[j] == null)
                {
                    Bank[j] = new Item();
                }
            }
            // Buffs are stored as type and time pairs from version 11; earlier files get ten
            // default buffs.
            for (int j = 0; j < 10; j++)
            {
                if (GameVersion >= 11)
                {
                    Buffs[j] = new Buff(reader.ReadInt32(), reader.ReadInt32());
                }
                else
                {
                    Buffs[j] = new Buff();
                }
            }

            // Reading stops at an X of -1 or after 200 entries; a -1 marker has no Y, integer or
            // name after it.
            for (int i = 0; i < 200; i++)
            {
                int spawnX = reader.ReadInt32();

                if (spawnX == -1)
                    break;

                spX[i] = spawnX;
                spY[i] = reader.ReadInt32();
                spI[i] = reader.ReadInt32();
                spN[i] = reader.ReadString();
            }

            if (GameVersion >= 16)
            {
                HotbarLocked = reader.ReadBoolean();
            }
        }

        /// <summary>
        /// Parses the layout of version 39 and later, where every field is always present. Armor is
        /// stored as ID plus prefix, and inventory and bank slots as ID, stack and prefix, with all
        /// 48 inventory and 40 bank slots read.
        /// </summary>
        private void GetVersion39(BinaryReader reader)
        {
            Difficulty = reader.ReadByte();	
			CharHairType = reader.ReadInt32();
			Gender = reader.ReadBoolean();
			CurrentLife = reader.ReadInt32();
			MaxLife = reader.ReadInt32();
			CurrentMana = reader.ReadInt32();
			MaxMana = reader.ReadInt32();		
			
		    for (int i = 0; i < Red.Length; i ++)
			{
				Red[i] = reader.ReadByte();
				Green[i] = reader.ReadByte();
				Blue[i] = reader.ReadByte();
			}
			
			for (int i = 0; i < 11; i ++)
			{
				Armor[i] = new Item(reader.ReadInt32(), reader.ReadByte());
			}

            for (int j = 0; j < 48; j++)
            {
                Inventory[j] = new Item(reader.ReadInt32(), reader.ReadInt32(), reader.ReadByte());
            }

            for (int k = 0; k < 40; k++)
            {
                Bank[k] = new Item(reader.ReadInt32(), reader.ReadInt32(), reader.ReadByte());
            }
			
			for (int j = 0; j < 10; j ++)
			{
				Buffs[j] = new Buff(reader.ReadInt32(), reader.ReadInt32());
			}
		
			for(int i = 0; i < 200; i ++)
			{
				int spawnX = reader.ReadInt32();

                if (spawnX == -1)
                    break;

                spX[i] = spawnX;
                spY[i] = reader.ReadInt32();
                spI[i] = reader.ReadInt32();
                spN[i] = reader.ReadString();
			}
				
			// Unlike the older layout, the hotbar flag is read unconditionally.
			HotbarLocked = reader.ReadBoolean();
		}
		
		/// <summary>
		/// Sets FilePath to the target, then backs up, writes the plaintext, encrypts it and
		/// deletes the plaintext, in that order. The .bak copy is made before the file is
		/// overwritten so that LoadPlayer can fall back to it; a first save to a new path makes no
		/// backup.
		/// </summary>
		public void SavePlayer(string path)
		{
            FilePath = path;
            string backupFile = FilePath + ".bak";

            if (File.Exists(FilePath))
            {
                File.Copy(FilePath, backupFile, true);
            }

            string saveFile = FilePath + ".dat";
            using (var fStream = new FileStream(saveFile, FileMode.Create))
            using (var binaryWriter = new BinaryWriter(fStream))
            {
                // The layout written follows the GameVersion read at load, so an old file is saved
                // back in its old layout.
                if (GameVersion >= 39)
                {
                    SaveVersion39(binaryWriter);
                }
                else
                {
                    SaveVersionOld(binaryWriter);
                }

                binaryWriter.Close();
            }

            // The plaintext is deleted only after EncryptFile has written the encrypted form over
            // FilePath.
            EncryptFile(saveFile, FilePath);
            File.Delete(saveFile);

        }

		/// <summary>
		/// Writes exactly the fields that GetVersionOld reads at this GameVersion: difficulty,
		/// gender, armor slots 8 to 10, prefixes, inventory slots 44 to 47, bank slots 20 to 39,
		/// buffs and the hotbar flag only from the versions that have them.
		/// </summary>
		private void SaveVersionOld(BinaryWriter writer)
		{
			// Header Info
			writer.Write(GameVersion);
			writer.Write(CharName);
			// Mirrors the reader: a byte from version 17, a flag that is true only for difficulty
			// 2 from 10 to 16, and nothing below 10.
			if (GameVersion >= 17)
				writer.Write(Difficulty);
			else if (GameVersion >= 10)
				writer.Write(Difficulty == 2);
			writer.Write(CharHairType);
			// Gender is written only above version 17, matching the reader, which infers it from
			// the hair type up to 17.
			if (GameVersion > 17)
				writer.Write(Gender);
			
			// Stats
			writer.Write(CurrentLife);
			writer.Write(MaxLife);
			writer.Write(CurrentMana);
			writer.Write(MaxMana);

		    for (int i = 0; i < Red.Length; i ++)
			{
				writer.Write(Red[i]);
				writer.Write(Green[i]);
				writer.Write(Blue[i]);
			}
			
			// Armor
			for(int i = 0; i < (GameVersion >= 6 ? Armor.Length : 8); i ++)
			{
				if (Armor[i] == null)
				{
					Armor[i] = new Item();
					Armor[i].Name = "";
				}
				writer.Write(Armor[i].Name);
				if (GameVersion >= 36)
					writer.Write(Armor[i].Prefix);
			}
			
			// Inventory
			for(int i = 0; i < (GameVersion >= 15 ? Inventory.Length : 44); i ++)
			{
				if (Inventory[i] == null)
				{
					Inventory[i] = new Item();
					Inventory[i].Name = "";
				}
				writer.Write(Inventory[i].Name);
				writer.Write(Inventory[i].StackSize);
				if (GameVersion >= 36)
					writer.Write(Inventory[i].Prefix);
			}
			
			// Bank
			for(int i = 0; i < (GameVersion >= 20 ? 40 : 20); i ++)
			{
				if (Bank[i] == null)
				{
					Bank[i] = new Item();
					Bank[i].Name = "";
				}
				
				writer.Write(Bank[i].Name);
				writer.Write(Bank[i].StackSize);
				if (GameVersion >= 36)
					writer.Write(Bank[i].Prefix);
			}
			
			// Buffs
			for(int i = 0; i < 10 && GameVersion >= 11; i ++)
			{
				writer.Write(Buffs[i].BuffType);
				writer.Write(Buffs[i].BuffTime);
			}

            // All 200 spawn slots are written, unused ones as zeros with empty names. Since the
            // reader stops early only on an X of -1, it will then read all 200.
            for (int i = 0; i < 200; i++)
            {
                writer.Write(spX[i]);
                writer.Write(spY[i]);
                writer.Write(spI[i]);
                writer.Write(spN[i]);
            }

            if (GameVersion >= 16)
                writer.Write(HotbarLocked);
		}

        /// <summary>
        /// Writes the version 39 layout in the order GetVersion39 reads it, with the version and
        /// name first, which LoadPlayer reads before dispatching. Items go out as ItemID rather
        /// than by name.
        /// </summary>
        private void SaveVersion39(BinaryWriter writer)
        {
            // Header Info
            writer.Write(GameVersion);
            writer.Write(CharName);
            writer.Write(Difficulty);
            writer.Write(CharHairType);
            writer.Write(Gender);

            // Stats
            writer.Write(CurrentLife);
            writer.Write(MaxLife);
            writer.Write(CurrentMana);
            writer.Write(MaxMana);

            for (int i = 0; i < Red.Length; i++)
            {
                writer.Write(Red[i]);
                writer.Write(Green[i]);
                writer.Write(Blue[i]);
            }

            // Armor
            for (int i = 0; i < Armor.Length; i++)
            {
                // A null slot is replaced by a new item before its ItemID is written; the Name set
                // here is not part of this layout.
                if (Armor[i] == null)
                {
                    Armor[i] = new Item();
                    Armor[i].Name = "";
                }
                writer.Write(Armor[i].ItemID);
                writer.Write(Armor[i].Prefix);
            }

            // Inventory
            for (int i = 0; i < Inventory.Length; i++)
            {
                if (Inventory[i] == null)
                {
                    Inventory[i] = new Item();
                    Inventory[i].Name = "";
                }
                writer.Write(Inventory[i].ItemID);
                writer.Write(Inventory[i].StackSize);
                writer.Write(Inventory[i].Prefix);
            }

            // Bank
            for (int i = 0; i < 40; i++)
            {
                if (Bank[i] == null)
                {
                    Bank[i] = new Item();
                    Bank[i].Name = "";
                }

                writer.Write(Bank[i].ItemID);
                writer.Write(Bank[i].StackSize);
                writer.Write(Bank[i].Prefix);
            }

            // Buffs
            for (int i = 0; i < 10; i++)
            {
                writer.Write(Buffs[i].BuffType);
                writer.Write(Buffs[i].BuffTime);
            }

            for (int i = 0; i < 200; i++)
            {
                writer.Write(spX[i]);
                writer.Write(spY[i]);
                writer.Write(spI[i]);
                writer.Write(spN[i]);
            }

            writer.Write(HotbarLocked);
        }

        /// <summary>
        /// Decrypts inputFile into outputFile byte by byte. It returns false on success; on a
        /// failure partway through, it deletes the partial output and returns true. The input
        /// stream is opened before the try, so a missing or locked input throws to the caller
        /// instead.
        /// </summary>
        static bool DecryptFile(string inputFile, string outputFile)
        {
            string defaultPassword = "h3y_gUyZ";
            UnicodeEncoding UE = new UnicodeEncoding();
            // The UTF-16 bytes of the password serve as both the Rijndael key and the IV, derived
            // exactly as in EncryptFile, so files saved here decrypt with the same parameters.
            byte[] key = UE.GetBytes(defaultPassword);

            FileStream fsCrypt = new FileStream(inputFile, FileMode.Open);
            RijndaelManaged RMCrypto = new RijndaelManaged();
            CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateDecryptor(key, key), CryptoStreamMode.Read);
            FileStream fsOut = new FileStream(outputFile, FileMode.Create);

            try
            { 
                int data;
                // An exception raised while reading, for example from bad padding, lands in the
                // catch below.
                while ((data = cs.ReadByte()) != -1)
                {
                    fsOut.WriteByte((byte)data);
                }
                fsOut.Close();
                cs.Close();
                fsCrypt.Close();   
                return false;
            }
            catch
            {
                fsOut.Close();
                fsCrypt.Close();
                File.Delete(outputFile);
                return true;
            }
        }

        /// <summary>
        /// Encrypts inputFile into outputFile with the same key and IV as DecryptFile. The target
        /// is created or truncated before any data is written, which is why SavePlayer copies it to
        /// .bak beforehand.
        /// </summary>
        static void EncryptFile(string inputFile, string outputFile)
        {
            string defaultPassword = "h3y_gUyZ";

            int data;

            UnicodeEncoding UE = new UnicodeEncoding();
            byte[] key = UE.GetBytes(defaultPassword);

            FileStream fsCrypt = new FileStream(outputFile, FileMode.Create);

            RijndaelManaged RMCrypto = new RijndaelManaged();

            CryptoStream cs = new CryptoStream(fsCrypt, RMCrypto.CreateEncryptor(key, key), CryptoStreamMode.Write);

            FileStream fsIn = new FileStream(inputFile, FileMode.Open);
            while ((data = fsIn.ReadByte()) != -1)
                cs.WriteByte((byte)data);

            fsIn.Close();
            // Closing the CryptoStream writes the final padded block; without that step the
            // encrypted file would be cut short.
            cs.Close();
            fsCrypt.Close();
        }
    }
}
