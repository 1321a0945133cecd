using Microsoft.Xna.Framework.Input.Touch;

namespace XNA_Car_Game
{
    /// <summary>
    /// Запуск игры на настольной системе
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            // Мышь вместо пальца: экранные кнопки гонки читают только касания
            TouchPanel.EnableMouseTouchPoint = true;
            using (Game1 Game = new Game1())
            {
                Game.Run();
            }
        }
    }
}
