/*
 * Builds the graphics options screen on the shared GUI: a background, a header band with tab
 * buttons, a separator strip, a left-half container, and a button that asks for automatic
 * performance configuration by raising AutomaticPerfomaceEvent. The Controls tab raises
 * ControlsEvent, Save & Exit goes through Back, and the PreBack override saves Engine.Options.
 * SetHigh takes a GUIElement, matching the ClickLeftEvent handler signature, and writes a fixed
 * set of quality settings into Engine.Options.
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
    public class OptionsGraphycs : GameMode
    {

        Car_Engine.EngineMain Engine;
        GUI.GUI GUI;

        /// <summary>
        /// Both events are raised with this screen as sender and null EventArgs, so handlers must
        /// not read the args.
        /// </summary>
        public event EventHandler ControlsEvent;
        public event EventHandler AutomaticPerfomaceEvent;








        /// <summary>
        /// The fields are assigned first because CreateGUI uses GUI directly.
        /// </summary>
        public OptionsGraphycs(EngineMain _Engine, GUI.GUI _GUI)
        {
            Engine = _Engine;
            this.GUI = _GUI;

            CreateGUI();
            LoadGameScene();
        }



        void CreateGUI()
        {
            // The GUI is shared, so it is reset before this screen is built.
            GUI.Reset();

            Image E;
            Lable L;
            Button B;

            E = new Image();
            E.Color = new Color(70, 151, 160);
            GUI.MainElement.Add(E);

            E = new Image();
            E.Color = new Color(70, 151, 160);
            // A second layer in the same colour, 1 wide and 0.15 tall, forms the header band above
            // the separator at 0.15.
            E.Rectangle.Size = new Vector2(1, 0.15f);
            GUI.MainElement.Add(E);

            L = new Lable();
            L.Text = "Graphics";
            L.Scale = 2;
            L.Rectangle.Position = new Vector2(0.05f, .02f);
            GUI.MainElement.Add(L);

            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(.475f, .025f);
            B.Rectangle.Size = new Vector2(.125f, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Grpahycs";
            // GreenYellow marks Graphics as the current tab, and it gets no click handler.
            B.Color = Color.GreenYellow;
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
            // The null check stops a click from throwing when nobody has subscribed to
            // ControlsEvent.
            B.ClickLeftEvent += (GUIElement _e) => { if (ControlsEvent != null) ControlsEvent(this, null); };
            GUI.MainElement.Add(B);

            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(.8f, .025f);
            // 1f/6 is float division, about 0.167; the integer expression 1/6 would give a width
            // of 0.
            B.Rectangle.Size = new Vector2(1f/6, .1f);
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Save & Exit";
            B.ClickLeftEvent += (GUIElement _E) => Back();
            GUI.MainElement.Add(B);



            E = new Image();
            E.Rectangle.Position = new Vector2(0, 0.15f);
            E.Rectangle.Size = new Vector2(1, .01f);
            E.Mover.Moveble = false;
            E.Resizer.Resizeble = false;
            GUI.MainElement.Add(E);



            //------------------------



            E = new Image();
            E.Rectangle.Position = new Vector2(0, 0.16f);
            // A strip 0.005 wide and 0.84 tall, running from 0.16 down to 1.0, with X measured as
            // Center.
            E.Rectangle.Size = new Vector2(.005f, 0.84f);
            E.Rectangle.X.Type = GUIValueTypes.Center;
            E.Mover.Moveble = false;
            E.Resizer.Resizeble = false;


            //---------------

            GUIElement Left_GUIElement = new GUIElement();
            Left_GUIElement.Rectangle.Position = new Vector2(0, .16f);
            // The container covers the left half below the header: width 0.5, height 0.84 starting
            // at 0.16.
            Left_GUIElement.Rectangle.Size = new Vector2(.5f, .84f);
            GUI.MainElement.Add(Left_GUIElement);

            L = new Lable();
            L.Text = "Simple";
            L.Rectangle.Position = new Vector2(0, .025f);
            L.Rectangle.X.Type = GUIValueTypes.Center;

            B = new Button();
            B.Lable.Color = Color.Black;
            B.Rectangle.Position = new Vector2(0, 0.5f);
            B.Rectangle.Size = new Vector2(.375f, .1f);
            B.Rectangle.X.Type = GUIValueTypes.Center;
            B.Resizer.Resizeble = false;
            B.Mover.Moveble = false;
            B.Text = "Start automatic configuration";
            // Only the event is raised here; the subscriber carries out the configuration.
            B.ClickLeftEvent += (GUIElement _E) => { if (AutomaticPerfomaceEvent != null) AutomaticPerfomaceEvent(this,null); };
            GUI.MainElement.Add(B);
        }

        void LoadGameScene()
        {
        }

        /// <summary>
        /// Changes live only in Engine.Options until this Save call, made on the way out through
        /// Back.
        /// </summary>
        protected override void PreBack()
        {
            Engine.Options.Save();
        }

        void SetHigh(GUIElement _E)
        {
                // Every setting here is a fixed value: DrawWheelsTrace is turned off, the track
                // quality level is set to 1, and the map, particle and all reflection flags are
                // turned on.
                Engine.Options.TrackQualityLavel = 1;
                Engine.Options.DrawWheelsTrace = false;
                Engine.Options.MapObjects = true;
                Engine.Options.Particles = true;
                Engine.Options.Reflections = true;
                Engine.Options.ReflectionsTrack = true;
                Engine.Options.ReflectionsCars = true;
                Engine.Options.ReflectionsBigScreen = true;
                Engine.Options.MapTexturing = true;
        }


    }
}
