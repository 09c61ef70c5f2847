/*
 * Runs a 1280x720 XNA game in which the player opens pairs of hotel windows on a 7-by-3 grid to
 * rescue people while killers hide among them. Update and Draw dispatch on the current state: a
 * short load delay, then the title, intro, help and play screens. Every screen change goes through
 * FadeTo and FadeScreen, which fade to black, switch the state and run Init_Title or Init_Level at
 * full black. During play, picking two windows slides their glass open. Window_Move then calls
 * Live_Or_Die to score the pair, Big_Move animates the two cards to a tally and checks for a win
 * or loss, and closing the windows calls Killer_Move to shuffle the killers. Input comes from one
 * primary pad with per-button latches, while music, trial-mode unlock prompts and message boxes
 * run alongside every state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Hotel_Danger
{
    /// <summary>
    /// Holds all game state as fields shared by the update and draw paths. Program.Main creates a
    /// single instance and runs it.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Latest state of the pad being read; each *_Nav method overwrites it before using it.
        /// </summary>
        GamePadState Control;

        /// <summary>
        /// Screen currently updated and drawn. It starts on the loading screen and is switched by
        /// FadeScreen once a fade reaches full black.
        /// </summary>
        state State = state.Load;
        /// <summary>
        /// Screen requested by FadeTo; FadeScreen applies it once the overlay reaches full black.
        /// </summary>
        state TargetState;

        /// <summary>
        /// Pending message-box request, filled by Error_Call and consumed by Error_Show. While Show
        /// is set, Update skips all screen input.
        /// </summary>
        error Error = new error();

        SpriteFont Font;

        AudioEngine MyAudioEngine;
        WaveBank MyWaveBank;
        SoundBank MySoundBank;

        /// <summary>
        /// Cue currently in use. Play_Music replaces it with a fresh cue from the playlist whenever
        /// it is not playing.
        /// </summary>
        Cue Music;
        string[] Tracks = new string[] { "track0", "track1", "track2", "track3", "track4", "track5" };
        /// <summary>
        /// Index in Playlist of the next cue to start; wraps to 0 after the last entry.
        /// </summary>
        int Track;
        List<string> Playlist;

        /// <summary>
        /// Face cards 1 to 20. A window holding person number n shows image_people[n - 1], and
        /// Saved and Killed store that zero-based index.
        /// </summary>
        Texture2D[] image_people = new Texture2D[20];
        Texture2D image_title;
        Texture2D image_help;
        Texture2D image_box;
        Texture2D image_control_lb;
        Texture2D image_control_a;
        Texture2D image_control_b;
        Texture2D image_control_x;
        Texture2D image_control_y;
        Texture2D image_control_back;

        /// <summary>
        /// True while the title waits for Start on any pad. False once a pad has been chosen and
        /// the main menu shows.
        /// </summary>
        bool Press_Start = true;
        bool Music_Is_On = true;
        /// <summary>
        /// Edge latches. Each is set when its button fires and cleared only when the button is seen
        /// released, so holding a button acts once, even across a screen change.
        /// </summary>
        bool Back_Pressed;
        bool LB_Pressed;
        bool A_Pressed;
        bool B_Pressed;

        /// <summary>
        /// Zero-based index of the pad that pressed Start; all later input and message boxes use
        /// it.
        /// </summary>
        int Primary_Pad;
        /// <summary>
        /// Alpha of the black overlay (0 to 255) and the level it is heading toward. Screen input
        /// is only read while both are 0.
        /// </summary>
        int Fade;
        int FadeTarget;
        /// <summary>
        /// Number of Update calls to wait before loading textures, so LOADING is drawn for a few
        /// frames first.
        /// </summary>
        int Load_Wait = 3;

        /// <summary>
        /// Phase fed to Math.Sin for the pulsing prompts, giving a scale of 0.75 plus or minus
        /// 0.05.
        /// </summary>
        float Pulse;
        Color Text_Color = Color.Black;

        /// <summary>
        /// Movement latch. Any move sets it; it clears only when all D-pad directions are released
        /// and the left stick reads exactly zero.
        /// </summary>
        bool Move_Pressed;
        /// <summary>
        /// True from the moment a second window is picked until the reveal resolves. Movement and
        /// new selections are blocked meanwhile.
        /// </summary>
        bool Reveal;
        bool Win;
        bool Lose;

        /// <summary>
        /// People is set to 21 - Killers, so people and killers together fill all 21 windows.
        /// </summary>
        int People;
        int Killers;
        int Total_Selected;
        int Total_Safe;
        int Total_Dead;
        /// <summary>
        /// Rescues needed to clear a level; Init_Level sets it to 10.
        /// </summary>
        int Need_To_Save;
        int Level;

        /// <summary>
        /// Occupant of each window, indexed [column 0-6, row 0-2]: 0 is empty, 1-20 is a person
        /// card number, and 99 is a killer.
        /// </summary>
        int[,] Window_Person = new int[7, 3];
        bool[,] Window_Selected = new bool[7, 3];

        /// <summary>
        /// Horizontal shift of the glass in selected windows. 0 is closed and -image_window.Width /
        /// 2 is open; Window_Move eases the offset toward the target.
        /// </summary>
        float Window_Offset;
        float Window_Offset_Target;

        Texture2D image_killer;
        Texture2D image_intro;
        Texture2D image_window;
        Texture2D image_building;
        Texture2D image_pointer;
        Texture2D image_glass;
        Texture2D image_shadow;
        Texture2D image_blank;
        Texture2D image_big_a;
        Texture2D image_detective;
        Texture2D image_big_b;

        /// <summary>
        /// Grid cell under the cursor, with X in 0-6 and Y in 0-2. It is stored as floats and cast
        /// to int for indexing.
        /// </summary>
        Vector2 Pointer;
        List<int> Saved;
        List<int> Killed;
        /// <summary>
        /// Top-left anchors of the saved and dead tallies, which lay cards out five per row at
        /// Final_Scale.
        /// </summary>
        Vector2 Safe = new Vector2(840, 110);
        Vector2 Dead = new Vector2(840, 456);
        float Final_Scale = 0.22f;
        /// <summary>
        /// The two revealed cards, which fly out of their windows, pause, and then fly to their
        /// final spot. Index 0 is the first selected window in column-major scan order; index 1 is
        /// the second.
        /// </summary>
        MovingSprite[] Big = new MovingSprite[2];
        /// <summary>
        /// Frames elapsed in the lose overlay, counting up to Red_Fade_Max. The overlay alpha is
        /// Lerp(0, 200, Red_Fade / Red_Fade_Max).
        /// </summary>
        float Red_Fade;
        float Red_Fade_Max = 120;
        /// <summary>
        /// Counts down from Win_Counter_Max to 0 after a win, driving the detective's slide in.
        /// </summary>
        float Win_Counter;
        float Win_Counter_Max = 20;


        #region Main
        /// <summary>
        /// Requests a 1280x720 back buffer, which all the hard-coded screen coordinates assume.
        /// Also adds the gamer services component that the Guide and Gamer calls rely on.
        /// </summary>
        public Game1() : base()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));
        }
        #endregion

        protected override void Initialize()
        {
            // Builds the XACT engine and banks from the compiled audio project. Music starts as an
            // unplayed cue, so Play_Music can test IsPlaying before any playlist entry has
            // started.
            MyAudioEngine = new AudioEngine(@"Content\audio.xgs");
            MyWaveBank = new WaveBank(MyAudioEngine, @"Content\Wave Bank.xwb");
            MySoundBank = new SoundBank(MyAudioEngine, @"Content\Sound Bank.xsb");
            Music = MySoundBank.GetCue("track0");
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Only the font is loaded here; Load loads every texture later, after LOADING has been
            // drawn.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Font = Content.Load<SpriteFont>("Font");
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Any open message box is polled first; when it closes, Error.Show drops and input
            // resumes in the same call.
            if (Error.Show)
                Error_Show();
            if (!Error.Show && !Guide.IsVisible)
            {
                // Screen input runs only while no fade is in progress. A button that starts a fade
                // therefore cannot fire again before the new screen appears, and Load stops being
                // called once it has started its own fade.
                if ((Fade == 0) && (FadeTarget == 0))
                {
                    if (State == state.Load)
                        Load();
                    else if (State == state.Title)
                        Title_Nav();
                    else if (State == state.Intro)
                        Intro_Nav();
                    else if (State == state.Help)
                        Help_Nav();
                    else
                        Play_Nav();
                }
            }

            // Music waits until the title has been initialised, because Playlist is built by
            // Init_Title.
            if (State != state.Load)
                Play_Music();

            // XACT needs an Update every frame to advance cues and keep IsPlaying current.
            MyAudioEngine.Update();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.White);

            spriteBatch.Begin();

            // LOADING is centred using the string's width and the height of a digit as its origin.
            if (State == state.Load)
                spriteBatch.DrawString(Font, "LOADING", new Vector2(1280 / 2, 720 / 2), Text_Color, 0, new Vector2(Font.MeasureString("LOADING").X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            else if (State == state.Title)
                Title_Draw();
            else if (State == state.Intro)
                Intro_Draw();
            else if (State == state.Help)
                Help_Draw();
            else
                Play_Draw();

            // Fade steps and state switches advance here, once per drawn frame. The overlay is
            // drawn on top of whatever screen was just drawn.
            FadeScreen();
            if (Fade > 0)
                spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, Fade));
            spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Counts Load_Wait down over successive updates (3, 2, 1, 0). On the update that reaches 0
        /// it loads every texture and starts the fade to the title, which stops Update from calling
        /// Load again.
        /// </summary>
        private void Load()
        {
            if (Load_Wait > 0)
                Load_Wait--;
            if (Load_Wait == 0)
            {
                image_title = Content.Load<Texture2D>("title");
                image_help = Content.Load<Texture2D>("help");
                image_box = Content.Load<Texture2D>("box");
                image_control_a = Content.Load<Texture2D>("control_a");
                image_control_b = Content.Load<Texture2D>("control_b");
                image_control_x = Content.Load<Texture2D>("control_x");
                image_control_y = Content.Load<Texture2D>("control_y");
                image_control_lb = Content.Load<Texture2D>("control_lb");
                image_control_back = Content.Load<Texture2D>("back");
                image_killer = Content.Load<Texture2D>("killer");
                image_intro = Content.Load<Texture2D>("intro");
                image_window = Content.Load<Texture2D>("window");
                image_building = Content.Load<Texture2D>("building");
                image_pointer = Content.Load<Texture2D>("pointer");
                image_glass = Content.Load<Texture2D>("glass");
                image_shadow = Content.Load<Texture2D>("shadow");
                image_blank = Content.Load<Texture2D>("blank");
                image_big_a = Content.Load<Texture2D>("big_a");
                image_big_b = Content.Load<Texture2D>("big_b");
                image_detective = Content.Load<Texture2D>("detective");

                // Loads card1 to card20 into slots 0 to 19.
                for (int Person = 0; Person < image_people.Length; Person++)
                    image_people[Person] = Content.Load<Texture2D>("card" + (Person + 1).ToString());

                Init_Game();
                FadeTo(state.Title);
            }
        }

        private void Init_Game()
        {
        }

        /// <summary>
        /// Resets to level 0 with one killer, so the first Init_Level produces level 1 with two
        /// killers. Also reshuffles the music for this visit to the title.
        /// </summary>
        private void Init_Title()
        {
            Level = 0;
            Killers = 1;
            Create_Playlist();
            State = state.Title;
        }

        /// <summary>
        /// Builds a fresh board. It runs when a fade into Play completes, both from the intro and
        /// after a win.
        /// </summary>
        private void Init_Level()
        {
            Big[0] = new MovingSprite();
            Big[1] = new MovingSprite();
            Win_Counter = Win_Counter_Max;
            Red_Fade = 0;
            // Each level adds one killer, up to 10. People therefore falls from 19 at level 1 to
            // 11 from level 9 onward.
            Level++;
            if (Killers < 10)
                Killers++;
            Win = Lose = false;
            People = 21 - Killers;

            //Randomly choose people
            List<int> Unchosen = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
            // Draws People distinct card numbers without replacement. Each pick takes a random
            // index into the shrinking Unchosen list and removes that entry.
            List<int> Chosen = new List<int>();
            int Index;
            int Person;
            for (Person = 0; Person < People; Person++)
            {
                Index = MyMath.GetRandomInteger(0, Unchosen.Count - 1);
                Chosen.Add(Unchosen[Index]);
                Unchosen.RemoveAt(Index);
            }

            //Create locations
            List<Vector2> Where = new List<Vector2>();
            // Lists all 21 cells. People and then killers take random cells out of this list, so
            // the two loops empty it and every cell from the previous level is overwritten.
            for (int X = 0; X < 7; X++)
                for (int Y = 0; Y < 3; Y++)
                    Where.Add(new Vector2(X, Y));

            //Randomly place people
            for (Person = 0; Person < Chosen.Count; Person++)
            {
                Index = MyMath.GetRandomInteger(0, Where.Count - 1);
                Window_Person[(int)Where[Index].X, (int)Where[Index].Y] = Chosen[Person];
                Where.RemoveAt(Index);
            }

            //Randomly place killers
            for (Person = 0; Person < Killers; Person++)
            {
                Index = MyMath.GetRandomInteger(0, Where.Count - 1);
                // 99 marks a killer throughout the play logic.
                Window_Person[(int)Where[Index].X, (int)Where[Index].Y] = 99;
                Where.RemoveAt(Index);
            }

            //Destroy selected windows
            Window_Selected = new bool[7, 3];

            //Reset
            Pointer = new Vector2(0, 0);
            Total_Selected = 0;
            Total_Safe = 0;
            Total_Dead = 0;
            Saved = new List<int>();
            Killed = new List<int>();
            Window_Offset = 0;
            Window_Offset_Target = 0;
            Need_To_Save = 10;

            Reveal = false;
            State = state.Play;
        }

        /// <summary>
        /// Handles title input. Before a pad is chosen it watches all four pads; afterwards only
        /// Primary_Pad drives the menu.
        /// </summary>
        private void Title_Nav()
        {
            int I;
            if (!Press_Start)
            {
                Control = GamePad.GetState((PlayerIndex)Primary_Pad);
                // LB toggles music. Turning it off stops the current cue at once; turning it back
                // on lets Play_Music start the next track on its next call.
                if (Control.Buttons.LeftShoulder == ButtonState.Released) LB_Pressed = false;
                if (Control.Buttons.LeftShoulder == ButtonState.Pressed && !LB_Pressed)
                {
                    if (Music_Is_On)
                    {
                        Music_Is_On = false;
                        if (Music.IsPlaying)
                            Music.Stop(AudioStopOptions.Immediate);
                    }
                    else
                        Music_Is_On = true;
                    MySoundBank.PlayCue("click");
                    LB_Pressed = true;
                }

                if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                // A on the title goes to the intro. A_Pressed stays set, so the same hold does not
                // also skip the intro.
                if (Control.Buttons.A == ButtonState.Pressed && !A_Pressed)
                {
                    MySoundBank.PlayCue("click");
                    FadeTo(state.Intro);
                    A_Pressed = true;
                }

                // X has no latch, but the fade it starts stops Update calling Title_Nav until the
                // help screen is up.
                if (Control.Buttons.X == ButtonState.Pressed)
                {
                    MySoundBank.PlayCue("click");
                    FadeTo(state.Help);
                }

                if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
                // In trial mode, B opens the marketplace only for a profile on this pad that is
                // signed in to LIVE and allowed to buy content. Otherwise a message box explains
                // what is needed.
                if (Control.Buttons.B == ButtonState.Pressed && !B_Pressed)
                {
                    if (Control.Buttons.B == ButtonState.Pressed && !Guide.IsVisible && Guide.IsTrialMode)
                    {
                        if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                        {
                            MySoundBank.PlayCue("click");
                            Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                        }
                        else
                            Error_Call((PlayerIndex)Primary_Pad,
                                       "MESSAGE FOR PLAYER " + (Primary_Pad + 1).ToString(),
                                       "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.",
                                       new List<string> { "Ok" },
                                       MessageBoxIcon.Alert);
                    }
                    B_Pressed = true;
                }

                // Back returns to the Start prompt. Back_Pressed keeps the same press from being
                // read there as an exit.
                if (Control.Buttons.Back == ButtonState.Pressed)
                {
                    Press_Start = true;
                    MySoundBank.PlayCue("click");
                    Back_Pressed = true;
                }
            }
            else
            {
                //Select Pad
                if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Released &&
                    GamePad.GetState(PlayerIndex.Two).Buttons.Back == ButtonState.Released &&
                    GamePad.GetState(PlayerIndex.Three).Buttons.Back == ButtonState.Released &&
                    GamePad.GetState(PlayerIndex.Four).Buttons.Back == ButtonState.Released)
                    Back_Pressed = false;

                // Exit on Back is armed only after every pad has released Back. Pads are then
                // checked in index order: the first with Start held becomes Primary_Pad, and Back
                // on a pad reached before any Start quits the game.
                if (!Back_Pressed)
                {
                    for (I = 0; I < 4; I++)
                    {
                        Control = GamePad.GetState((PlayerIndex)I);
                        if (Control.Buttons.Start == ButtonState.Pressed)
                        {
                            Press_Start = false;
                            Primary_Pad = I;
                            MySoundBank.PlayCue("click");
                            break;
                        }
                        if (Control.Buttons.Back == ButtonState.Pressed)
                            Exit();
                    }
                }

                // Pulse only advances here while the Start prompt is showing.
                Pulse += 0.1f;
                if (Pulse >= 360f) Pulse -= 360f;
            }
        }

        /// <summary>
        /// Draws the title, then either the pulsing PRESS START or the menu. The Back hint reads
        /// Exit or Back to match what Back does in each mode.
        /// </summary>
        private void Title_Draw()
        {
            spriteBatch.Draw(image_title, Vector2.Zero, Color.White);

            if (Press_Start)
                spriteBatch.DrawString(Font, "PRESS START", new Vector2(540, 505), Text_Color, 0, new Vector2(Font.MeasureString("PRESS START").X / 2, Font.MeasureString("0").Y / 2), 0.75f + (float)(Math.Sin(Pulse) / 20), SpriteEffects.None, 0);
            else
                Draw_Main_Menu();

            // Bottom hints are centred vertically 36 px above the bottom edge; the unlock hint is
            // right-aligned to x 705.
            spriteBatch.Draw(image_control_back, new Vector2(64, 720 - 36 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            if (Press_Start)
                spriteBatch.DrawString(Font, "Exit", new Vector2(64 + image_control_back.Width, 720 - 36 - image_control_back.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(Font, "Back", new Vector2(64 + image_control_back.Width, 720 - 36 - image_control_back.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            if (!Press_Start && Guide.IsTrialMode)
            {
                spriteBatch.Draw(image_control_b, new Vector2(705 - image_control_b.Width, 720 - 36 - image_control_b.Height / 2), null, Color.White, 0, new Vector2(0, image_control_b.Height / 2), 1, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(705 - image_control_b.Width - Font.MeasureString("Unlock Full Game").X, 720 - 36 - image_control_b.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// The intro waits for a fresh A press. FadeTo(Play) then leads FadeScreen to call
        /// Init_Level, which builds level 1.
        /// </summary>
        private void Intro_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
            if (Control.Buttons.A == ButtonState.Pressed && !A_Pressed)
            {
                MySoundBank.PlayCue("click");
                FadeTo(state.Play);
                A_Pressed = true;
            }
        }

        private void Intro_Draw()
        {
            spriteBatch.Draw(image_intro, Vector2.Zero, Color.White);
            spriteBatch.Draw(image_control_a, new Vector2(64, 720 - 36 - image_control_a.Height / 2), null, Color.White, 0, new Vector2(0, image_control_a.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Ok", new Vector2(64 + image_control_a.Width, 720 - 36 - image_control_a.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Runs the play logic each frame. It reads the primary pad and handles movement,
        /// selection, unlock and return input. It then advances the card and window animations and
        /// the win and lose timers even when input is locked.
        /// </summary>
        private void Play_Nav()
        {
            // A disconnected pad raises a message box. Update then stops calling Play_Nav until
            // the box is dismissed, which also pauses the animations.
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);

            //Disconnection
            if (Control.IsConnected)
            {
                //Trial mode limit
                if (!Guide.IsTrialMode || Level < 4)
                {
                    //Movement
                    if ((!Reveal && Window_Offset == 0) && Window_Offset_Target == 0)
                    {
                        //Gamepad Reset
                        if (Control.DPad.Left == ButtonState.Released &&
                            Control.DPad.Right == ButtonState.Released &&
                            Control.DPad.Up == ButtonState.Released &&
                            Control.DPad.Down == ButtonState.Released &&
                            Control.ThumbSticks.Left == Vector2.Zero)
                            Move_Pressed = false;

                        //Gamepad Move
                        if (!Move_Pressed)
                        {
                            // Each direction is tested separately, so a diagonal stick moves on
                            // both axes in one step. The cursor wraps at the grid edges: left from
                            // column 0 goes to column 6, and up from row 0 goes to row 2.
                            if (Control.DPad.Left == ButtonState.Pressed || Control.ThumbSticks.Left.X < 0)
                            {
                                Pointer.X--;
                                if (Pointer.X < 0) Pointer.X = 6;
                                MySoundBank.PlayCue("move");
                                Move_Pressed = true;
                            }
                            if (Control.DPad.Right == ButtonState.Pressed || Control.ThumbSticks.Left.X > 0)
                            {
                                Pointer.X++;
                                if (Pointer.X > 6) Pointer.X = 0;
                                MySoundBank.PlayCue("move");
                                Move_Pressed = true;
                            }
                            if (Control.DPad.Up == ButtonState.Pressed || Control.ThumbSticks.Left.Y > 0)
                            {
                                Pointer.Y--;
                                if (Pointer.Y < 0) Pointer.Y = 2;
                                MySoundBank.PlayCue("move");
                                Move_Pressed = true;
                            }
                            if (Control.DPad.Down == ButtonState.Pressed || Control.ThumbSticks.Left.Y < 0)
                            {
                                Pointer.Y++;
                                if (Pointer.Y > 2) Pointer.Y = 0;
                                MySoundBank.PlayCue("move");
                                Move_Pressed = true;
                            }
                        }
                    }

                    //Selection
                    if (!Win && !Lose)
                    {
                        // A toggles the cell under the cursor, with at most two cells selected at
                        // once.
                        if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                        if (Control.Buttons.A == ButtonState.Pressed && !A_Pressed)
                        {
                            // While a reveal is resolving, A is swallowed but still latched.
                            if (!Reveal)
                            {
                                //Selecting Windows
                                if (Window_Offset == 0)
                                {
                                    //Unselect window
                                    if (Window_Selected[(int)Pointer.X, (int)Pointer.Y])
                                    {
                                        // Deselecting frees a slot so another window can be
                                        // chosen.
                                        Window_Selected[(int)Pointer.X, (int)Pointer.Y] = false;
                                        Total_Selected--;
                                    }

                                    //Select Window
                                    else if (Total_Selected < 2)
                                    {
                                        Window_Selected[(int)Pointer.X, (int)Pointer.Y] = true;
                                        Total_Selected++;

                                        //Reveal Windows
                                        if (Total_Selected == 2)
                                        {
                                            // The second pick opens both selected windows. The
                                            // target becomes minus half a window width (using
                                            // integer division); Window_Move slides the glass
                                            // there and then scores the pair.
                                            Window_Offset_Target = -image_window.Width / 2;
                                            Reveal = true;
                                            MySoundBank.PlayCue("window");
                                        }
                                    }
                                }
                                else
                                {
                                    // The windows are still open from the last reveal, so this A
                                    // press closes them. Window_Move then clears the selection and
                                    // moves the killers.
                                    Window_Offset_Target = 0;
                                    MySoundBank.PlayCue("window");
                                }
                                // click plays for every A press here, alongside window whenever
                                // the glass moves.
                                MySoundBank.PlayCue("click");
                            }
                            A_Pressed = true;
                        }
                    }
                    else
                    {
                        if (Control.Buttons.A == ButtonState.Released) A_Pressed = false;
                        // After a win, A starts the next level through Init_Level. After a loss it
                        // returns to the title, where Init_Title resets the level and killer
                        // count.
                        if (Control.Buttons.A == ButtonState.Pressed && !A_Pressed)
                        {
                            //Play Again / End game
                            if (Win) FadeTo(state.Play);
                            else FadeTo(state.Title);
                            MySoundBank.PlayCue("click");
                            A_Pressed = true;
                        }
                    }
                }
                else
                {
                    // In trial mode, play stops from level 4: only B (unlock) and Back are read,
                    // and the draw code shows the B prompt and the unlock banner instead.
                    if (Control.Buttons.B == ButtonState.Released) B_Pressed = false;
                    if (Control.Buttons.B == ButtonState.Pressed && !B_Pressed)
                    {
                        if (Control.Buttons.B == ButtonState.Pressed && !Guide.IsVisible && Guide.IsTrialMode)
                        {
                            if (Gamer.SignedInGamers[(PlayerIndex)Primary_Pad] != null && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].IsSignedInToLive && Gamer.SignedInGamers[(PlayerIndex)Primary_Pad].Privileges.AllowPurchaseContent)
                            {
                                MySoundBank.PlayCue("click");
                                Guide.ShowMarketplace((PlayerIndex)Primary_Pad);
                            }
                            else
                                Error_Call((PlayerIndex)Primary_Pad,
                                           "MESSAGE FOR PLAYER " + (Primary_Pad + 1).ToString(),
                                           "A signed in gamer profile is required to unlock the full game.  A LIVE profile is also required.  There are no profiles currently signed in, or the profile is not signed in to LIVE.",
                                           new List<string> { "Ok" },
                                           MessageBoxIcon.Alert);
                        }
                        B_Pressed = true;
                    }
                }

                //Return to title
                if (Control.Buttons.Back == ButtonState.Released) Back_Pressed = false;
                // Back always leaves for the title, whatever the reveal or animation state.
                if (Control.Buttons.Back == ButtonState.Pressed && !Back_Pressed)
                {
                    FadeTo(state.Title);
                    MySoundBank.PlayCue("click");
                    Back_Pressed = true;
                }
            }
            else
                Error_Call((PlayerIndex)Primary_Pad,
                           "CONTROLLER " + (Primary_Pad + 1).ToString() + " DISCONNECTED",
                           "Your Xbox 360 Controller has become disconnected!",
                           new List<string> { "Ok" },
                           MessageBoxIcon.Alert);

            // Big_Move runs before Window_Move. Cards set up by Live_Or_Die this frame therefore
            // start moving on the next frame, after Window_Offset has snapped to its target.
            Big_Move();
            Window_Move();
            Pulse += 0.1f;
            if (Pulse >= 360f) Pulse -= 360f;
            // After a loss, Red_Fade climbs by one per frame to 120; after a win, Win_Counter
            // falls by one per frame from 20.
            if (Lose && Red_Fade < Red_Fade_Max) Red_Fade++;
            if (Win && Win_Counter > 0) Win_Counter--;
        }

        /// <summary>
        /// Draws the board back to front: black backing, occupants, glass, window frames, the
        /// building overlay, cursor, tallies, flying cards and overlays. Cell (X, Y) has its
        /// top-left at (106 + X * window width, 92 + Y * (window height + 12)), and occupants are
        /// centred in the cell at 0.35 scale. Only selected windows shift their glass by
        /// Window_Offset and tint their frame light green. The cursor shows only while the board is
        /// idle and closed.
        /// </summary>
        private void Play_Draw()
        {
            int X, Y;

            //Black background
            spriteBatch.Draw(image_box, new Rectangle(100, 81, 821, 530), Color.Black);

            //Draw people
            for (X = 0; X < 7; X++)
                for (Y = 0; Y < 3; Y++)
                    if (Window_Person[X, Y] > 0)
                    {
                        if (Window_Person[X, Y] == 99)
                        {
                            // Killers left in windows are hidden while card 0 is animating (Stage
                            // not 0). A killer card flying out therefore does not also appear in
                            // its window.
                            if (Big[0].Stage == 0)
                                spriteBatch.Draw(image_killer, new Vector2(106 + X * image_window.Width + image_window.Width / 2, 92 + Y * (image_window.Height + 12) + image_window.Height / 2), null, Color.White, 0, new Vector2(image_killer.Width / 2, image_killer.Height / 2), 0.35f, SpriteEffects.None, 0);
                        }
                        else
                            spriteBatch.Draw(image_people[Window_Person[X, Y] - 1], new Vector2(106 + X * image_window.Width + image_window.Width / 2, 92 + Y * (image_window.Height + 12) + image_window.Height / 2), null, Color.White, 0, new Vector2(image_people[Window_Person[X, Y] - 1].Width / 2, image_people[Window_Person[X, Y] - 1].Height / 2), 0.35f, SpriteEffects.None, 0);
                    }

            //Glass
            for (X = 0; X < 7; X++)
                for (Y = 0; Y < 3; Y++)
                    if (Window_Selected[X, Y])
                        spriteBatch.Draw(image_glass, new Vector2(106 + X * image_window.Width + Window_Offset, 92 + Y * (image_window.Height + 12)), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(image_glass, new Vector2(106 + X * image_window.Width, 92 + Y * (image_window.Height + 12)), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            //Windows
            for (X = 0; X < 7; X++)
                for (Y = 0; Y < 3; Y++)
                    if (Window_Selected[X, Y])
                        spriteBatch.Draw(image_window, new Vector2(106 + X * image_window.Width, 92 + Y * (image_window.Height + 12)), null, Color.LightGreen, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
                    else
                        spriteBatch.Draw(image_window, new Vector2(106 + X * image_window.Width, 92 + Y * (image_window.Height + 12)), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            //Building
            spriteBatch.Draw(image_building, Vector2.Zero, Color.White);

            //Pointer
            if ((!Reveal && Window_Offset == 0) && Window_Offset_Target == 0)
                spriteBatch.Draw(image_pointer, new Vector2(106 + Pointer.X * image_window.Width, 92 + Pointer.Y * (image_window.Height + 12)), null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            //Saved
            spriteBatch.Draw(image_shadow, new Vector2(1060, 0), null, Color.White, 0, new Vector2(image_shadow.Width / 2, 0), 1, SpriteEffects.None, 0);
            // The SAVED heading is centred at x 1060 over the shadow panel.
            spriteBatch.DrawString(Font, "SAVED", new Vector2(1060, 36), Color.White, 0, new Vector2(Font.MeasureString("SAVED").X / 2, 0), 1, SpriteEffects.None, 0);
            // Draws Need_To_Save numbered blank slots. Slot n sits in column n mod 5 and row n /
            // 5, with the column taken as the fractional part of n / 5 times 5. For n = 7 that
            // gives (1.4 - 1) * 5 = column 2, row 1, each step being one card width or height at
            // Final_Scale.
            for (int Person = 0; Person < Need_To_Save; Person++)
                spriteBatch.Draw(image_blank, new Vector2(Safe.X + image_people[0].Width / 2 + ((Person / 5f) - (Person / 5)) * 5 * image_people[0].Width * Final_Scale, Safe.Y + (Person / 5) * image_people[0].Height * Final_Scale), null, Color.White, 0, new Vector2(image_blank.Width / 2, image_blank.Height / 2), Final_Scale, SpriteEffects.None, 0);
            for (int Person = 0; Person < Need_To_Save; Person++)
                spriteBatch.DrawString(Font, (Person + 1).ToString(), new Vector2(Safe.X + image_people[0].Width / 2 + ((Person / 5f) - (Person / 5)) * 5 * image_people[0].Width * Final_Scale, Safe.Y + (Person / 5) * image_people[0].Height * Final_Scale), Color.White, 0, new Vector2(Font.MeasureString((Person + 1).ToString()).X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            // Saved faces are drawn over the first Total_Safe slots. Total_Safe lags Saved.Count
            // until each card lands, so a face only appears here once its flight ends.
            for (int Person = 0; Person < Total_Safe; Person++)
                spriteBatch.Draw(image_people[Saved[Person]], new Vector2(Safe.X + image_people[0].Width / 2 + ((Person / 5f) - (Person / 5)) * 5 * image_people[0].Width * Final_Scale, Safe.Y + (Person / 5) * image_people[0].Height * Final_Scale), null, Color.White, 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), Final_Scale, SpriteEffects.None, 0);

            //Dead
            spriteBatch.DrawString(Font, "Can't Lose " + (People - 9 - Total_Dead).ToString(), new Vector2(1060, 382), Color.White, 0, new Vector2(Font.MeasureString("Can't Lose " + (People - 9 - Total_Dead).ToString()).X / 2, 0), 1, SpriteEffects.None, 0);
            // The Can't Lose label shows People - 9 - Total_Dead. With Need_To_Save at 10, it
            // reaches 0 on exactly the death that makes Big_Move flag Lose; with 19 people it
            // starts at 10. Dead faces use the same five-wide layout tinted red and are also
            // counted by their landing.
            for (int Person = 0; Person < Total_Dead; Person++)
                spriteBatch.Draw(image_people[Killed[Person]], new Vector2(Dead.X + image_people[0].Width / 2 + ((Person / 5f) - (Person / 5)) * 5 * image_people[0].Width * Final_Scale, Dead.Y + (Person / 5) * image_people[0].Height * Final_Scale), null, Color.Red, 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), Final_Scale, SpriteEffects.None, 0);

            //Special Cards
            if (Window_Offset == Window_Offset_Target)
                for (int I = 0; I < Big.Length; I++)
                {
                    // Mirrors Big_Move's stages. Stage 1 lerps from Start (a window centre) to
                    // Finish as Counter runs from Counter_Max to 0, growing from 0.35 to full
                    // size; stage 2 holds at Finish. Stage 3 runs from the centre to Final,
                    // shrinking to 0.35 for a killer returning to its window or to Final_Scale for
                    // a tally card. Colour blends from white toward Colour as Color_Counter rises.
                    if (Big[I].Stage == 1)
                        spriteBatch.Draw(Big[I].Image, Vector2.Lerp(Big[I].Finish, Big[I].Start, Big[I].Counter / Big[I].Counter_Max), null, Color.Lerp(Color.White, Big[I].Colour, Big[I].Color_Counter / Big[I].Color_Counter_Max), 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), MathHelper.Lerp(1f, 0.35f, Big[I].Counter / Big[I].Counter_Max), SpriteEffects.None, 0);
                    else if (Big[I].Stage == 2)
                        spriteBatch.Draw(Big[I].Image, Big[I].Finish, null, Color.Lerp(Color.White, Big[I].Colour, Big[I].Color_Counter / Big[I].Color_Counter_Max), 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), 1, SpriteEffects.None, 0);
                    else if (Big[I].Stage == 3)
                        if (Big[I].Image == image_killer)
                            spriteBatch.Draw(Big[I].Image, Vector2.Lerp(Big[I].Finish, Big[I].Start, Big[I].Counter / Big[I].Counter_Max), null, Color.Lerp(Color.White, Big[I].Colour, Big[I].Color_Counter / Big[I].Color_Counter_Max), 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), MathHelper.Lerp(0.35f, 1f, Big[I].Counter / Big[I].Counter_Max), SpriteEffects.None, 0);
                        else
                            spriteBatch.Draw(Big[I].Image, Vector2.Lerp(Big[I].Finish, Big[I].Start, Big[I].Counter / Big[I].Counter_Max), null, Color.Lerp(Color.White, Big[I].Colour, Big[I].Color_Counter / Big[I].Color_Counter_Max), 0, new Vector2(image_people[0].Width / 2, image_people[0].Height / 2), MathHelper.Lerp(Final_Scale, 1f, Big[I].Counter / Big[I].Counter_Max), SpriteEffects.None, 0);
                }

            //Lose
            if (Red_Fade > 0)
            {
                // The red overlay's alpha rises to 200 over 120 frames of Red_Fade.
                spriteBatch.Draw(image_box, new Rectangle(0, 0, 1280, 720), new Color(255, 0, 0, (int)MathHelper.Lerp(0, 200, Red_Fade / Red_Fade_Max)));
                spriteBatch.DrawString(Font, "YOU LOSE", new Vector2(1280 / 2, 720 / 2), Color.White, 0, new Vector2(Font.MeasureString("YOU LOSE").X / 2, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            }

            //Draw level
            spriteBatch.DrawString(Font, "LEVEL " + Level.ToString(), new Vector2(275, 40), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "KILLERS " + Killers.ToString(), new Vector2(732, 40), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            //Draw controls
            if (!Reveal)
            {
                // The big B pulse replaces the big A while trial play is locked; neither shows
                // during a reveal.
                if (Guide.IsTrialMode && Level > 3)
                    spriteBatch.Draw(image_big_b, new Vector2(676, 645), null, Color.White, 0, new Vector2(image_big_b.Width / 2, image_big_b.Height / 2), 0.75f + (float)(Math.Sin(Pulse) / 20), SpriteEffects.None, 0);
                else
                    spriteBatch.Draw(image_big_a, new Vector2(676, 645), null, Color.White, 0, new Vector2(image_big_a.Width / 2, image_big_a.Height / 2), 0.75f + (float)(Math.Sin(Pulse) / 20), SpriteEffects.None, 0);
            }

            //Draw Win
            if (Win)
            {
                // With Win_Counter at 20 the detective sits just below the screen; at 0 it is
                // centred at y 360. The caption moves from above the top edge down to the
                // detective's lower edge.
                spriteBatch.Draw(image_detective, new Vector2(510, MathHelper.Lerp(360, 720 + image_detective.Height / 2, Win_Counter / Win_Counter_Max)), null, Color.White, 0, new Vector2(image_detective.Width / 2, image_detective.Height / 2), 1f, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "NICE WORK!", new Vector2(510 - Font.MeasureString("NICE WORK!").X / 2, MathHelper.Lerp(360 + image_detective.Height / 2 - Font.MeasureString("0").Y, 0 - Font.MeasureString("0").Y, Win_Counter / Win_Counter_Max)), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            // The trial lock banner shows on every frame of level 4 and later in trial mode.
            if (Guide.IsTrialMode && Level > 3)
            {
                spriteBatch.Draw(image_detective, new Vector2(510, 360), null, Color.White, 0, new Vector2(image_detective.Width / 2, image_detective.Height / 2), 1f, SpriteEffects.None, 0);
                spriteBatch.DrawString(Font, "Unlock Full Game", new Vector2(510 - Font.MeasureString("Unlock Full Game").X / 2, 360 + image_detective.Height / 2 - Font.MeasureString("0").Y), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            // Back hint in the top-left corner.
            spriteBatch.Draw(image_control_back, new Vector2(64, 36 + image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Scores the two selected windows once the glass has fully opened. The first selected cell
        /// in column-major order becomes A and the next becomes B. If A's cell is empty, A stays 0
        /// and takes the next selected cell, leaving B at 0. Two people are both saved and cleared
        /// from the grid. A person paired with one killer is killed and cleared, while the killer
        /// stays put. An empty window or two killers only clears Reveal, with no animation.
        /// </summary>
        private void Live_Or_Die()
        {
            int Person_A = 0;
            int Person_B = 0;
            Vector2 Person_A_Where = Vector2.Zero;
            Vector2 Person_B_Where = Vector2.Zero;

            for (int X = 0; X < 7; X++)
                for (int Y = 0; Y < 3; Y++)
                    if (Window_Selected[X, Y])
                        if (Person_A == 0)
                        {
                            Person_A = Window_Person[X, Y];
                            Person_A_Where = new Vector2(X, Y);
                        }
                        else
                        {
                            Person_B = Window_Person[X, Y];
                            Person_B_Where = new Vector2(X, Y);
                        }

            // The Safe and Dead flags tell Big_Move which tally to bump when each card lands.
            Big[0].Safe = false;
            Big[0].Dead = false;
            Big[1].Safe = false;
            Big[1].Dead = false;

            //Safe
            if (Person_A != 99 && Person_B != 99)
            {
                if (Person_A > 0 && Person_B > 0)
                {
                    Saved.Add(Person_A - 1);
                    Saved.Add(Person_B - 1);
                    Window_Person[(int)Person_A_Where.X, (int)Person_A_Where.Y] = 0;
                    Window_Person[(int)Person_B_Where.X, (int)Person_B_Where.Y] = 0;
                    // Card 0 goes to tally slot Saved.Count - 2 and card 1 to Saved.Count - 1, the
                    // two slots just filled; for the first pair these are slots 0 and 1.
                    Big[0].Final = new Vector2(Safe.X + image_people[0].Width / 2 + (((Saved.Count - 2) / 5f) - ((Saved.Count - 2) / 5)) * 5 * image_people[0].Width * Final_Scale, Safe.Y + ((Saved.Count - 2) / 5) * image_people[0].Height * Final_Scale);
                    Big[1].Final = new Vector2(Safe.X + image_people[0].Width / 2 + (((Saved.Count - 1) / 5f) - ((Saved.Count - 1) / 5)) * 5 * image_people[0].Width * Final_Scale, Safe.Y + ((Saved.Count - 1) / 5) * image_people[0].Height * Final_Scale);
                    Big[0].Safe = true;
                    Big[1].Safe = true;
                }
                else
                    Reveal = false;
            }

            //Dead
            else
            {
                if ((Person_A > 0 && Person_B > 0) && !(Person_A == 99 && Person_B == 99))
                {
                    // With the killer in A, the killer card (card 0) flies back to the centre of
                    // its own window, and card 1 goes to the next dead slot.
                    if (Person_A == 99)
                    {
                        Killed.Add(Person_B - 1);
                        Window_Person[(int)Person_B_Where.X, (int)Person_B_Where.Y] = 0;
                        Big[0].Final = new Vector2(106 + Person_A_Where.X * image_window.Width + image_window.Width / 2, 92 + Person_A_Where.Y * (image_window.Height + 12) + image_window.Height / 2);
                        Big[1].Final = new Vector2(Dead.X + image_people[0].Width / 2 + (((Killed.Count - 1) / 5f) - ((Killed.Count - 1) / 5)) * 5 * image_people[0].Width * Final_Scale, Dead.Y + ((Killed.Count - 1) / 5) * image_people[0].Height * Final_Scale);
                        Big[1].Dead = true;
                    }
                    else
                    {
                        // Otherwise B is the killer: card 0 goes to the dead tally and card 1
                        // returns to B's window.
                        Killed.Add(Person_A - 1);
                        Window_Person[(int)Person_A_Where.X, (int)Person_A_Where.Y] = 0;
                        Big[0].Final = new Vector2(Dead.X + image_people[0].Width / 2 + (((Killed.Count - 1) / 5f) - ((Killed.Count - 1) / 5)) * 5 * image_people[0].Width * Final_Scale, Dead.Y + ((Killed.Count - 1) / 5) * image_people[0].Height * Final_Scale);
                        Big[1].Final = new Vector2(106 + Person_B_Where.X * image_window.Width + image_window.Width / 2, 92 + Person_B_Where.Y * (image_window.Height + 12) + image_window.Height / 2);
                        Big[0].Dead = true;
                    }
                }
                else
                    Reveal = false;
            }

            // Both cards start at their window centres, fly to (300, 360) and (720, 360), and
            // begin Stage 1 with Counter at Counter_Max.
            if ((Person_A > 0 && Person_B > 0) && !(Person_A == 99 && Person_B == 99))
            {
                Big[0].Color_Counter = 0;
                Big[0].Colour = Color.White;
                Big[0].Stage = 1;
                if (Person_A == 99)
                    Big[0].Image = image_killer;
                else
                    Big[0].Image = image_people[Person_A - 1];
                Big[0].Start = new Vector2(106 + Person_A_Where.X * image_window.Width + image_window.Width / 2, 92 + Person_A_Where.Y * (image_window.Height + 12) + image_window.Height / 2);
                Big[0].Finish = new Vector2(300, 720 / 2);
                Big[0].Counter = Big[0].Counter_Max;

                Big[1].Color_Counter = 0;
                Big[1].Colour = Color.White;
                Big[1].Stage = 1;
                if (Person_B == 99)
                    Big[1].Image = image_killer;
                else
                    Big[1].Image = image_people[Person_B - 1];
                Big[1].Start = new Vector2(106 + Person_B_Where.X * image_window.Width + image_window.Width / 2, 92 + Person_B_Where.Y * (image_window.Height + 12) + image_window.Height / 2);
                Big[1].Finish = new Vector2(720, 720 / 2);
                Big[1].Counter = Big[1].Counter_Max;

                MySoundBank.PlayCue("whoosh");
            }
        }

        /// <summary>
        /// Moves Window_Offset a tenth of the remaining gap per frame and snaps once within 1
        /// pixel; for a 55-pixel gap that takes about 38 frames. When closing (offset rising to 0),
        /// it snaps, clears all selections and moves the killers. When opening, it scores the pair
        /// through Live_Or_Die before snapping, and Big_Move picks up the cards next frame.
        /// </summary>
        private void Window_Move()
        {
            if (Window_Offset < Window_Offset_Target)
            {
                Window_Offset += (Math.Abs(Window_Offset_Target - Window_Offset) / 10);
                if (Math.Abs(Window_Offset_Target - Window_Offset) < 1)
                {
                    Window_Offset = Window_Offset_Target;
                    // Selections are cleared only once the glass has closed, because the draw code
                    // offsets glass only in selected windows.
                    Window_Selected = new bool[7, 3];
                    Total_Selected = 0;
                    // Killers move once per round, after the player has seen the result and closed
                    // the windows.
                    Killer_Move();
                }
            }
            if (Window_Offset > Window_Offset_Target)
            {
                Window_Offset -= (Math.Abs(Window_Offset_Target - Window_Offset) / 10);
                if (Math.Abs(Window_Offset_Target - Window_Offset) < 1)
                {
                    Live_Or_Die();
                    Window_Offset = Window_Offset_Target;
                }
            }
        }

        /// <summary>
        /// Advances both cards only while the windows are still, matching Play_Draw. Stage 1 counts
        /// Counter down to 0, then resets Counter and Wait_Timer and enters Stage 2. Stage 2 counts
        /// Wait_Timer to 0, then moves Start to the current spot and Finish to Final. Stage 3
        /// counts Counter to 0, returns the card to Stage 0 and bumps the safe or dead total.
        /// </summary>
        private void Big_Move()
        {
            if (Window_Offset == Window_Offset_Target)
                for (int I = 0; I < Big.Length; I++)
                {
                    if (Big[I].Stage == 1)
                    {
                        Big[I].Counter--;
                        if (Big[I].Counter == 0)
                        {
                            Big[I].Counter = Big[I].Counter_Max;
                            Big[I].Wait_Timer = Big[I].Wait_Timer_Max;
                            Big[I].Stage = 2;
                            // When a killer card arrives, the other card gets a red Colour and the
                            // gunshot plays; the tint then builds up through Color_Counter below.
                            if (Big[I].Image == image_killer)
                            {
                                if (Big[0].Image == image_killer)
                                    Big[1].Colour = Color.Red;
                                else
                                    Big[0].Colour = Color.Red;
                                MySoundBank.PlayCue("gun");
                            }
                        }
                    }
                    else if (Big[I].Stage == 2)
                    {
                        Big[I].Wait_Timer--;
                        if (Big[I].Wait_Timer == 0)
                        {
                            Big[I].Stage = 3;
                            Big[I].Start = Big[I].Finish;
                            Big[I].Finish = Big[I].Final;
                            // Shared sounds play only for card 1, so a pair does not trigger them
                            // twice.
                            if (I == 1) MySoundBank.PlayCue("whoosh");
                        }
                    }
                    else if (Big[I].Stage == 3)
                    {
                        Big[I].Counter--;
                        {
                            if (Big[I].Counter == 0)
                            {
                                Big[I].Stage = 0;
                                if (Big[I].Safe)
                                {
                                    Total_Safe++;
                                    if (I == 1) MySoundBank.PlayCue("safe");
                                }
                                if (Big[I].Dead)
                                {
                                    Total_Dead++;
                                    if (I == 1) MySoundBank.PlayCue("thud");
                                }
                                // Win, loss and Reveal are settled when card 1 lands. Card 0 is
                                // handled first in each pass, so if both land on the same frame
                                // both totals are already current.
                                if (I == 1)
                                {
                                    //Has too many dead
                                    if (People - Total_Dead < Need_To_Save)
                                    {
                                        // A loss is flagged once fewer than Need_To_Save people
                                        // can still be alive; for example, 19 people with 10 dead
                                        // leaves 9.
                                        Lose = true;
                                        MySoundBank.PlayCue("laugh");
                                    }
                                    //Has saved enough
                                    if (Total_Safe == Need_To_Save)
                                    {
                                        // A win is flagged when the tally is full. The open target
                                        // is set again, so the glass stays open behind the win
                                        // screen.
                                        Win = true;
                                        Window_Offset_Target = -image_window.Width / 2;
                                        MySoundBank.PlayCue("siren");
                                    }
                                    // Clearing Reveal re-enables A, which then closes the windows
                                    // or, after a win or loss, leaves the screen.
                                    Reveal = false;
                                }
                            }
                        }
                    }

                    // Red cards fade toward red by one Color_Counter step per frame, up to
                    // Color_Counter_Max.
                    if (Big[I].Colour == Color.Red &&
                        Big[I].Color_Counter < Big[I].Color_Counter_Max)
                        Big[I].Color_Counter++;
                }
        }

        /// <summary>
        /// Moves each killer one cell up, down, left or right at random, wrapping at the edges. It
        /// does so by swapping with whatever occupies that cell, so people and empty windows get
        /// shuffled too.
        /// </summary>
        private void Killer_Move()
        {
            int Direction;
            Vector2 Target;

            //Reset what killers have moved this round
            bool[,] Moved = new bool[7, 3];

            // Scans column by column. Moved marks each destination, so a killer pushed into a
            // later cell (for example right from column 2 to column 3) is not moved again when the
            // scan reaches it.
            for (int X = 0; X < 7; X++)
            {
                for (int Y = 0; Y < 3; Y++)
                {
                    //If the window has a killer and the killer has not moved yet this round
                    if (Window_Person[X, Y] == 99 && !Moved[X, Y])
                    {
                        //Pick a random direction
                        Target = new Vector2(X, Y);
                        // Directions: 0 is up, 1 is down, 2 is left, and any other value is right.
                        Direction = MyMath.GetRandomInteger(0, 3);
                        if (Direction == 0)
                        {
                            Target.Y -= 1;
                            if (Target.Y < 0) Target.Y = 2;
                        }
                        else if (Direction == 1)
                        {
                            Target.Y += 1;
                            if (Target.Y > 2) Target.Y = 0;
                        }
                        else if (Direction == 2)
                        {
                            Target.X -= 1;
                            if (Target.X < 0) Target.X = 6;
                        }
                        else
                        {
                            Target.X += 1;
                            if (Target.X > 6) Target.X = 0;
                        }

                        //Swap copy
                        Window_Person[X, Y] = Window_Person[(int)Target.X, (int)Target.Y];
                        // The displaced occupant has already been copied into the killer's old
                        // cell, so writing 99 here completes the swap.
                        Window_Person[(int)Target.X, (int)Target.Y] = 99;
                        Moved[(int)Target.X, (int)Target.Y] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Back returns to the title. Back_Pressed is set so a Back still held on reaching the
        /// Start prompt is not taken as Exit.
        /// </summary>
        private void Help_Nav()
        {
            Control = GamePad.GetState((PlayerIndex)Primary_Pad);
            if (Control.Buttons.Back == ButtonState.Pressed)
            {
                FadeTo(state.Title);
                MySoundBank.PlayCue("click");
                Back_Pressed = true;
            }
        }

        /// <summary>
        /// Help image with the Back hint in the same bottom-left spot as on the title.
        /// </summary>
        private void Help_Draw()
        {
            spriteBatch.Draw(image_help, Vector2.Zero, Color.White);
            spriteBatch.Draw(image_control_back, new Vector2(64, 720 - 36 - image_control_back.Height / 2), null, Color.White, 0, new Vector2(0, image_control_back.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Exit", new Vector2(64 + image_control_back.Width, 720 - 36 - image_control_back.Height / 2), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Three menu rows 40 px apart starting at y 465, with button icons centred at x 450 and
        /// labels left-aligned 30 px to their right. The music label shows the current setting in
        /// green or red.
        /// </summary>
        private void Draw_Main_Menu()
        {
            int HorizontalA = 450;
            int HorizontalB = HorizontalA + 30;
            int VerticalY = 40;
            int Vertical = 465;

            spriteBatch.Draw(image_control_a, new Vector2(HorizontalA, Vertical), null, Color.White, 0, new Vector2(image_control_a.Width / 2, image_control_a.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "Play", new Vector2(HorizontalB, Vertical), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_x, new Vector2(HorizontalA, Vertical + VerticalY), null, Color.White, 0, new Vector2(image_control_x.Width / 2, image_control_x.Height / 2), 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(Font, "How To Play", new Vector2(HorizontalB, Vertical + VerticalY), Text_Color, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            spriteBatch.Draw(image_control_lb, new Vector2(HorizontalA, Vertical + VerticalY * 2), null, Color.White, 0, new Vector2(image_control_lb.Width / 2, image_control_lb.Height / 2), 1, SpriteEffects.None, 0);
            if (Music_Is_On)
                spriteBatch.DrawString(Font, "Music (on)", new Vector2(HorizontalB, Vertical + VerticalY * 2), Color.Green, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(Font, "Music (off)", new Vector2(HorizontalB, Vertical + VerticalY * 2), Color.Red, 0, new Vector2(0, Font.MeasureString("0").Y / 2), 1, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Only sets the fade's target; the state change happens later in FadeScreen. Calling it
        /// again mid-fade just replaces TargetState.
        /// </summary>
        private void FadeTo(state next_state)
        {
            TargetState = next_state;
            FadeTarget = 255;
        }

        /// <summary>
        /// Fades in steps of 25: up through 25, 50 … 250, then 275 is clamped to 255. The state is
        /// then switched and initialised and the target drops to 0, so Init_Title and Init_Level
        /// run at full black. The fade-down step applies in the same call, so the first value drawn
        /// afterward is 230, falling to 5 and then 0.
        /// </summary>
        private void FadeScreen()
        {
            if (Fade < FadeTarget)
            {
                Fade += 25;
                if (Fade > FadeTarget)
                {
                    Fade = FadeTarget;
                    State = TargetState;
                    if (State == state.Title)
                        Init_Title();
                    if (State == state.Play)
                        Init_Level();
                    FadeTarget = 0;
                }
            }
            if (Fade > FadeTarget)
            {
                Fade -= 25;
                if (Fade <= FadeTarget) Fade = FadeTarget;
            }
        }

        /// <summary>
        /// Shuffles the track names by drawing each at a random index from a copy of Tracks and
        /// removing it, so every track appears once per pass. this.Track is needed because the
        /// local Track hides the field.
        /// </summary>
        private void Create_Playlist()
        {
            int Track;
            int Index;
            List<string> TrackList = new List<string>();
            
            //Create list of songs
            for (Track = 0; Track < Tracks.Length; Track++)
                TrackList.Add(Tracks[Track]);

            //Start random playlist
            Playlist = new List<string>();
            for (Track = 0; Track < Tracks.Length; Track++)
            {
                Index = MyMath.GetRandomInteger(0, TrackList.Count - 1);
                Playlist.Add(TrackList[Index]);
                TrackList.RemoveAt(Index);
            }

            //Reset to first song
            this.Track = 0;
        }

        /// <summary>
        /// Whenever the current cue is not playing and music is on, starts the next playlist entry
        /// and wraps after the last. A new cue is fetched each time because an XACT cue cannot be
        /// played a second time.
        /// </summary>
        private void Play_Music()
        {
            if (!Music.IsPlaying && Music_Is_On)
            {
                Music = MySoundBank.GetCue(Playlist[Track]);
                Music.Play();
                Track++;
                if (Track > Playlist.Count - 1) Track = 0;
            }
        }

        /// <summary>
        /// Queues a message box. Show blocks input in Update, and Requested tells Error_Show the
        /// box still has to be opened.
        /// </summary>
        private void Error_Call(PlayerIndex _Player, string _Title, string _Text, List<string> _Buttons, MessageBoxIcon _Alert)
        {
            Error.Player = _Player;
            Error.Show = true;
            Error.Requested = true;
            Error.Title = _Title;
            Error.Text = _Text;
            Error.Buttons = _Buttons;
            Error.Alert = _Alert;
        }

        /// <summary>
        /// Opens the queued box as soon as the Guide is not showing. It then polls the async result
        /// each update and ends it once complete, which clears Show and lets input resume.
        /// </summary>
        private void Error_Show()
        {
            if (Error.Show)
            {
                if (!Guide.IsVisible && Error.Requested)
                {
                    Error.Result = Guide.BeginShowMessageBox(Error.Player, Error.Title, Error.Text, Error.Buttons, 0, Error.Alert, null, null);
                    Error.Requested = false;
                }
                if (!Error.Requested && Error.Result.IsCompleted)
                {
                    Guide.EndShowMessageBox(Error.Result);
                    Error.Show = false;
                }
            }
        }
    }
}
