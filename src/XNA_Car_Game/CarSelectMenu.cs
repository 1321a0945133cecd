/*
 * Shows the garage screen, where one car at a time is loaded into the engine scene and its price
 * and specs appear in a left panel. The player can step through cars, pick an owned one, or buy
 * one they lack. The constructor builds the widgets before loading the scene, because LoadCar
 * writes to the labels and buttons that CreateGUI creates. The arrow buttons change SelectCar with
 * wrap-around and call LoadCar, which refreshes the labels and shows either Select or Buy
 * depending on ownership. Buying opens a confirm dialog or a shortage dialog, and a confirmed
 * purchase debits the profile, records the car, saves and reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Car_Engine;
using GUI;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA_Car_Game
{
    //меню машин в гараже
    //выбор машины, её покупка
    public class CarSelectMenu : GameMode
    {
        EngineMain Engine;  //сцена
        GUI.GUI GUI; //гуи системы
        /// <summary>
        /// Upper bound for SelectCar: PreviousCar and NextCar keep the index within 0 to CarsCount
        /// - 1, so with 6 the valid indices are 0 to 5.
        /// </summary>
        int CarsCount = 6;  //количество машин
        PlayerProfile Player;   //игрок

        public Challenge Challenge = null;   //вызов

        /// <summary>
        /// LoadCar rewrites these labels every time the shown car changes; the texts set in
        /// CreateGUI last only until the first LoadCar.
        /// </summary>
        Lable PlayerMoney, CarCost, CarPower, CarWeight, CarLayout;

        /// <summary>
        /// Kept as fields so LoadCar can make exactly one of the two buttons visible and clickable.
        /// </summary>
        Button Select, Buy;

        /// <summary>
        /// Root of the dialog opened last; the dialog's own buttons use it to remove the dialog
        /// from its parent element.
        /// </summary>
        GUIElement BuyMenu = null;
        GUIElement NotEnoughCreditsMenu = null;

        /// <summary>
        /// Raised with the clicked button as sender and null arguments; if nothing is subscribed,
        /// the click does nothing.
        /// </summary>
        public event EventHandler SelectCarEvent;
        public event EventHandler BackEvent;

        /// <summary>
        /// Index into Engine.Cars.Prizes and into the car ids in Player.Cars; it starts from the
        /// profile's DefaultSelectCar, and LoadCar writes it back there.
        /// </summary>
        public int SelectCar;
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="_Engine">Сцена</param>
        /// <param name="_GUI">Гуи</param>
        /// <param name="_Player">Игрок</param>
        public CarSelectMenu(EngineMain _Engine, GUI.GUI _GUI, PlayerProfile _Player, Challenge _Challenge)
        {
            Engine = _Engine;
            GUI = _GUI;
            Player = _Player;

            SelectCar = Player.DefaultSelectCar;

            Challenge = _Challenge;
            // CreateGUI must run first: LoadGameScene calls LoadCar, which sets texts on
            // PlayerMoney, CarCost and the other labels and toggles Select and Buy, all of which
            // CreateGUI assigns.
            CreateGUI();
            LoadGameScene();
        }

        /// <summary>
        /// Загрузка сцены
        /// </summary>
        void LoadGameScene()
        {
            //загружаем трассу и машину
            LoadCar();
            // After the car is placed, the camera is set to rotate around it, physics runs at
            // normal speed instead of following a replay, the race manager is cleared, and the
            // minimap and speed/time overlays are turned off.
            Engine.CameraTrackLook = false;
            Engine.Camera.ProjectionMove = true;
            Engine.Camera.Mod = CameraMod.CarRotation;
            Engine.UpdatePhysics = true;
            Engine.ReplaySpeed = 1;
            Engine.UpdateFromReplay = false;
            Engine.RaceManager = null;
            Engine.DrawMiniMap = false;
            Engine.DrawCarSpeedTime = false;
        }

        /// <summary>
        /// Создание GUI
        /// </summary>
        void CreateGUI()
        {
            // Clears the widgets of the previous screen before this screen's tree is built.
            GUI.Reset();

            // The left panel is 0.382 wide and the right panel starts at x 0.382 with width 0.618,
            // so together they span the full width of 1.
            Image MainLeft = new Image();
            MainLeft.Color = new Color(70, 151, 160);
            MainLeft.Rectangle.Size = new Vector2(0.382f, 1);
            MainLeft.Physical = false;
            GUI.MainElement.Add(MainLeft);

            GUIElement MainRight = new GUIElement();
            MainRight.Rectangle.Position = new Vector2(0.382f, 0);
            MainRight.Rectangle.Size = new Vector2(0.618f, 1);
            GUI.MainElement.Add(MainRight);

            GUIElement Top = new GUIElement();
            Top.Rectangle.Size = new Vector2(1, 0.382f);
            MainLeft.Add(Top);


            Image CarCostIcon = new Image();
            // A single-value Vector2 gives a square-proportioned size of 0.85 on both axes,
            // centred horizontally in the top part by the Center type.
            CarCostIcon.Rectangle.Size = new Vector2(0.85f);
            CarCostIcon.Rectangle.Position = new Vector2(0, 0.05f);
            CarCostIcon.Texture = Engine.Content.Load<Texture2D>(@"GUI\CarCost");
            CarCostIcon.Rectangle.X.Type = GUIValueTypes.Center;
            Top.Add(CarCostIcon);

            GUIElement Center = new GUIElement();
            Center.Rectangle.Position = new Vector2(0, 0.382f);
            Center.Rectangle.Size = new Vector2(1, 0.618f);
            MainLeft.Add(Center);


            // Two labels sit on the price image, money at y 0.57 and car price at y 0.32, both
            // measured with BeforeEnd; the local TextCost is reused for every label, so only the
            // fields keep each one.
            Lable TextCost = new Lable();
            TextCost.Color = Color.Black;
            TextCost.Text = Player.Money.ToString();
            TextCost.Rectangle.Position = new Vector2(0.5f, 0.57f);
            TextCost.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            CarCostIcon.Add(TextCost);
            PlayerMoney = TextCost;

            TextCost = new Lable();
            TextCost.Color = Color.Black;
            TextCost.Text = Player.Money.ToString();
            TextCost.Rectangle.Position = new Vector2(0.5f, 0.32f);
            TextCost.Rectangle.Y.Type = GUIValueTypes.BeforeEnd;
            CarCostIcon.Add(TextCost);
            CarCost = TextCost;


            // The CarCostIcon variable is reused here for the specification image in the lower
            // part of the left panel.
            CarCostIcon = new Image();
            CarCostIcon.Texture = Engine.Content.Load<Texture2D>(@"GUI\CarSpec");
            CarCostIcon.Rectangle.Size = new Vector2(0.85f, 0.9f);
            CarCostIcon.Rectangle.Position = new Vector2(0.075f, 0.05f);
            Center.Add(CarCostIcon);

            TextCost = new Lable();
            TextCost.Text = "Power: 300 hp";
            TextCost.Color = Color.Black;
            TextCost.Rectangle.Position = new Vector2(0.280f, 0.19f);
            Center.Add(TextCost);
            CarPower = TextCost;

            TextCost = new Lable();
            TextCost.Text = "Weight: 300 kg";
            TextCost.Color = Color.Black;
            TextCost.Rectangle.Position = new Vector2(0.280f, 0.29f);
            Center.Add(TextCost);
            CarWeight = TextCost;

            TextCost = new Lable();
            TextCost.Text = "Layout: front-wheel-drive";
            TextCost.Color = Color.Black;
            TextCost.Rectangle.Position = new Vector2(0.280f, 0.39f);
            Center.Add(TextCost);
            CarLayout = TextCost;

            // The local B is reused for each button, and Select and Buy are the only ones also
            // kept in fields.
            Button B;
            B = new Button();
            B.Text = "Back";
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0.02f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1236f);
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                if (BackEvent != null)
                    BackEvent(_E, null);
            };
            MainRight.Add(B);



            B = new Button();
            B.Text = "Select";
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0.02f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1236f);
            B.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                if (SelectCarEvent != null)
                    SelectCarEvent(_E, null);
            };
            MainRight.Add(B);
            Select = B;

            B = new Button();
            B.Text = "Buy";
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0.02f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1236f);
            // Buy takes the same size and offsets as Select with its own X and Y types, and starts
            // hidden, disabled and non-physical; LoadCar decides which of the two is shown.
            B.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            B.Rectangle.Y.Type = GUIValueTypes.AfterStart;
            B.Visible = false;
            B.Enable = false;
            B.Physical = false;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                // Checks the price of the car shown at click time, and equal money is enough; for
                // example, money 500 against price 800 opens the shortage dialog, while 800
                // against 800 opens the confirm dialog.
                if (Player.Money >= Engine.Cars.Prizes[SelectCar])
                {
                    CreateBuyMenu(MainRight);
                }
                else
                {
                    CreateNotEnoughCreditsMenu(MainRight);
                }
            };
            MainRight.Add(B);
            Buy = B;


            B = new Button();
            B.Text = "<<<";
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0.3f, 0.02f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1236f);
            B.Rectangle.X.Type = GUIValueTypes.AfterStart;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                PreviousCar();
            };
            MainRight.Add(B);

            B = new Button();
            B.Text = ">>>";
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0.3f, 0.02f);
            B.Rectangle.Size = new Vector2(0.2f, 0.1236f);
            B.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                NextCar();
            };
            MainRight.Add(B);
        }

        /// <summary>
        /// Меню при достаточном количестве денег для покупки
        /// </summary>
        void CreateBuyMenu(GUIElement _MainElement)
        {
            // The dialog is a child of the right panel, added after the other widgets there.
            BuyMenu = new GUIElement();
            _MainElement.Add(BuyMenu);

            Image Image = new Image();
            // Black at 30% alpha, added before the centred panel, which is half the width and 0.3
            // of the height.
            Image.Color = Color.Black * 0.3f;
            BuyMenu.Add(Image);

            Image = new Image();
            Image.Color = new Color(70, 151, 160);
            Image.Rectangle.Size = new Vector2(0.5f, 0.3f);
            Image.Rectangle.X.Type = GUIValueTypes.Center;
            Image.Rectangle.Y.Type = GUIValueTypes.Center;
            BuyMenu.Add(Image);

            Lable Text = new Lable();
            Text.Text = "Buy this car?";
            Text.Rectangle.X.Type = GUIValueTypes.Center;
            Text.Rectangle.Position = new Vector2(0, 0.2f);
            Image.Add(Text);

            Button B = new Button();
            B.Text = "Ok";
            B.Rectangle.Position = new Vector2(0.1f, 0.5f);
            B.Rectangle.Size = new Vector2(0.3f, 0.3f);
            B.Lable.Color = Color.Black;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                // BuyCar runs before the dialog is removed and repeats the money and ownership
                // checks itself.
                BuyCar();
                BuyMenu.ParentElement.Elements.Remove(BuyMenu);
            };
            Image.Add(B);


            B = new Button();
            B.Text = "Cancel";
            B.Rectangle.Position = new Vector2(0.6f, 0.5f);
            B.Rectangle.Size = new Vector2(0.3f, 0.3f);
            B.Lable.Color = Color.Black;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                 BuyMenu.ParentElement.Elements.Remove(BuyMenu);
           
            };
            Image.Add(B);
        }

        /// <summary>
        /// Меню при нехватке денег для покупки
        /// </summary>
        void CreateNotEnoughCreditsMenu(GUIElement _MainElement)
        {
            // Same layout as the buy dialog, with a single Ok button that only removes it.
            NotEnoughCreditsMenu = new GUIElement();
            _MainElement.Add(NotEnoughCreditsMenu);

            Image Image = new Image();
            Image.Color = Color.Black * 0.3f;
            NotEnoughCreditsMenu.Add(Image);

            Image = new Image();
            Image.Color = new Color(70, 151, 160);
            Image.Rectangle.Size = new Vector2(0.5f, 0.3f);
            Image.Rectangle.X.Type = GUIValueTypes.Center;
            Image.Rectangle.Y.Type = GUIValueTypes.Center;
            NotEnoughCreditsMenu.Add(Image);

            Lable Text = new Lable();
            Text.Text = "Not enough credits";
            Text.Rectangle.X.Type = GUIValueTypes.Center;
            Text.Rectangle.Position = new Vector2(0, 0.2f);
            Image.Add(Text);

            Button B = new Button();
            B.Text = "Ok";
            B.Rectangle.Position = new Vector2(0.35f, 0.5f);
            B.Rectangle.Size = new Vector2(0.3f, 0.3f);
            B.Lable.Color = Color.Black;
            B.ClickLeftEvent += delegate(GUIElement _E)
            {
                NotEnoughCreditsMenu.ParentElement.Elements.Remove(NotEnoughCreditsMenu);

            };
            Image.Add(B);


            B = new Button();
            B.Text = "Buy credits";
            B.Color = new Color(150,255,150);
            B.Rectangle.Position = new Vector2(0.45f, 0.5f);
            B.Rectangle.Size = new Vector2(0.5f, 0.3f);
            B.Lable.Color = Color.Black;

        }

        /// <summary>
        /// Загрузка предыдущей машины
        /// </summary>
        void PreviousCar()
        {
            // Wraps backwards: from 0 the index becomes -1 and is reset to CarsCount - 1, which is
            // 5 with six cars.
            SelectCar--;
            if (SelectCar < 0)
            {
                SelectCar = CarsCount - 1;
            }
            LoadCar();
        }

        /// <summary>
        /// Загрузка следующей машины
        /// </summary>
        void NextCar()
        {
            // Wraps forwards: from 5 the index becomes 6, which equals CarsCount, so it is reset
            // to 0.
            SelectCar++;
            if (SelectCar >= CarsCount)
            {
                SelectCar = 0;
            }
            LoadCar();
        }

        /// <summary>
        /// Загрузка машины
        /// </summary>
        void LoadCar()
        {
            // Stores the browsed index in the profile in memory; only BuyCar calls Save in this
            // class.
            Player.DefaultSelectCar = SelectCar;
            // Starts a fresh empty RaceCars list before the chosen car is loaded and placed at the
            // track start.
            Engine.RaceCars = new List<Car>();
            Engine.LookAtCar = Engine.LoadCar(SelectCar);
            Engine.LookAtCar.Physics.Brake = 1;
            Engine.Track.SetCarToStart(Engine.LookAtCar.Physics, true, 0);

            // The spec labels read from the loaded car's physics, and the price comes from
            // Engine.Cars.Prizes at the same index.
            PlayerMoney.Text = Player.Money.ToString();
            CarCost.Text = Engine.Cars.Prizes[SelectCar].ToString();
            CarPower.Text = Engine.LookAtCar.Physics.EnginePower.ToString() + " hp";
            CarWeight.Text = Engine.LookAtCar.Physics.M.ToString() + " kg";
            // Drive 0 shows four-wheel, 1 front-wheel and 2 rear-wheel; any other value leaves the
            // previous layout text unchanged.
            if (Engine.LookAtCar.Physics.Drive == 0)
                CarLayout.Text = "four-wheel-drive";
            if (Engine.LookAtCar.Physics.Drive == 1)
                CarLayout.Text = "front-wheel-drive";
            if (Engine.LookAtCar.Physics.Drive == 2)
                CarLayout.Text = "rear-wheel-drive";

            // Visible, Enable and Physical are switched together, so an owned car shows only
            // Select and an unowned one shows only Buy.
            if (Player.Cars.Contains(SelectCar))
            {
                Select.Visible = true;
                Select.Enable = true;
                Select.Physical = true;

                Buy.Visible = false;
                Buy.Enable = false;
                Buy.Physical = false;
            }
            else
            {
                Select.Visible = false;
                Select.Enable = false;
                Select.Physical = false;

                Buy.Visible = true;
                Buy.Enable = true;
                Buy.Physical = true;
            }
        }

        /// <summary>
        /// Покупкка машины
        /// </summary>
        void BuyCar()
        {
            // Returns without any change if the car costs more than the player has or is already
            // owned, so the same car cannot be bought twice.
            if (Player.Money < Engine.Cars.Prizes[SelectCar] || Player.Cars.Contains(SelectCar))
                return;

            // Example: money 1000 and price 800 leave 200; the car id is added to the profile and
            // the profile is saved.
            Player.Money -= Engine.Cars.Prizes[SelectCar];
            Player.Cars.Add(SelectCar);
            Player.Save();

            // Reloading refreshes the money label and, since the car is now owned, swaps Buy for
            // Select.
            LoadCar();
        }


    }
}
