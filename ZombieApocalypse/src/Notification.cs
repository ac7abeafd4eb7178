using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// A pop-up at the top of the screen: a title, the contents widget and, when an info page
	/// type is given, a prompt that opens that page. It fades in, stays a few seconds (or, when it
	/// holds buttons, until one is pressed) and fades out. The NotificationManager shows one at a
	/// time.
	/// </summary>
	public class Notification : WidgetContainer
	{
		const float FadeTime = 0.25f;
		const float DisplayTime = 6.0f;

		public static int HUD_LoadLatestSavegame = StringUtil.JenkinsHash("HUD_LoadLatestSavegame");
		public static int HUD_ContinueAnyway = StringUtil.JenkinsHash("HUD_ContinueAnyway");

		public int _titleHash;
		public int _promptHash;
		public Type _infoPageType;
		public float Alpha;
		public bool Finished;

		float _displayedTime;
		ButtonPromptWidget _prompt;

		public Notification()
		{
		}

		public Notification(int titleHash, int promptHash, Type infoPageType, Widget contents, float width = 0, bool closeButton = true)
		{
			this.Init(titleHash, promptHash, infoPageType, contents, width, closeButton);
		}

		/// <summary>
		/// Notifications are a fixed part of the screen's width.
		/// </summary>
		public static float CalcWidth()
		{
			return 600 * GameImpl.Instance.OldCoordinateConverter;
		}

		/// <summary>
		/// Lays out the title, the contents and the prompt; a width of zero takes CalcWidth.
		/// </summary>
		public void Init(int titleHash, int promptHash, Type infoPageType, Widget contents, float width, bool closeButton)
		{
			this._titleHash = titleHash;
			this._promptHash = promptHash;
			this._infoPageType = infoPageType;
			this.Style = Widget.StyleType.Button;
			this.DeleteAllChildren();

			if (width <= 0) {
				width = CalcWidth();
			}
			float border = Widget.DefaultBorderWidth;
			float y = border;

			WidgetText title = new WidgetText(GameImpl.Translate(titleHash), Widget.StyleType.Default);
			title.MaxWidth = width - border * 2;
			title.Justify = GameStringUtil.Justify.Centre;
			title.LocalOffset = new Vector2(border, y);
			this.AddChild(title);
			y += title.Size.Y + Widget.DefaultSpacing;

			contents.LocalOffset = new Vector2(width * 0.5f - contents.Size.X * 0.5f, y);
			this.AddChild(contents);
			y += contents.Size.Y + Widget.DefaultSpacing;

			this._prompt = null;
			if (promptHash != 0 && infoPageType != null) {
				this._prompt = new ButtonPromptWidget(GameImpl.Translate(promptHash), GetInputFunctionForPage(infoPageType));
				this._prompt.LocalOffset = new Vector2(width * 0.5f - this._prompt.Size.X * 0.5f, y);
				this.AddChild(this._prompt);
				y += this._prompt.Size.Y + Widget.DefaultSpacing;
			}

			if (closeButton) {
				float size = GameImpl.Instance.ConvertOldScreenInt(32);
				NotificationCloseButton close = new NotificationCloseButton(new Vector2(size, size));
				close.LocalOffset = new Vector2(width - size - Widget.SmallSpacing, Widget.SmallSpacing);
				this.AddChild(close);
			}

			this.Size = new Vector2(width, y + border - Widget.DefaultSpacing);
			this.LocalOffset = new Vector2(Session.MainViewport.Width * 0.5f - this.Size.X * 0.5f, 96 * GameImpl.Instance.OldCoordinateConverter);
		}

		/// <summary>
		/// The key that opens an info page from a notification: the page's own key, or the info key.
		/// </summary>
		static InputFunction GetInputFunctionForPage(Type infoPageType)
		{
			if (infoPageType == typeof(QuestPage)) {
				return InputFunction.Quests;
			}
			if (infoPageType == typeof(MapPage)) {
				return InputFunction.Map;
			}
			if (infoPageType == typeof(CommunityPage)) {
				return InputFunction.Community;
			}
			return InputFunction.Inventory;
		}

		/// <summary>
		/// A notification with buttons stays up until one is pressed.
		/// </summary>
		public virtual bool HasButtonWidgets()
		{
			return false;
		}

		/// <summary>
		/// Another notification was added while this one is queued or shown.
		/// </summary>
		public virtual void OnNotificationAdded(Notification notification)
		{
		}

		/// <summary>
		/// The notification has faded out and leaves the screen.
		/// </summary>
		public virtual void OnFinished()
		{
		}

		/// <summary>
		/// Notifications that report losses in a fight wait until the fighting is over.
		/// </summary>
		public virtual bool WantWaitUntilCombatFinished()
		{
			return false;
		}

		protected virtual Notification CopyImpl()
		{
			Notification copy = new Notification();
			Widget contents = this.Children.Count > 1 ? this.Children[1] : new WidgetContainer();
			this.DeleteChild(contents);
			copy.Init(this._titleHash, this._promptHash, this._infoPageType, contents, this.Size.X, true);
			return copy;
		}

		/// <summary>
		/// The same notification laid out again, as after a font change.
		/// </summary>
		public Notification Copy()
		{
			return this.CopyImpl();
		}

		/// <summary>
		/// Opens the notification's info page on the controlled character when its key is pressed,
		/// and lets its buttons take input.
		/// </summary>
		public override bool HandleInput(Input input)
		{
			if (base.HandleInput(input)) {
				return true;
			}
			if (this._prompt != null && input.IsJustPressed(GetInputFunctionForPage(this._infoPageType))) {
				Character controlled = Session.Instance.ControlledCharacter;
				if (controlled != null) {
					Hud.Instance.InfoScreen.Push(InfoFile.Create(controlled, this._infoPageType));
					Hud.Instance.InfoScreen.OnActivate();
				}
				this.Finished = true;
				return true;
			}
			return false;
		}

		public override void Update()
		{
			this._displayedTime += GameImpl.FrameTime;
			if (this._displayedTime >= DisplayTime && !this.HasButtonWidgets()) {
				this.Finished = true;
			}
			this.Alpha = MathHelper.Clamp(this.Alpha + GameImpl.FrameTime * (this.Finished ? -1.0f : 1.0f) / FadeTime, 0.0f, 1.0f);
			base.Update();
		}

		/// <summary>
		/// Gone once faded out after it finished.
		/// </summary>
		public bool IsFinished()
		{
			return this.Finished && this.Alpha == 0.0f;
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			base.Draw(spriteBatch, offset, tint * this.Alpha);
		}
	}
}
