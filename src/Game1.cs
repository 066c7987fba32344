/*
 * Main game class: it owns the window, the fonts, the shared input state, the saved profile and a
 * frame-by-frame mode machine that switches between title, stage, shop, demo and interstitial
 * screens. On the first updates it waits for a controller press and a storage device, then reads
 * the profile synchronously before any screen logic runs. Screens and game objects get a reference
 * to this class and call back into it for input, scoring, achievements, hats and drawing. Every
 * frame is drawn in 640x360 canvas units into an off-screen render target scaled by fullscale, and
 * that target is then copied to the back buffer.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Diagnostics;

namespace _10SoS
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	public class Game1 : Microsoft.Xna.Framework.Game
	{
		/// <summary>
		/// Logical buttons: KeyPress and KeyHeld map each one to one gamepad button and to one
		/// remappable key in pkeys, so callers never test raw keys.
		/// </summary>
		public enum BTN : int { LEFT, RIGHT, UP, DOWN, SHOOT, BACK, PAUSE, SUPER }
		/// <summary>
		/// Logical canvas size. Every Draw helper takes coordinates in this space and multiplies
		/// them by fullscale, so 2x scale renders at 1280x720.
		/// </summary>
		public static int WIDTH = 640;
		public static int HEIGHT = 360;
		public float fullscale;
        public float yscale;
		/// <summary>
		/// Length that ReadData pads or trims profile.Achievements to, so saves with a different
		/// count still index safely.
		/// </summary>
		public static int CHEEVES=20;
		/// <summary>
		/// When set, SetScale always picks fullscreen, SetAchievement does nothing, and a run ends
		/// once boss 1 is beaten or round 15 is cleared.
		/// </summary>
		public static bool ARCADE=false;
		public static Rectangle Canvas=new Rectangle(0,0,WIDTH,HEIGHT);
		/// <summary>
		/// Steps for one storage pass. UpdateSaving and ReadStorage advance it one step per call
		/// until it reaches NotSaving.
		/// </summary>
		enum SavingState { NotSaving, ReadyToOpenStorageContainer, OpeningStorageContainer, ReadyToSave }

		GraphicsDeviceManager graphics;
		public SpriteBatch spriteBatch;
		public TextureManager tm;
		public Sound sfx;
		public SpriteFont font1;
		public SpriteFont font2;
		public SpriteFont font3;
		public SpriteFont font4;
		public SpriteFont font5;
		public Texture2D texblack;
		/// <summary>
		/// Started in Initialize and never reset. Its milliseconds drive the boss rush clock and
		/// are passed to the stage and shop updates.
		/// </summary>
		public Stopwatch timer;

		/// <summary>
		/// Current and previous frame input. KeyPress compares the two to detect the frame a button
		/// goes down, so both must be shifted together once per Update.
		/// </summary>
		public Microsoft.Xna.Framework.Input.KeyboardState kb=Keyboard.GetState();
		public Microsoft.Xna.Framework.Input.KeyboardState kbprev=Keyboard.GetState();
		public Microsoft.Xna.Framework.Input.GamePadState pad=GamePad.GetState(PlayerIndex.One);
		public Microsoft.Xna.Framework.Input.GamePadState padprev=GamePad.GetState(PlayerIndex.One);

		/// <summary>
		/// mode: 0 title, 1 stage, 2 shop. Negative values mark a pending switch that runs when the
		/// transition closes: -1 title, -2 boss rush result, -3 new game, -4 easy ending, -5 death
		/// screen, -6 and -8 demo, -7 leave demo.
		/// </summary>
		private int mode, round, roundvic;
		private int score;
		private float bossHP1, bossHP2, bossHP3;
		/// <summary>
		/// Frame counter for the party background. It cycles 0..29, and EndRound sets it to -1 so
		/// the next draw restarts at 0.
		/// </summary>
		private int partyticker;
		private Color bgcolorparty;
		private Color partyclr;
		private int colourstep;
		/// <summary>
		/// Frames left on the break-time popup. It is set to 120 on a pause toggle and counts down
		/// once per Update.
		/// </summary>
		private int breaktimer;
		public Background bg;
		public Player pc;
		public Random rand;
		private Profile profile;
		private PlayerKeys pkeys;
		private int difficulty;
		private ModeShoot stage;
		private ModeShop shop;
		private Title title;
		#region CheckThisShitOut
		private RenderTarget2D mainRenderTarget;
		private Vector2 renderpos = Vector2.Zero;
		Resolutionizer resolution;
		Remap remap;
		#endregion

		private Vector2 partypos1;
		private Vector2 partypos2;
		private TrialWave trial;
		private BreakTime breaktime;
		private int copyticker;

		public AchievementEngine achievements;
		public string waveupgrade;
		private Transition transition;
		private List<Splash> splash;
		private Lick licker;
		private Demo demo;
		/// <summary>
		/// Timer readings in milliseconds at the start and end of a boss rush. CurrentTime is their
		/// difference.
		/// </summary>
		private long timerBRstart, timerBRend;

		#region DATASTORAGE
		StorageDevice storageDevice;
		IAsyncResult asyncResult;
		StorageContainer storageContainer;
		PlayerIndex pindex = PlayerIndex.One;
		/// <summary>
		/// Set by the pause button during a stage or the shop. Once the next shop finishes it
		/// inserts a BreakTime before the following stage.
		/// </summary>
		bool dobreaktime;
		bool gamewon, bossrush;

		/// <summary>
		/// While true, Update stops refreshing kb and pad, so LockInput's cleared states make every
		/// press and hold query false.
		/// </summary>
		bool lockinput;

		SavingState savingState = SavingState.ReadyToOpenStorageContainer;
		string filename = "profile.sav";
		string keypath = "keys.ini";
		bool donetitle;
		bool loadedData=false;
		/// <summary>
		/// Startup latches. controllerpicked is set once a pad index is chosen, and loadrequested
		/// is true while the storage selector is open.
		/// </summary>
		bool controllerpicked=false, loadrequested=false;
		bool pickedstorage = false;
		#endregion

		public Game1()
		{
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";
			IsFixedTimeStep = true;
			rand = new Random();
		}

		public int Score { get { return score; } }
		public int Scale { get { return profile.Scale; } }
		public long HighScore { get { return profile.HighScore; } }
		public long TotalScore { get { return profile.TotalScore; } }
		public long TotalWaves { get { return profile.TotalWaves; } }
		public long HighWave { get { return profile.HighWave; } }
		public long TotalKills { get { return profile.TotalKills; } }
		public long TotalBossKills { get { return profile.TotalBossKills; } }
		public long TotalDeaths { get { return profile.TotalDeaths; } }
		public bool IsTrialMode { get { return licker.IsTrial; } }
		public bool ChillParty { get { return title.Partying; } }
		/// <summary>
		/// Party visuals show while the Player's PartyVision is on in the stage or shop, or while
		/// the title reports partying.
		/// </summary>
		public bool PartyTime { get { return (pc.PartyVision&&(mode==1||mode==2))||title.Partying; } }
		public bool Easy { get { return difficulty == 1; } }
		public bool Heartless { get { return difficulty == 3; } }
		
		/// <summary>
		/// Indices 0..3 only. Anything else returns false rather than reading outside goals.
		/// </summary>
		public bool HasGoal(int goalid)
		{ return (goalid<0||goalid>3) ? false : goals[goalid]; }
		public void LoadedTitle() { if (!donetitle) donetitle=true; }
		/// <summary>
		/// First boss with HP left, in order 1, 2, 3. It returns 0 once all three are at 0.
		/// </summary>
		public int NextBoss
		{ get { if (bossHP1 > 0) return 1; else if (bossHP2 > 0) return 2; else if (bossHP3 >0) return 3; return 0; } }
		public Microsoft.Xna.Framework.PlayerIndex PIndex()
		{ return pindex; }
		private bool[] goals;
		public void ClearImages() { images.Clear(); }
		private List<ImageEffect> images;
		/// <summary>
		/// -1 marks the cigar, Player.HATS marks the cape, and 0..HATS-1 are hats. Other ids are
		/// ignored, and trial or easy runs record nothing. Any valid find grants achievement 1.
		/// Only the hat array is counted for the tier achievements, so the cigar and cape add
		/// nothing to n.
		/// </summary>
		public void SetHatFound(int hatID)
		{
			if (IsTrialMode||Easy) return;
			if (hatID==-1) profile.Cigar=true;
			else if (hatID==Player.HATS) profile.Cape=true;
			else { if (hatID<0||hatID>=Player.HATS) return; else profile.HatInfo[hatID]=true; }
			int n=0; for (int i=0; i<Player.HATS; i++) { if (profile.HatInfo[i]) n++; }
			SetAchievement(1);
			// Tiers: more than 4 hats gives 2, more than 9 gives 3, more than 14 gives 4. All hats
			// plus the cigar and cape gives 5.
			if (n>4) SetAchievement(2); if (n>9) SetAchievement(3); if (n>14) SetAchievement(4);
			if (n==Player.HATS && profile.Cigar && profile.Cape) SetAchievement(5);
		}
		public bool GetHatFound(int hatID)
		{
			if (hatID==-1)
				return profile.Cigar;
			else if (hatID==Player.HATS)
				return profile.Cape;
			else return (hatID<0||hatID>=Player.HATS)?false:profile.HatInfo[hatID];
		}
		/// <summary>
		/// Each achievement is stored, announced with a sound and shown only the first time. Trial,
		/// boss rush, easy and arcade runs never record one.
		/// </summary>
		public void SetAchievement(int cheeveID)
		{
			if (IsTrialMode||bossrush||Easy||ARCADE) return;
			if (profile.Achievements[cheeveID]) return;
			profile.Achievements[cheeveID]=true;
			sfx.Play("awardmentget");
			achievements.EarnedAchievement(cheeveID);
		}
		public bool GetAchievement(int cheeveID)
		{ return profile.Achievements[cheeveID]; }
		/// <summary>
		/// gamewon is raised only when all three are exactly 0. Update consumes it after the next
		/// stage ends.
		/// </summary>
		public void SetBossHPs(float hp1, float hp2, float hp3)
		{
			bossHP1=hp1; bossHP2=hp2; bossHP3=hp3;
			if (hp1==0&&hp2==0&&hp3==0) gamewon=true;
		}
		public void AddImage(ImageEffect img) { images.Add(img); }
		/// <summary>
		/// Resetting partyticker to -1 makes the next DrawBG start the party cycle at tick 0, with
		/// red text and new positions.
		/// </summary>
		public void EndRound() { stage.EndRound(); partyticker=-1; }
		/// <summary>
		/// Advances a 300-step hue cycle once per party frame. Each 100-step third fades one
		/// channel into the next. The result is scaled to 0.75 and then to 4% opacity, since Color
		/// times a float also scales alpha. With epilepsy mode on, a fixed dim colour is used
		/// instead and colourstep does not move.
		/// </summary>
		public void StepPartyColor()
		{
			if (Epilepsy) {
			bgcolorparty=new Color(0f,(31f/255f),(93f/255f));
			bgcolorparty*=0.04f;
			return; }
			colourstep++;
			float r,g,b;
			// Example: colourstep 150 gives g=0.5, b=0.5, r=0. Step 300 takes the last branch
			// (b=0, r=1) and then wraps to 0.
			if (colourstep<100)
			{ r=(100-colourstep)*0.01f; g=1f-r; b=0f; }
			else if (colourstep<200)
			{ g=(200-colourstep)*0.01f; b=1f-g; r=0f; }
			else
			{ b=(300-colourstep)*0.01f; r=1f-b; g=0f; }
			if (colourstep>=300) colourstep-=300;
			bgcolorparty = new Color(r*0.75f,g*0.75f,b*0.75f);
			bgcolorparty*=0.04f;
		}
		public Microsoft.Xna.Framework.Color PartyColor { get { return bgcolorparty; } }

		#region saving/loading
		/// <summary>
		/// Called only from ReadStorage while the container is open. The skip-tutorial marker is
		/// checked first so it applies even without a profile. Errors other than
		/// InvalidOperationException from deserialization are not caught here. The profile's saved
		/// scale is applied through SetScale, which also rebuilds the render target.
		/// </summary>
		public void ReadData()
		{
				if (storageContainer.FileExists("demo"))
					title.SkippedTutorial = true;
				// When no profile exists, or it cannot be read, defaults stay in place and
				// savingState is left unchanged. The caller still disposes the container and sets
				// NotSaving afterwards.
				if (storageContainer.FileExists(filename)==false)
				{ SetScale(2);// newer versions default to 2x; 
					return;
				}
				System.IO.Stream fileStream;
				XmlSerializer serializer = new XmlSerializer(typeof(Profile));
				try {
				using (fileStream = storageContainer.OpenFile(filename, System.IO.FileMode.Open))
				{ profile = (Profile)serializer.Deserialize(fileStream); }
				} catch (InvalidOperationException) { SetScale(2); return; }
				// Older or shorter saves are padded to the current sizes, with new entries false,
				// so hat and achievement lookups stay in range.
				if (profile.HatInfo==null) profile.HatInfo=new bool[Player.HATS];
				else if (profile.HatInfo.Length<Player.HATS) Array.Resize(ref profile.HatInfo, Player.HATS);
				if (profile.Achievements==null) profile.Achievements=new bool[CHEEVES];
				else if (profile.Achievements.Length<CHEEVES) Array.Resize(ref profile.Achievements, CHEEVES);
				// Boss rush records under 10 seconds are discarded, and -1 marks that no record
				// exists. Update treats a negative value as unset when a boss rush ends.
				if (profile.RecordMS<10000) profile.RecordMS=-1;
				savingState=SavingState.NotSaving;
				SetScale(profile.Scale);

				// The key map is optional. If it is missing or unreadable, the defaults set in
				// Initialize stay.
				if (storageContainer.FileExists(keypath)==true)
				{
					XmlSerializer serializer2 = new XmlSerializer(typeof(PlayerKeys));
					try {
					using (fileStream = storageContainer.OpenFile(keypath, System.IO.FileMode.Open))
					{ pkeys = (PlayerKeys)serializer2.Deserialize(fileStream); }
					} catch (InvalidOperationException) { }
				}
			// Trims saves that hold more achievements than CHEEVES, so full-list scans in
			// RecalculateGoals only see current ones.
			if (profile.Achievements.Length>CHEEVES) Array.Resize(ref profile.Achievements, CHEEVES);
		}
		/// <summary>
		/// With onlydemo true, only the skip-tutorial marker is written. It is created once, when
		/// the title reports the tutorial skipped. Any exception during writing is swallowed, so a
		/// failed save leaves no error.
		/// </summary>
		public void WriteData(bool onlydemo)
		{
			try
			{
				if (!onlydemo)
				{
				using (Stream fileStream = storageContainer.CreateFile(filename))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Profile));
					serializer.Serialize(fileStream, profile);
				}
				using (Stream fileStream = storageContainer.CreateFile(keypath))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(PlayerKeys));
					serializer.Serialize(fileStream, pkeys);
				}
				}
				if (title.SkippedTutorial && !storageContainer.FileExists("demo"))
				{
					using (Stream fileStream = storageContainer.CreateFile("demo"))
					{
						string content = "This file indicates to skip the tutorial prompt";
						// The marker holds the string's UTF-16 chars copied raw, two bytes per
						// char. ReadData only checks that the file exists.
						byte[] data = new byte[content.Length * sizeof(char)];
						Buffer.BlockCopy(content.ToCharArray(), 0, data, 0, data.Length);
						fileStream.Write(data, 0, data.Length);
					}
				}
			}
			catch (Exception) { }
		}
		/// <summary>
		/// Advances one state per call. Save calls it in a loop, so the asynchronous container open
		/// is waited on by spinning. In ReadyToSave the container is always disposed and the state
		/// returned to NotSaving, even when writing throws.
		/// </summary>
		private void UpdateSaving(bool onlydemo)
		{
			switch (savingState)
			{
				case SavingState.ReadyToOpenStorageContainer:
					if (storageDevice == null || !storageDevice.IsConnected)
						savingState = SavingState.NotSaving;
					else
					{
						asyncResult = storageDevice.BeginOpenContainer("Shuutshimi", null, null);
						savingState = SavingState.OpeningStorageContainer;
					}
					break;
				case SavingState.OpeningStorageContainer:
					if (asyncResult.IsCompleted) {
						storageContainer = storageDevice.EndOpenContainer(asyncResult);
						savingState = SavingState.ReadyToSave; }
					break;
				case SavingState.ReadyToSave:
					if (storageContainer == null)
				        savingState = SavingState.NotSaving;
			        else
					{
						 try
						{
							// The old profile is deleted before writing so CreateFile starts
							// clean. In trial mode neither this nor the profile write runs.
							if (!onlydemo) DeleteExisting();
							this.WriteData(this.IsTrialMode);
						}
						catch (IOException ioException)
						{
							Debug.WriteLine(ioException.Message);
			            }
			            finally
			            {
		                   storageContainer.Dispose();
				           storageContainer = null; savingState = SavingState.NotSaving;
			            }

							     }
									 break;
			}
		}
		private void DeleteExisting()
		{
				if (storageContainer.FileExists(filename))
                    storageContainer.DeleteFile(filename);
		}
		/// <summary>
		/// Same state steps as UpdateSaving, but ReadyToSave reads instead of writes. Update loops
		/// on it once at startup. With no connected device it goes straight to NotSaving and the
		/// defaults stay.
		/// </summary>
		private void ReadStorage()
		{
			switch (savingState)
			{
				case SavingState.ReadyToOpenStorageContainer:
					if (storageDevice == null || !storageDevice.IsConnected)
						savingState = SavingState.NotSaving;
					else
					{
						asyncResult = storageDevice.BeginOpenContainer("Shuutshimi", null, null);
						savingState = SavingState.OpeningStorageContainer;
					}
					break;
				case SavingState.OpeningStorageContainer:
					if (asyncResult.IsCompleted)
					{
						storageContainer = storageDevice.EndOpenContainer(asyncResult);
						savingState = SavingState.ReadyToSave;
					}
					break;
				case SavingState.ReadyToSave:
					if (storageContainer == null)
						savingState = SavingState.NotSaving;
					else
					{
						ReadData();
						storageContainer.Dispose();
						storageContainer = null; savingState = SavingState.NotSaving;
					}
					break;
			}
		}
		/// <summary>
		/// Each goal only moves from false to true and is never cleared. Goal 0 is achievement 14.
		/// Goal 1 is every hat plus the cigar and cape. Goal 2 is every achievement. Goal 3 is a
		/// high score above 9000.
		/// </summary>
		public void RecalculateGoals()
		{
			if (!goals[0])
				goals[0]=GetAchievement(14);
			if (!goals[1])
				if (profile.Cigar&&profile.Cape)
				{ goals[1]=true; foreach (bool b in profile.HatInfo) if (!b) { goals[1]=false; break; } }
			if (!goals[2])
			{ goals[2]=true; foreach (bool b in profile.Achievements) if (!b) { goals[2]=false; break; } }
			if (!goals[3])
				goals[3]=(profile.HighScore>9000);
		}
		#endregion

		/// <summary>
		/// Builds defaults before any save is read: the profile has no record time, empty hat and
		/// achievement arrays and no epilepsy mode, and the keys are the arrows plus C/X/Z/Space.
		/// ReadData later overwrites these if files exist. base.Initialize comes last because it
		/// triggers LoadContent.
		/// </summary>
		protected override void Initialize()
		{
			pickedstorage=false;
			font5 = Content.Load<SpriteFont>("Huge");
			font1 = Content.Load<SpriteFont>("Large");
			font2 = Content.Load<SpriteFont>("Medium");
			font3 = Content.Load<SpriteFont>("SmallFont");
			font3.Spacing=3; font3.LineSpacing=19;
			font4 = Content.Load<SpriteFont>("Tiny");
			font4.LineSpacing=16;
			licker=new Lick(this);
			goals=new bool[4];
			tm = new TextureManager(this);
			tm.Load();

			profile = new Profile();
			profile.Epilepsy = false;
			profile.RecordMS = -1;
			images=new List<ImageEffect>();
			profile.HatInfo=new bool[Player.HATS];
			profile.Achievements=new bool[CHEEVES];
			achievements=new AchievementEngine(this);
			// A 1x1 white texture that DrawSprite tints and stretches to fill rectangles with any
			// colour.
			texblack=new Texture2D(GraphicsDevice, 1, 1);
			texblack.SetData(new[] { Color.White });
			copyticker=250;	
			lockinput=false;

			bg=new Background(this);
			pc=new Player(this);
			sfx=new Sound(this);
			#region data inits
			title=new Title(this); title.SkippedTutorial = false;
			shop=new ModeShop(this,pc);
			mode=0;
			transition = new Transition(this);
			// Splash screens play in list order, so the Splash is shown before the Story added
			// next.
			splash = new List<Splash>(); splash.Add(new Splash(this));
			#endregion
			splash.Add(new Story(this));
		#region keymap defaults
		pkeys.Up= Microsoft.Xna.Framework.Input.Keys.Up;
		pkeys.Down= Microsoft.Xna.Framework.Input.Keys.Down;
		pkeys.Left= Microsoft.Xna.Framework.Input.Keys.Left;
		pkeys.Right= Microsoft.Xna.Framework.Input.Keys.Right;
		pkeys.Shoot= Microsoft.Xna.Framework.Input.Keys.C;
		pkeys.Cancel= Microsoft.Xna.Framework.Input.Keys.X;
		pkeys.Special= Microsoft.Xna.Framework.Input.Keys.Z;
		pkeys.Pause= Microsoft.Xna.Framework.Input.Keys.Space;
		#endregion

		timer=new Stopwatch();
		timer.Start();
			base.Initialize();
		}

		protected override void LoadContent()
		{	spriteBatch=new SpriteBatch(GraphicsDevice);
			// Sized to the current back buffer. SetScale replaces it whenever the resolution
			// changes.
			mainRenderTarget=new RenderTarget2D(graphics.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight,
				false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
		}

		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Both overloads report only the first frame a key or button is held, by requiring it up
		/// in the previous state.
		/// </summary>
		public bool KeyPress(Microsoft.Xna.Framework.Input.Keys k) { if (kb.IsKeyDown(k)&&kbprev.IsKeyUp(k)) return true; return false; }
		public bool KeyPress(Microsoft.Xna.Framework.Input.Buttons b) { if (pad.IsButtonDown(b)&&padprev.IsButtonUp(b)) return true; return false; }
		/// <summary>
		/// A thumbstick crossing 0.5 in a direction counts as a press on the frame it crosses, and
		/// this is checked before the D-pad or key. Otherwise the mapped pad button or the remapped
		/// key must go down this frame.
		/// </summary>
		public bool KeyPress(BTN b)
		{
			Microsoft.Xna.Framework.Input.Buttons xbtn; Microsoft.Xna.Framework.Input.Keys kbtn;
			switch (b)
			{ case BTN.LEFT:
				// controlstick key analog
				if (pad.ThumbSticks.Left.X < -.5f && padprev.ThumbSticks.Left.X >= -.5f) return true;
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.DPadLeft; kbtn=pkeys.Left; break;
			  case BTN.RIGHT:
				// controlstick key analog
				if (pad.ThumbSticks.Left.X >  .5f && padprev.ThumbSticks.Left.X <=  .5f) return true;
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.DPadRight;kbtn=pkeys.Right; break;
			  case BTN.UP:
				// controlstick key analog
				if (pad.ThumbSticks.Left.Y >  .5f && padprev.ThumbSticks.Left.Y <=  .5f) return true;
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.DPadUp;	kbtn=pkeys.Up; break;
			  case BTN.DOWN:
				// controlstick key analog
				if (pad.ThumbSticks.Left.Y < -.5f && padprev.ThumbSticks.Left.Y >= -.5f) return true;
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.DPadDown;kbtn=pkeys.Down; break;
			  case BTN.BACK:
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.B;		kbtn=pkeys.Cancel; break;
			  case BTN.SHOOT:
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.A;		kbtn=pkeys.Shoot; break;
			  case BTN.PAUSE:
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.Start;	kbtn=pkeys.Pause; break;
			  case BTN.SUPER:
											  xbtn=Microsoft.Xna.Framework.Input.Buttons.Y;		kbtn=pkeys.Special; break;
			  default: //better not ever happen
						return false; }
			return (
				(pad.IsButtonDown(xbtn)&&padprev.IsButtonUp(xbtn))
				|| (kb.IsKeyDown(kbtn)&&kbprev.IsKeyUp(kbtn))
				);
		}
		/// <summary>
		/// True only on the frame the keyboard goes from no keys to some keys. It is a precondition
		/// for GetPressedKey, which indexes the pressed-key array without checking that it is
		/// non-empty.
		/// </summary>
		public bool PressedKey() { return (kb.GetPressedKeys().Length>0&&kbprev.GetPressedKeys().Length==0); }
		public Keys GetPressedKey() { return kb.GetPressedKeys()[0]; }
		/// <summary>
		/// Ids 0..7 are Up, Down, Left, Right, Shoot, Cancel, Special, Pause. Other ids change
		/// nothing.
		/// </summary>
		public void SetKey(Keys k, int keyid)
		{
			if ( keyid==0) pkeys.Up=k; else if ( keyid==1) pkeys.Down=k;
				else if (keyid==2) pkeys.Left=k; else if (keyid==3) pkeys.Right=k;
				else if (keyid==4) pkeys.Shoot=k; else if (keyid==5) pkeys.Cancel=k;
				else if (keyid==6) pkeys.Special=k; else if (keyid==7) pkeys.Pause=k;
		}
		/// <summary>
		/// Level check, unlike KeyPress. The stick counts from 0.3, a lower threshold than the 0.5
		/// used for presses. PAUSE and SUPER have no held mapping and return false.
		/// </summary>
		public bool KeyHeld(BTN b)
		{ switch (b)
		  { case BTN.LEFT: return (kb.IsKeyDown(pkeys.Left)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadLeft))
				// controlstick key analog
				|| (pad.ThumbSticks.Left.X < -.3f);
			  case BTN.RIGHT: return (kb.IsKeyDown(pkeys.Right)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadRight))
				// controlstick key analog
				|| (pad.ThumbSticks.Left.X >  .3f);
			  case BTN.UP: return (kb.IsKeyDown(pkeys.Up)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadUp))
				// controlstick key analog
				|| (pad.ThumbSticks.Left.Y >  .3f);
			  case BTN.DOWN: return (kb.IsKeyDown(pkeys.Down)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadDown))
				// controlstick key analog
				|| (pad.ThumbSticks.Left.Y < -.3f);
			  case BTN.SHOOT: return (kb.IsKeyDown(pkeys.Shoot)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.A));
			  case BTN.BACK: return (kb.IsKeyDown(pkeys.Cancel)||pad.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.B));
			  default: return false; } }

		public static Vector2 RoundVector(Vector2 orig)
		{
			Vector2 rounded=orig;
			rounded.X=RoundFloat(rounded.X); rounded.Y=RoundFloat(rounded.Y);
			return rounded;
		}
		/// <summary>
		/// Rounds half away from zero using the tenths digit. Example: 2.7 gives rem 7 and
		/// truncates 3.7 to 3. 2.3 gives 2. -2.7 gives rem -7, so the result is (int)-2.7 - 1 = -3.
		/// -2.3 gives -2.
		/// </summary>
		public static int RoundFloat(float val)
		{
			float rounded=val;
			float rem=((rounded*10)%10);
			if (rem>=5) rounded=(int)(rounded+1);
			else if (rem>=-5) rounded=(int)(rounded);
			else rounded=(int)(rounded)-1;
			return (int)rounded;
		}
		public void ScaleUp() { if (profile.Scale<4) SetScale(profile.Scale+1); }
		public void ScaleDown() { if (profile.Scale>1) SetScale(profile.Scale-1); }
		/// <summary>
		/// Scales 1..3 open a window of 640x360 times the scale. Scale 4, which arcade always uses,
		/// goes fullscreen at the desktop mode. The render target is rebuilt afterwards because its
		/// size must match the back buffer.
		/// </summary>
		public void SetScale(int newscale)
		{
			if (ARCADE) newscale=4;
			profile.Scale=newscale;
			if (profile.Scale<4)
			{
			fullscale=profile.Scale;
			graphics.IsFullScreen = false;
			graphics.PreferredBackBufferWidth = WIDTH*profile.Scale;
			graphics.PreferredBackBufferHeight = HEIGHT*profile.Scale;
			}else{
			graphics.IsFullScreen = true;
			graphics.PreferredBackBufferWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
			graphics.PreferredBackBufferHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
			// Example: a 1920x1080 desktop gives fullscale 3 and yscale 3. The draw helpers scale
			// both axes by fullscale only.
			fullscale = (float)graphics.PreferredBackBufferWidth / (float)WIDTH;
			yscale = (float)graphics.PreferredBackBufferHeight / (float)HEIGHT;
						}
			graphics.ApplyChanges();
			if (mainRenderTarget!=null) mainRenderTarget.Dispose();
			mainRenderTarget=new RenderTarget2D(graphics.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight,
				false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
		}

		#region SCREWAROUNDMENU
		public void SetResolution(int paddingx, int paddingy)
		{	//screw this for now, as it won't work right
		}
		public void StartResolution()
		{	//screw this for now, as it won't work right
		}
		public void StartRemap()
		{ remap=new Remap(this); }
		/// <summary>
		/// Reports activity on the chosen pad only once one has been picked. Before that it is
		/// always false.
		/// </summary>
		public bool PadUsed()
		{
			if (controllerpicked) return PadUsed(pad); return false;
		}
		private bool PadUsed(Microsoft.Xna.Framework.Input.GamePadState bstate)
		{
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.X)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.B)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.Y)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.A)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadDown)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadLeft)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadRight)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.DPadUp)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.Start)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.Back)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.RightShoulder)) return true;
			if (bstate.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder)) return true;
			if (Math.Abs(bstate.ThumbSticks.Left.X)>.4f) return true;
			if (Math.Abs(bstate.ThumbSticks.Left.Y)>.4f) return true;
			return false;
		}
		#endregion
		public bool UseGamepad
		{ get { return controllerpicked; } }

		public static float getDistance(Vector2 target, Vector2 origin)
		{ return (float)Math.Sqrt(Math.Pow(target.X-origin.X,2)+Math.Pow(target.Y-origin.Y,2)); }
		/// <summary>
		/// Unit direction from origin to target, or zero when they coincide. Example: (3,4) from
		/// (0,0) has distance 5, giving (0.6, 0.8).
		/// </summary>
		public static Vector2 GetAngle(Vector2 target, Vector2 origin)
		{
			float distance=getDistance(target,origin);
			if (distance==0) return Vector2.Zero;
			else return new Vector2((target.X-origin.X)/distance, (target.Y-origin.Y)/distance);
		}
		/// <summary>
		/// Ignored when no stage exists. Modifiers stack in order. Easy divides by 4 with integer
		/// division, so 10 becomes 2. Heartless and the rich hat multiply by 1.5 through
		/// RoundFloat, so 7 becomes 11. The robin hat halves. Outside heartless, an extra life is
		/// given when the new score crosses a multiple of 5000, e.g. 4800 plus 300 leaves remainder
		/// 100, which is below 4800.
		/// </summary>
		public void AddPoints(int val)
		{
			if (stage==null) return;
			if (Easy) val/=4; if (Heartless) val=RoundFloat(1.5f*val);
			if (pc.HattrRobin) val /= 2; else if (pc.HattrRich) val=RoundFloat(1.5f*val);
//extra life hack section! AUUUUUUUUUUUUUUUUUUUUGH
			if (!Heartless && (score+val)%5000<score%5000) pc.ExtraLife();
//end of extra life hack section!
			score+=val;
			// The score is capped at 999,999,999 so it cannot overflow.
			if (score>999999999) score=999999999;
			stage.SetScorePos();
		}

		public long BestTime
		{ get { return profile.RecordMS; } }
		public long CurrentTime
		{ get { return timerBRend - timerBRstart; } }
		/// <summary>
		/// Returns [milliseconds, seconds, minutes]. Example: 125500 gives [500, 5, 2]. Minutes are
		/// not wrapped into hours.
		/// </summary>
		public List<int> ConvertToTime(long ms)
		{
			List<int> inits=new List<int>();
			inits.Add((int)(ms%1000));
			ms/=1000; inits.Add((int)(ms%60));
			ms/=60; inits.Add((int)(ms));
			return inits;
		}

		/// <summary>
		/// Goals are recalculated before the title resets, so the title sees goals earned in the
		/// run just ended.
		/// </summary>
		public void ResetTitle()
		{
			RecalculateGoals();
			title.Reset(); mode=0; breaktimer=0;
			images.Clear();
			if (bossrush)
				bossrush=false;
		}
		/// <summary>
		/// Lifetime kill and death counters only grow outside easy and boss rush.
		/// </summary>
		public void AddKill(bool IsBoss)
		{ if (Easy||bossrush) return;
			if (IsBoss) profile.TotalBossKills++;
			profile.TotalKills++;	}
		public void AddDeath() { if (Easy||bossrush) return; profile.TotalDeaths++;	}
		/// <summary>
		/// Synchronous: it restarts the storage steps and loops until they finish, so the caller
		/// blocks until the container opens and the write completes or fails.
		/// </summary>
		public void Save()
		{
				savingState = SavingState.ReadyToOpenStorageContainer;
				while (savingState != SavingState.NotSaving)
					UpdateSaving(this.IsTrialMode);
		}
		public void Close() { Save(); Exit(); }

		/// <summary>
		/// Only records settings and closes the transition with mode -3. Update calls SetupNewGame
		/// once the transition waits for input.
		/// </summary>
		public void NewGame(bool bossrushmode, int diff)
		{
			if (bossrushmode)
				difficulty=2;//Boss Rush is always done on Normal
			else
				difficulty=diff;
			gamewon=false;
			score=0;
			bossrush=bossrushmode;
			mode=-3;
			transition.Reset();
			transition.Close();
		}
		public void FinishBossRush()
		{
			timerBRend=timer.ElapsedMilliseconds;
		}

		/// <summary>
		/// Refuses to start before the title has reported loading, and returns to the title
		/// instead. All three boss HPs are reset to their maximums before SetUpStage, because
		/// IsBossRound reads them. Lives are 5 on easy, 1 on heartless or boss rush, otherwise 2.
		/// The boss rush clock starts here.
		/// </summary>
		public void SetupNewGame()
		{
			if (!donetitle)
				{ ResetTitle(); return; }
			pc.ResetStats();
			if (stage!=null)
				stage.EndRound();
			achievements.ResetAll();
			round=1; roundvic=0;
			if (bossrush)
				waveupgrade="Move quickly! Every second counts!";
			else
				waveupgrade=" ";
			score=0;
			mode=1; pc.PartyVision=false;
			dobreaktime=false;
			bossHP1=Boss1.GetHPM; bossHP2=Boss2.GetHPM; bossHP3=Boss3.GetHPM;
			SetUpStage();
			if (bossrush)
			{ bg.New(1,false,1);
				pc.Lives=1;
				timerBRstart=timer.ElapsedMilliseconds;
			}else
			{ if (difficulty==1) pc.Lives=5; else if (difficulty==3) pc.Lives=1; else pc.Lives=2; bg.New(1,false,0); }
		}

		public void StartDemo(bool autoplay)
		{
			if (autoplay)
				mode=-8;
			else
				mode=-6;
			transition.Reset();
			transition.Close();
		}

		/// <summary>
		/// Trial runs have no bosses. Boss rush makes every round a boss round until boss 3 falls.
		/// Once boss 3 is at 0 no round is a boss round. Otherwise every fifth round is one, e.g.
		/// round 10.
		/// </summary>
		public bool IsBossRound(int rid)
		{ if (IsTrialMode) return false; if (bossrush && bossHP3>0) return true; else if (bossHP3==0) return false; else return (rid%5==0); }
		public bool IsBossRush { get { return bossrush; } }
		public SpriteFont GetFont(int font)
		{ if (font==1) return font1; else if (font==2) return font2; else if (font==3) return font3; else if (font==4) return font4; else if (font==5) return font5;
			else return font3; }
		public int GetFontSize(int font)
		{ if (font==1) return 40; else if (font==2) return 24; else if (font==3) return 16; else if (font==4) return 12; else if (font==5) return 64; 
			else return 16;}
		public float StringLength(string s, int fontid)
		{ return GetFont(fontid).MeasureString(s).X; }
		/// <summary>
		/// Greedy wrap on spaces. Each word's width includes font spacing, and a word that would
		/// reach maxLineWidth starts a new line with "\n". Every word keeps a trailing space,
		/// including the last.
		/// </summary>
		public string WrapText(int fontID, string text, float maxLineWidth)
		{
			SpriteFont font = GetFont(fontID);
			string[] words = text.Split(' ');
			StringBuilder sb = new StringBuilder();
			float lineWidth = 0f;
			float spaceWidth = font.MeasureString(" ").X;

			foreach (string word in words)
			{Vector2 size = font.MeasureString(word); size.X+=font.Spacing;
				if (lineWidth + size.X < maxLineWidth)
				{ sb.Append(word + " ");
					lineWidth += size.X + spaceWidth + font.Spacing; }
				else
				{
					sb.Append("\n" + word + " ");
					lineWidth = size.X + spaceWidth + font.Spacing;
				}	}
			return sb.ToString();	}

		/// <summary>
		/// Builds the stage for the current round, passing the current boss HPs to a boss stage or
		/// the round-since-victory count to a normal one.
		/// </summary>
		private void SetUpStage()
		{ if( IsBossRound(round) )
		  stage=new ModeBoss(this, pc,round,false,bossHP1,bossHP2,bossHP3);
		  else stage=new ModeShoot(this, pc,round,false,roundvic); }
		/// <summary>
		/// Clearing both current and previous states to defaults means no button reads as down or
		/// as newly pressed until input is unlocked.
		/// </summary>
		public void LockInput(bool val)
		{
			lockinput=val;
			if (lockinput)
			{
			kb=new Microsoft.Xna.Framework.Input.KeyboardState();
			kbprev=kb;
			pad=new Microsoft.Xna.Framework.Input.GamePadState();
			padprev=pad;
			}
		}
		public void ToggleEpilepsy() { profile.Epilepsy=!profile.Epilepsy; }
		public bool Epilepsy { get { return profile.Epilepsy; } set { profile.Epilepsy=value; } }
		/// <summary>
		/// Call repeatedly. The first call opens the device selector, and later calls poll until it
		/// completes, store the device and set pickedstorage.
		/// </summary>
		private void PickStorageDevice()
		{
			if (!loadrequested)
			{ asyncResult=StorageDevice.BeginShowSelector(null, null); loadrequested=true; }
			else if (loadrequested&&asyncResult.IsCompleted)
			{ storageDevice = StorageDevice.EndShowSelector(asyncResult);
				pickedstorage = true; loadrequested=false; }
			return;
		}

		/// <summary>
		/// The order is significant. Sound and controller pick run first. Input is shifted, then
		/// storage must be chosen and read before anything else. Then come timers, exclusive
		/// overlays (resolution, remap, splash), the transition, the demo, and finally the active
		/// screen. Background and image effects update last.
		/// </summary>
		protected override void Update(GameTime gameTime)
		{
sfx.Update();
			// Until any pad shows activity, players one to four are polled in order. The first
			// active one becomes pindex for the rest of the session.
			if (!controllerpicked)
			{
			if (PadUsed(GamePad.GetState(PlayerIndex.One)))
			{ pindex = PlayerIndex.One; controllerpicked=true; }
			else if (PadUsed(GamePad.GetState(PlayerIndex.Two)))
			{ pindex = PlayerIndex.Two; controllerpicked=true; }
			else if (PadUsed(GamePad.GetState(PlayerIndex.Three)))
			{ pindex = PlayerIndex.Three; controllerpicked=true; }
			else if (PadUsed(GamePad.GetState(PlayerIndex.Four)))
			{ pindex = PlayerIndex.Four; controllerpicked=true; }
			}
			if (!lockinput)
			{ padprev=pad; pad=GamePad.GetState(pindex);
				kbprev=kb; kb=Keyboard.GetState(); }
			if (!pickedstorage)
			{ PickStorageDevice();
				return; }
			// The one-time load blocks this frame until ReadStorage reaches NotSaving. The title's
			// default difficulty depends on whether any high score exists.
			if (!loadedData)
			{
				savingState = SavingState.ReadyToOpenStorageContainer;
				while (true)
				{
					ReadStorage();
					if (savingState == SavingState.NotSaving)
						break;
				}
				loadedData=true;
				title.SetDefaultDifficulty(HighScore==0?1:2);
			}
			if (breaktimer>0) breaktimer--;
			if (copyticker>0) copyticker--;
			// While resolution or remap screens are open, only they and the background update.
			if (resolution!=null) { resolution.Update(); bg.Update(false); if (resolution.IsDone) resolution=null; return; }
			if (remap!=null) { remap.Update(); bg.Update(false); if (remap.IsDone) remap=null; return; }
			// Only the first splash updates. Finished ones are dropped until the last, which
			// closes the transition into mode -1 and clears the list once closed.
			if (splash.Count>0)
			{ splash[0].Update(KeyPress(BTN.SHOOT)&&loadedData);
				if (splash[0].IsDone&&splash.Count>1) { splash.RemoveAt(0); }
				else if (splash[0].IsDone) { if (mode!=-1) mode=-1;
						if (transition.IsIdle) { transition.Reset();
							transition.Close(); }
						if (transition.IsClosed) splash.Clear(); }
				else return; }
			// When a closing transition waits for input, the pending negative mode is carried out
			// and the transition reopens. Until it is opening, only the background updates.
			if (!transition.IsIdle)
			{ transition.Update(true);
				if (transition.WaitingForInput) { if (breaktime!=null) breaktime=null;
					if (mode==-2) breaktime=new BreakTime(this, 3);
					else if (mode==-1) { ResetTitle(); }
					else if (mode==-3) SetupNewGame();
					else if (mode==-4) breaktime=new BreakTime(this,4);
					else if (mode==-5) { breaktime=new BreakTime(this,5); bg.New(round,false,0); }
					else if (mode==-6) { demo=new Demo(this, false); }
					else if (mode==-7) { demo=null; ResetTitle(); }
					else if (mode==-8) { demo=new Demo(this, true); }
					else if (mode==1)
					{	stage.EndRound();
						if (score>9000) SetAchievement(16);
						if (profile.HighScore<score) profile.HighScore=score;
						// round counts the wave in progress, so round-1 is the number of waves
						// cleared. Lifetime score is capped at 10^16.
						if (!Easy) {	if (profile.HighWave<round-1) profile.HighWave=round-1;
							profile.TotalScore=Math.Min(profile.TotalScore+score,10000000000000000);
							profile.TotalWaves+=(round-1);}
						score=0;
						Save();
						ResetTitle(); }
					else
					{ ResetTitle(); }
					transition.Open(); }
				if (!transition.Opening) { bg.Update(false); return; } }
			// While a demo runs, it and the background are the only things updated. When it ends
			// the transition closes into -7.
			if (demo!=null) { demo.Update(); if (demo.IsDone()) { transition.Reset(); transition.Close(); mode=-7; }
				bg.Update(false); return; }
			if (trial!=null) { trial.Update(); if (trial.IsDone()) { trial=null; ResetTitle(); }
			} else if (breaktime!=null)
			{ breaktime.Update();
				// Finished break times route by mode. The -5 death screen is kept until the
				// transition replaces it. After a boss rush (-2), the time is stored as the record
				// when none exists or it is faster.
				if (breaktime.IsDone) { if (mode!=-5) breaktime=null;
					if (mode==2) shop.SetUpShop(round);
					else if (mode==-2) { transition.Reset(); transition.Close(); mode=-1;
					if (profile.RecordMS<0||timerBRend-timerBRstart<profile.RecordMS) profile.RecordMS=timerBRend-timerBRstart; }
					else if (mode==-4) { if (profile.HighScore<score) profile.HighScore=score; transition.Reset(); transition.Close(); mode=-1;}
					else if (mode==-5) { transition.Reset(); transition.Close(); mode=1; }
					else SetUpStage();
					dobreaktime=false; }
			}	else if (mode==0) title.Update();
			else if (mode==1)
			{ stage.Update(timer.ElapsedMilliseconds);
				// On death, boss rush returns straight to the title, and a normal run goes through
				// the -5 death screen.
				if (stage.IsDead()) { if (bossrush) mode=-1; else mode=-5;
					stage.EndRound(); stage.CleanUp();
					transition.Reset();
					transition.Close();
					bg.Update(false);
					return; }
				if (stage.IsDone())
				{ stage.CleanUp();
			// Checks for a finished stage run in order: trial cutoff after round 8, arcade end,
			// easy ending at round 20 or when boss 3 is next, game won, pending break, otherwise
			// the shop. Boss rush completion stops the clock and skips the shop.
			if (round==1 && Heartless) SetAchievement(0);
			if (round>=8&&IsTrialMode) trial=new TrialWave(this, 1);
			else if (ARCADE&&(bossHP1==0||round>=15))//ends at boss 1
						{
							if (profile.HighScore<score) profile.HighScore=score;
							trial=new TrialWave(this, 2);
						}
					else if ((round>=20||NextBoss==3)&&Easy)
					{ mode=-4;
						transition.Reset();
						transition.Close(); }
					else if (gamewon)
					{ gamewon=false; dobreaktime=false; roundvic=-1;
						if (bossrush)
						{ transition.Reset(); transition.Close(); FinishBossRush(); mode=-2; bg.Update(false); return; }
						mode=2; breaktime=new BreakTime(this, 2); pc.GetCape(); }
					else if (dobreaktime)
					{ dobreaktime=false; mode=2;
						breaktime=new BreakTime(this, 1); }
					else { mode=2; shop.SetUpShop(round); }
					breaktimer=0; }
				else if (KeyPress(BTN.PAUSE)) { dobreaktime=!dobreaktime; breaktimer=120; }
			}	else if (mode==2)
			{ shop.Update(timer.ElapsedMilliseconds);
				if (shop.IsDone())
				{ mode=1; round++;
					if (roundvic==-1) roundvic=1;
					else if (roundvic>0) roundvic++;
					if (round==11&&score==0) SetAchievement(7);
					if (!dobreaktime) SetUpStage();
					else { dobreaktime=false; breaktime=new BreakTime(this, 1); }
					breaktimer=0; }
				else if (KeyPress(BTN.PAUSE)) { dobreaktime=!dobreaktime; breaktimer=120; }
				if (shop.ShopMoving()) stage.UpdateImages(); }
			bg.Update(mode==1&&breaktime==null);
			// Walked backwards so RemoveAt does not skip the element after a removed one.
			for (int i=images.Count-1; i>=0; i--)
			{ images[i].Update(); if (images[i].IsDone()) images.RemoveAt(i); }
			base.Update(gameTime);
		}

		/// <summary>
		/// Out-of-range ids are ignored before indexing profile.Achievements.
		/// </summary>
		public void DrawAchievement(int ID, int linenumber)
		{ if (ID<0||ID>=AchievementEngine.COUNT) return;
			achievements.DrawCheeveDeets(profile.Achievements[ID], ID, linenumber);
		}

		public void DrawSprite(Texture2D sprite, Vector2 pos, Rectangle frame, bool flipped, Color clr)
		{ DrawSprite(sprite,pos,frame,flipped,clr,1.0f); }
		/// <summary>
		/// pos and frame are in canvas units. Position and scale are multiplied by fullscale, so a
		/// sprite at (10,20) lands at (30,60) at scale 3.
		/// </summary>
		public void DrawSprite(Texture2D sprite, Vector2 pos, Rectangle frame, bool flipped, Color clr, float addedscale)
		{ spriteBatch.Draw(sprite, Vector2.Multiply(pos, fullscale), frame,
		clr, 0.0f, Vector2.Zero, fullscale*addedscale, flipped?SpriteEffects.FlipHorizontally:SpriteEffects.None, 1.0f); }
		/// <summary>
		/// Destination corners and size are rounded with RoundFloat. The overload below truncates
		/// with an int cast instead.
		/// </summary>
		public void DrawSprite(Texture2D sprite, Rectangle mask, Rectangle drawarea, Color clr)
		{ spriteBatch.Draw(sprite, new Rectangle(RoundFloat(drawarea.X * fullscale), RoundFloat(drawarea.Y * fullscale), 
				RoundFloat(drawarea.Width * fullscale), RoundFloat(drawarea.Height * fullscale)), mask, clr); }
		public void DrawSprite(Texture2D sprite, Rectangle area, bool flipped, Color clr)
		{ spriteBatch.Draw(sprite, new Rectangle((int)(area.X * fullscale), (int)(area.Y * fullscale),
			(int)(area.Width * fullscale), (int)(area.Height * fullscale)), clr); }
		public void DrawText(int font, string str, Vector2 pos, Color clr)
		{ spriteBatch.DrawString(GetFont(font), str, Vector2.Multiply(pos, fullscale), clr, 0.0f,
			Vector2.Zero, fullscale, SpriteEffects.None, 1.0f); }
		public void DrawText(int font, string str, Vector2 pos) { DrawText(font, str, pos, Vector2.One); }
		/// <summary>
		/// Returns double the table value, e.g. font 1 gives 0.8. Unknown ids use the font 3 value.
		/// </summary>
		private float GetFontScale(int fontid)
		{ float scale; if (fontid==1) scale=.4f; else
		if (fontid==2) scale=.24f; else
		if (fontid==3) scale=.16f; else
		if (fontid==4) scale=.12f; else
		if (fontid==5) scale=.64f; else
		scale=.16f;
		return scale*2; }
		/// <summary>
		/// Draws two black copies offset by (0,2) and (2,2) canvas units, then white text on top,
		/// giving a drop-shadowed label.
		/// </summary>
		public void DrawText(int font, string str, Vector2 pos, Vector2 textscale)
		{ spriteBatch.DrawString(GetFont(font), str, Vector2.Multiply(pos, fullscale)+new Vector2(0,2*fullscale), Color.Black, 0.0f,
			Vector2.Zero, Vector2.Multiply(textscale, fullscale), SpriteEffects.None, 1.0f);
		spriteBatch.DrawString(GetFont(font), str, Vector2.Multiply(pos, fullscale)+new Vector2(2*fullscale), Color.Black, 0.0f,
			Vector2.Zero, Vector2.Multiply(textscale, fullscale), SpriteEffects.None, 1.0f);
		spriteBatch.DrawString(GetFont(font), str, Vector2.Multiply(pos, fullscale), Color.White, 0.0f,
			Vector2.Zero, Vector2.Multiply(textscale, fullscale), SpriteEffects.None, 1.0f); }

		/// <summary>
		/// The eyepatch covers the rightmost 348 canvas pixels. The shades band is offset
		/// vertically by the Player's ShadesOffset.
		/// </summary>
		public void DrawOverlays()
		{
			if (pc.Night) bg.DrawNight();
			if (pc.HattrEyepatch) DrawSprite(tm.GetTexture("effects\\eyepatch"), new Rectangle(WIDTH-348,0,348,HEIGHT), false, Color.White);
			else if (pc.HattrShades) DrawSprite(tm.GetTexture("effects\\sunglasses"), new Rectangle(0,HEIGHT-300+pc.ShadesOffset, WIDTH, 250), false, Color.White);
		}
		/// <summary>
		/// Nothing is drawn while the shop sits still. In party mode, a tinted canvas fill and
		/// flashing text replace the normal background, and the party state advances once per draw.
		/// </summary>
		public void DrawBG()
		{ if (mode==2&&!shop.ShopMoving()) return;
			if (PartyTime)
			{ DrawSprite(texblack, Canvas, false, PartyColor);
			StepPartyColor();
				// Over the 30-tick cycle, text positions change every 10 ticks, the colour every
				// 5, and 17 confetti bursts spawn at ticks 10 and 20.
				partyticker++; if (partyticker%10==0)
				{
				  partypos1=new Vector2(rand.Next(10,560),rand.Next(10,320));
				  partypos2=new Vector2(rand.Next(10,560),rand.Next(10,320));
				}
				if (partyticker==0) partyclr=Color.Red;
				else if (partyticker==5) partyclr=Color.Green;
				else if (partyticker==10) partyclr=Color.Orange;
				else if (partyticker==15) partyclr=Color.Blue;
				else if (partyticker==20) partyclr=Color.Yellow;
				else if (partyticker==25) partyclr=Color.Purple;
				if (partyticker>29) partyticker=0;
				if (partyticker==10||partyticker==20)
				{
				  Vector2 partypos=new Vector2(rand.Next(10,560),rand.Next(10,320)); int j=0;
				for (;j<17;j++) Ship.CreateConfetti(this, partypos); }
			String ptext; if (pc.HattrProper) ptext="TEA PARTY"; else if (pc.HattrGangsta) ptext="GET CRUNK"; else if (pc.Butts) ptext="SHAKE YO BUNS"; 
				else if (pc.Arms) ptext="BEER MUSCLES"; else ptext="PARTY TIME";
				DrawText(1, ptext, partypos1, partyclr*(Epilepsy?0.35f:1));
				DrawText(1, ptext, partypos2, partyclr*(Epilepsy?0.35f:1));
			}
			else bg.Draw();
		}

		/// <summary>
		/// Everything is drawn in canvas units into mainRenderTarget with point sampling. The first
		/// screen in the if chain that is active draws, then popups, transition and achievements
		/// draw on top.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			graphics.GraphicsDevice.SetRenderTarget(mainRenderTarget);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                             DepthStencilState.None, RasterizerState.CullCounterClockwise);


			DrawBG();
			foreach (ImageEffect img in images) img.Draw();
			if (resolution!=null) { resolution.Draw(); }
			else if (remap!=null) { remap.Draw(); }
			else if (demo!=null) demo.Draw();
			else if (splash.Count>0) splash[0].Draw();
			else if (trial!=null) trial.Draw();
			else if (breaktime!=null) breaktime.Draw();
			else if (mode==0) title.Draw();
			else if (mode==1) stage.Draw();
			else if (mode==2) { if (shop.ShopMoving()) stage.Draw(); shop.Draw(); }
			// Slide for the break popup: s rises 0 to 1 over its first 10 frames and falls over
			// its last 10, so y moves between -40 and 0. The source half shows whether a break is
			// pending.
			float s;
			if (breaktimer>0)
			{ if (breaktimer<10) s=breaktimer/10.0f; else if (breaktimer>110) s=(120-breaktimer)/10.0f; else s=1;
				DrawSprite(tm.GetTexture("title\\break-time-popup"), new Vector2((WIDTH-280)/2,-40+40*s),
				new Rectangle(dobreaktime?0:280,0,280,40),false,Color.White); }
			float brz;
			if (copyticker>0)
			{ if (copyticker>180) brz=(210-copyticker)*0.025f; else if (copyticker<40) brz=(copyticker)*0.025f; else brz=1;
				DrawSprite(tm.GetTexture("title\\copyright"), new Vector2(161,340), new Rectangle(0,0,318,16),
					false, Color.White*brz);
				}
			if (!transition.IsIdle) transition.Draw();
			if (achievements!=null) achievements.Draw();
            spriteBatch.End();
			graphics.GraphicsDevice.SetRenderTarget(null);

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone);

			// The finished frame is copied unscaled to the back buffer, since the target already
			// matches its size.
			spriteBatch.Draw(mainRenderTarget, renderpos, Color.White);

			spriteBatch.End();
		}
	}
}
