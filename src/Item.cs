namespace TerrariForm
{
    /// <summary>
    /// One armor, inventory or bank slot. Files below version 39 store items by name, later ones by
    /// numeric ID. An empty slot has the name "" and the ID 0.
    /// </summary>
    class Item
    {
        public int ItemID { get; set; }
        public string Name { get; set; }
        public int StackSize { get; set; }
        public byte Prefix { get; set; }

        public Item() : this("")
        {
        }

        public Item(string name) : this(name, 0)
        {
        }

        public Item(string name, int stackSize)
        {
            Name = name;
            StackSize = stackSize;
        }

        public Item(int itemID, byte prefix) : this(itemID, 0, prefix)
        {
        }

        public Item(int itemID, int stackSize, byte prefix) : this("", stackSize)
        {
            ItemID = itemID;
            Prefix = prefix;
        }
    }
}
