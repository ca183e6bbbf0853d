namespace CommonData.Data
{
    /// <summary>
    /// Class that contains the TileNbX and TileNbY values
    /// </summary>
    public class TilesChamberInfo
    {
        /// <summary>
        /// Nb Tile X
        /// </summary>
        public int TileNbX { get; set; }

        /// <summary>
        /// Nb Tile Y
        /// </summary>
        public int TileNbY { get; set; }
    }
}
