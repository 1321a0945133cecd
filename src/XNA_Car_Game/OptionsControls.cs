/*
 * Builds the controls options screen on the shared GUI: a tinted background, a header with tab
 * buttons, three clickable steering previews (accelerometer, digital, analog) and two framed
 * radio-button groups that choose analog or digital input for the brake and gas triggers. Every
 * click writes straight into Engine.Options, and SetControlsMetod keeps the three preview
 * highlights in step with the chosen steering method. The options are written to storage only in
 * PreBack, on the way out through Save & Exit. The Graphics tab button raises GraphycsEvent and
 * does nothing else, so the subscriber decides which screen comes next.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using GUI;
using Car_Engine;


namespace XNA_Car_Game
{
    class OptionsControls : GameMode
    {

        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;



        /// <summary>
        /// The preview images are kept in fields so SetControlsMetod can recolour them after
        /// CreateGUI has built them.
        /// </summary>
        Image Accelerometer;
        Image Digital;
        Image Analog;

        /// <summary>
        /// Raised with this screen as sender and null EventArgs, so handlers must not read the
        /// args.
        /// </summary>
        public event EventHandler GraphycsEvent;







        /// <summary>
        /// Both fields must be set before CreateGUI runs, because it loads textures through
        /// Engine.Content and builds on GUI.
        /// </summary>
        public OptionsControls(EngineMain _Engine, GUI.GUI _GUI)
        {
            Engine = _Engine;
            GUI = _GUI;
            
            CreateGUI();
            LoadGameScene();
        }

        void CreateGUI()
        {
            // The GUI is shared with other screens, so it is reset before this screen's elements
            // are added.
            GUI.Reset();

            Image E;
            Lable L;
            Button B;

            Texture2D Texture_Controls_Accelerometer = Engine.Content.Load<Texture2D>("GUI\\Controls\\Acc");
            Texture2D Texture_Controls_Digital = Engine.Content.Load<Texture2D>("GUI\\Controls\\Dig");
            Texture2D Texture_Controls_Analog = Engine.Content.Load<Texture2D>("GUI\\Controls\\Anal");

            E = new Image();
            E.Color = new Color(70, 151, 160);
            E.Physical = false;

            GUI.MainElement.Add(E);

            E = new Image();
            // Multiplying a Color by 0.6 scales all four channels, alpha included, giving roughly
            // (42, 91, 96) at alpha 153, a see-through layer over the solid one.
            E.Color = new Color(70,151,160) * 0.6f;
            GUI.MainElement.Add(E);

            L = new Lable();
            L.Text = "Controls";
            L.Scale = 2;
            L.Rectangle.Position = new Vector2(0.05f, .02f);
            GUI.MainElement.Add(L);

            B = new Button();
            B.Lable.Color = Color.Black;
            // Positions and sizes are fractions, so the tabs sit side by side; for example 0.8 +
            // 1/6 ≈ 0.967 keeps the Save & Exit button within the 1.0 width.
            B.Rectangle.Position = new Vector2(.475f, .025f);
            B.Rectangle.Size = new Vector2(.125f, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Grpahycs";
            // The null check stops a click from throwing when nobody has subscribed to
            // GraphycsEvent.
            B.ClickLeftEvent += (GUIElement _e) => { if (GraphycsEvent != null) GraphycsEvent(this, null); };
            GUI.MainElement.Add(B);

            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(.475f, .025f);
            B.Rectangle.Size = new Vector2(.125f, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Interface";


            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(.625f, .025f);
            B.Rectangle.Size = new Vector2(.125f, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Controls";
            // GreenYellow marks Controls as the current tab, and it gets no click handler because
            // this is already that screen.
            B.Color = Color.GreenYellow;
            GUI.MainElement.Add(B);

            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(.8f, .025f);
            B.Rectangle.Size = new Vector2(1f / 6f, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Save & Exit";
            // The exit goes through GameMode's Back, and the PreBack override below saves the
            // options.
            B.ClickLeftEvent += (GUIElement _E) => Back();
            GUI.MainElement.Add(B);



            // This thin full-width strip at height 0.15 divides the header from the content.
            E = new Image();
            E.Rectangle.Position = new Vector2(0, 0.15f);
            E.Rectangle.Size = new Vector2(1, .01f);
            E.Mover.Moveble = false;
            E.Resizer.Resizeble = false;
            GUI.MainElement.Add(E);

            E = new Image();
            E.Texture = Texture_Controls_Accelerometer;
            E.Rectangle.Position = new Vector2(0.025f, 0.2f);
            // Each preview is 0.3 by 0.375 (0.2 by 0.25 times 1.5), so at x = 0.025, 0.35 and
            // 0.675 the three span 0.025 to 0.975 with 0.025 gaps.
            E.Rectangle.Size = new Vector2(0.2f, 0.25f) * 1.5f;
            // Only unselected previews are greyed here; the selected one keeps the Image default
            // colour until SetControlsMetod first sets it to Wheat.
            if (Engine.Options.Controls != ControlsMetod.Accelerometer)
                E.Color = Color.Gray;
            E.ClickLeftEvent += (GUIElement _E) => { SetControlsMetod( ControlsMetod.Accelerometer); };
            GUI.MainElement.Add(E);
            Accelerometer = E;


            E = new Image();
            E.Texture = Texture_Controls_Digital;
            E.Rectangle.Position = new Vector2(0.35f, 0.2f);
            E.Rectangle.Size = new Vector2(0.2f, 0.25f) * 1.5f;
            if (Engine.Options.Controls != ControlsMetod.Digital)
                E.Color = Color.Gray;
            E.ClickLeftEvent += (GUIElement _E) => { SetControlsMetod(ControlsMetod.Digital); };
            GUI.MainElement.Add(E);
            Digital = E;


            E = new Image();
            E.Texture = Texture_Controls_Analog;
            E.Rectangle.Position = new Vector2(0.675f, 0.2f);
            E.Rectangle.Size = new Vector2(0.2f, 0.25f) * 1.5f;
            if (Engine.Options.Controls != ControlsMetod.Analog)
                E.Color = Color.Gray;
            E.ClickLeftEvent += (GUIElement _E) => { SetControlsMetod(ControlsMetod.Analog); };
            GUI.MainElement.Add(E);
            Analog = E;

    //----------------------------------------

            GUIElement LeftTrigger_E = new GUIElement();
            // The brake group is a 0.2 by 0.2 container whose frame, label and radio buttons are
            // its children.
            LeftTrigger_E.Rectangle.Position = new Vector2(0.1f, 0.6f);
            LeftTrigger_E.Rectangle.Size = new Vector2(0.2f, 0.2f);
            GUI.MainElement.Add(LeftTrigger_E);

            Frame F = new Frame();
            LeftTrigger_E.Add(F);

            L = new Lable();
            L.Text = "Brake";
            L.Rectangle.Position = new Vector2(0.1f, 0.01f);
            L.Color = Color.White;
            LeftTrigger_E.Add(L);

            RadioButton RB = new RadioButton();
            RB.Text = "Analog  ";
            RB.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            RB.Rectangle.Position = new Vector2(0.05f, 0.3f);
            // Exactly one of the two brake buttons starts checked, because their conditions are
            // the true and false cases of AnalogBrake.
            if (Engine.Options.AnalogBrake == true)
                RB.Checked = true;
            RB.CheckedChangeEvent += (RadioButton _RB, bool _Cheked) =>
                {
                    // Only the checked notification writes the option; the false notification for
                    // the other button changes nothing, since the button being checked has already
                    // set the value.
                    if (_Cheked == true)
                        Engine.Options.AnalogBrake = true;
                };
            LeftTrigger_E.Add(RB);

            RB = new RadioButton();
            RB.Text = "Digital ";
            RB.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            RB.Rectangle.Position = new Vector2(0.05f, 0.6f);
            if (Engine.Options.AnalogBrake == false)
                RB.Checked = true;
            RB.CheckedChangeEvent += (RadioButton _RB, bool _Cheked) =>
            {
                if (_Cheked == true)
                    Engine.Options.AnalogBrake = false;
            };
            LeftTrigger_E.Add(RB);

            //-------------

            GUIElement RightTrigger_E = new GUIElement();
            // The gas group copies the brake layout, shifted right to x = 0.35, and is bound to
            // AnalogGas instead of AnalogBrake.
            RightTrigger_E.Rectangle.Position = new Vector2(0.35f, 0.6f);
            RightTrigger_E.Rectangle.Size = new Vector2(0.2f, 0.2f);
            GUI.MainElement.Add(RightTrigger_E);

            F = new Frame();
            RightTrigger_E.Add(F);

            L = new Lable();
            L.Text = "Gas";
            L.Rectangle.Position = new Vector2(0.1f, 0.01f);
            L.Color = Color.White;
            RightTrigger_E.Add(L);

            RB = new RadioButton();
            RB.Text = "Analog  ";
            RB.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            RB.Rectangle.Position = new Vector2(0.05f, 0.3f);
            if (Engine.Options.AnalogGas == true)
                RB.Checked = true;
            RB.CheckedChangeEvent += (RadioButton _RB, bool _Cheked) =>
            {
                // As with the brake, only the button that becomes checked writes AnalogGas.
                if (_Cheked == true)
                    Engine.Options.AnalogGas = true;
            };
            RightTrigger_E.Add(RB);

            RB = new RadioButton();
            RB.Text = "Digital ";
            RB.Rectangle.X.Type = GUIValueTypes.BeforeEnd;
            RB.Rectangle.Position = new Vector2(0.05f, 0.6f);
            if (Engine.Options.AnalogGas == false)
                RB.Checked = true;
            RB.CheckedChangeEvent += (RadioButton _RB, bool _Cheked) =>
            {
                if (_Cheked == true)
                    Engine.Options.AnalogGas = false;
            };
            RightTrigger_E.Add(RB);
        }

        void LoadGameScene()
        {
	
        }



        /// <summary>
        /// Changes made on this screen live only in Engine.Options until this single Save call.
        /// </summary>
        protected override void PreBack()
        {
            Engine.Options.Save();
        }


        /// <summary>
        /// This sets the steering option and then recolours all three previews, so the chosen one
        /// is Wheat and the others are Gray; for example Analog lights Analog and greys
        /// Accelerometer and Digital. It depends on CreateGUI having filled the three image fields.
        /// </summary>
        void SetControlsMetod(ControlsMetod _Metod)
        {
            Engine.Options.Controls = _Metod;


            if (_Metod == ControlsMetod.Accelerometer)
                Accelerometer.Color = Color.Wheat;
            else
                Accelerometer.Color = Color.Gray;

            if (_Metod == ControlsMetod.Analog)
                Analog.Color = Color.Wheat;
            else
                Analog.Color = Color.Gray;

            if (_Metod == ControlsMetod.Digital)
                Digital.Color = Color.Wheat;
            else
                Digital.Color = Color.Gray;

            
        }







    }
}
