/*
 * Models a single buff as a type number and a remaining time, and turns it into display data for a
 * WPF interface. The type number is the key into two matching tables, one of display names and one
 * of maximum durations, and it also picks an image resource by file name. Time is kept in
 * sixtieths: MaxBuff multiplies table values by 60, and ToString divides the stored time by 60 to
 * show seconds.
 */
using System;
using System.Collections.Generic;

namespace TerrariForm
{
    class Buff
    {
        private int buffType;
        private int buffTime;

        /// <summary>
        /// Keys run from 0 through 40 with no gaps, the same keys as buffMax; a type outside that
        /// range makes every lookup in this class throw KeyNotFoundException.
        /// </summary>
        public Dictionary<int, string> buffName = new Dictionary<int, string>()
        {
            {0, "No Item"},
            {1, "Obsidian Skin"},
            {2, "Regeneration"},
            {3, "Swiftness"},
            {4, "Gills"},
            {5, "Ironskin"},
            {6, "Mana Regeneration"},
            {7, "Magic Power"},
            {8, "Featherfall"},
            {9, "Spelunker"},
            {10, "Invisibility"},
            {11, "Shine"},
            {12, "Night Owl"},
            {13, "Battle"},
            {14, "Thorns"},
            {15, "Water Walking"},
            {16, "Archery"},
            {17, "Hunter"},
            {18, "Gravitation"},
            {19, "Orb of Light"},
            {20, "Poisoned"},
            {21, "Potion Sickness"},
            {22, "Darkness"},
            {23, "Cursed"},
            {24, "On Fire!"},
            {25, "Tipsy"},
            {26, "Well Fed"},
            {27, "Fairy"},
            {28, "Werewolf"},
            {29, "Clairvoyance"},
            {30, "Bleeding"},
            {31, "Confused"},
            {32, "Slow"},
            {33, "Weak"},
            {34, "Merfolk"},
            {35, "Silenced"},
            {36, "Broken Armor"},
            {37, "Horrified"},
            {38, "The Tongue"},
            {39, "Cursed Inferno"},
            {40, "Pet Bunny"}
        };

        /// <summary>
        /// Entries are multiplied by 60 in MaxBuff. Several are -1 or 0, and those keep their sign
        /// through the multiplication, so callers get negative or zero maxima for those types.
        /// </summary>
        public Dictionary<int, int> buffMax = new Dictionary<int, int>()
        {
            {0, 0},
            {1, 4},
            {2, 5},
            {3, 4 },
            {4, 2},
            {5, 5},
            {6, 2},
            {7, 2},
            {8, 5},
            {9, 5},
            {10, 2},
            {11, 5},
            {12, 4},
            {13, 7},
            {14, 2},
            {15, 5},
            {16, 4},
            {17, 5},
            {18, 3},
            {19, 5},
            {20, 1},
            {21, 1},
            {22, 1},
            {23, 1},
            {24, 1},
            {25, 2},
            {26, 10},
            {27, 5},
            {28, -1},
            {29, 0},
            {30, 1},
            {31, 1},
            {32, 1},
            {33, 5},
            {34, -1},
            {35, 1},
            {36, 5},
            {37, -1},
            {38, -1},
            {39, 1},
            {40, -1}
        };

        /// <summary>
        /// Type 0 is the "No Item" entry, whose maximum is zero.
        /// </summary>
        public Buff()
        {
            BuffType = 0;
            BuffTime = 0;
        }

        public Buff(int buffType, int buffTime)
        {
            BuffType = buffType;
            BuffTime = buffTime;
        }

        public int BuffType
        {
            get { return buffType; }
            set { buffType = value; }
        }

        public int BuffTime
        {
            get { return buffTime; }
            set { buffTime = value; }
        }

        /// <summary>
        /// For example, type 13 gives 7 * 60 = 420, and type 28 gives -1 * 60 = -60.
        /// </summary>
        public int MaxBuff()
        {
            return buffMax[BuffType] * 60;
        }

        public string BuffName()
        {
            
            return buffName[BuffType];
        }
        /// <summary>
        /// Looks up any type number without reading or changing the stored type, so names can be
        /// listed independently of this buff.
        /// </summary>
        public string BuffName(int index)
        {
            return buffName[index];
        }

        /// <summary>
        /// Builds a half-transparent brush from the embedded resource Buff_&lt;type&gt;.png for the
        /// stored type, and Stretch.None keeps the image at its native size. Any exception while
        /// creating the URI or the bitmap yields null, so callers must check the result before use.
        /// </summary>
        public System.Windows.Media.ImageBrush BuffImages()

        {try
        {
            System.Windows.Media.ImageBrush brush = new System.Windows.Media.ImageBrush();
            Uri uri = new Uri("pack://application:,,,/TerrariForm;component/Images/Buffs/Buff_" + buffType + ".png", UriKind.RelativeOrAbsolute);
            brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri);
            brush.Stretch = System.Windows.Media.Stretch.None;
            brush.Opacity = .5;
            return brush;
        }
        catch{ return null; }

        }
        /// <summary>
        /// Works the same as the parameterless version, but for any type number passed in rather
        /// than the stored buffType.
        /// </summary>
        public System.Windows.Media.ImageBrush BuffImages(int buff)
        {
            try
            {
            System.Windows.Media.ImageBrush brush = new System.Windows.Media.ImageBrush();
            Uri uri = new Uri("pack://application:,,,/TerrariForm;component/Images/Buffs/Buff_" + buff + ".png", UriKind.RelativeOrAbsolute);
            brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(uri);
            brush.Stretch = System.Windows.Media.Stretch.None;
            brush.Opacity = .5;
            return brush;
            }
            catch { return null; }
       }


        public override string ToString()
        {
            // Integer division truncates, so a stored time of 150 shows as 2 seconds, and anything
            // under 60 shows 0.
            return BuffName() + "\n\nTime Left:  " + (buffTime/60).ToString() + " Seconds";
        }
    }


}
