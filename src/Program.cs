using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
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
                Game.Components.Add(new MouseTouch(Game));
                // Окно во весь экран: полноэкранный режим SDL без оконного менеджера не меняет размер окна
                GraphicsDeviceManager Graphics = (GraphicsDeviceManager)Game.Services.GetService(typeof(IGraphicsDeviceManager));
                Graphics.IsFullScreen = false;
                Graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                Graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                Game.Run();
            }
        }

        /// <summary>
        /// DesktopGL не передаёт мышь сенсорной панели: левая кнопка мыши становится касанием
        /// </summary>
        class MouseTouch : GameComponent
        {
            static readonly MethodInfo AddEvent = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.Static | BindingFlags.NonPublic, null,
                new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2), typeof(bool) }, null);

            bool Pressed;

            public MouseTouch(Game _Game) : base(_Game) { }

            public override void Update(GameTime _GameTime)
            {
                MouseState Mouse = Microsoft.Xna.Framework.Input.Mouse.GetState();
                bool Now = Mouse.LeftButton == ButtonState.Pressed;
                if (Now || Pressed)
                {
                    TouchLocationState State = !Pressed ? TouchLocationState.Pressed : Now ? TouchLocationState.Moved : TouchLocationState.Released;
                    AddEvent.Invoke(null, new object[] { 0, State, new Vector2(Mouse.X, Mouse.Y), true });
                    // Касание приходит кадром позже кнопки мыши, которую GUI уже увидел нажатой:
                    // начало касания прочитано здесь, и следующий кадр видит палец уже прижатым
                    if (State == TouchLocationState.Pressed)
                        TouchPanel.GetState();
                }
                Pressed = Now;
            }
        }
    }
}
