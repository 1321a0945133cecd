namespace XNA_Car_Game
{
    /// <summary>
    /// Настройки он-лайн игры
    /// </summary>
    public class OnlineOptions
    {
        /// <summary>
        /// Online play is off by default, and PlayerName starts as "Player".
        /// </summary>
        public bool OnlineModEnable = false;
        public string PlayerName = "Player";
    }
}
