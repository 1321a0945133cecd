using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            using (Game1 Game = new Game1())
            {
                // Мышь вместо пальца: экранные кнопки гонки читают только касания
                TouchPanel.EnableMouseTouchPoint = true;
                // Окно во весь экран: полноэкранный режим SDL без оконного менеджера не меняет размер окна
                GraphicsDeviceManager Graphics = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
                Graphics.IsFullScreen = false;
                Graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                Graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                Game.Run();
            }
        }
    }
}
