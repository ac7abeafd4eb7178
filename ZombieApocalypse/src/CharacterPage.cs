/*
 * Builds the info-screen page for one character, plus the small widgets it uses. Populate copies
 * the current children, clears them and lays the page out again in two columns, passing the old
 * children to each CreateOrRefresh call. Column one holds the inventory title and inventory;
 * column two holds skills, need bars, a right-aligned days-till-death line and, when the character
 * has a role, a role row with a Cancel button and a crop-planting checkbox for farmers. Click
 * matches the selected widget against the stored button and checkbox, changes the character and
 * sets WantRepopulate so the page is rebuilt. WidgetImage draws a tinted texture, ClickableIcon
 * switches source rectangles on hover and press, and SortByIcon cycles the session's inventory
 * sort order.
 */
using System;
using Microsoft.Xna.Framework;			// 29/10
using Microsoft.Xna.Framework.Graphics;	// 2/11
using System.Text;						// 2/11

using CoreLib;					// 29/10

namespace ZombieApocalypse
{
	public class CharacterPage : InfoPage		// 29/10
	{
		const float Seperation = 8f;
		public Character CurrentCharacter;

		public EquipmentContainerWidget InventoryWidget;

		/// <summary>
		/// Kept as fields so Click and CanSelect can compare them with the selected widget.
		/// </summary>
		WidgetText CancelRoleBtn;			// 25/6
		CheckboxWidget PlantNewCropsCheckbox;	// 25/6

		public override void BuildDisplayName(StringBuilder sb)		// 19/8
		{
			CurrentCharacter.BuildDisplayName(sb, true);
		}

		public override bool HasInventory()
		{
			return true;
		}

		/// <summary>
		/// Looks the class up by its full name, which resolves to this class.
		/// </summary>
		public static Type Type = Type.GetType("ZombieApocalypse.CharacterPage");
		/// <summary>
		/// Each key is the hash of a string ID and is passed to GameImpl.Translate for on-screen
		/// text.
		/// </summary>
		public static int HUD_Skills = StringUtil.JenkinsHash("HUD_Skills");			// 29/10
		public static int HUD_Inventory = StringUtil.JenkinsHash("HUD_Inventory");		// 29/10
		public static int HUD_Hunger = StringUtil.JenkinsHash("HUD_Hunger");					// 29/10
		public static int HUD_Thirst = StringUtil.JenkinsHash("HUD_Thirst");					// 29/10
		public static int HUD_SleepDeprivation = StringUtil.JenkinsHash("HUD_SleepDeprivation");	// 3/12
		public static int HUD_BloodSugar = StringUtil.JenkinsHash("HUD_BloodSugar");		// 3/11
		public static int HUD_LungCancer = StringUtil.JenkinsHash("HUD_LungCancer");		// 1/12
		public static int HUD_InfectionProgression = StringUtil.JenkinsHash("HUD_InfectionProgression");		// 22/12
		public static int HUD_Role = StringUtil.JenkinsHash("HUD_Role");							// 30/10
		public static int HUD_Guard = StringUtil.JenkinsHash("HUD_Guard");						// 30/10
		public static int HUD_Gatherer = StringUtil.JenkinsHash("HUD_Gatherer");					// 30/10
		public static int HUD_GathererShort = StringUtil.JenkinsHash("HUD_GathererShort");		// 6/1
		public static int HUD_Farmer = StringUtil.JenkinsHash("HUD_Farmer");					// 31/10
		public static int HUD_Builder = StringUtil.JenkinsHash("HUD_Builder");					// 30/10
		public static int HUD_Remaining = StringUtil.JenkinsHash("HUD_Remaining");				// 7/11
		public static int HUD_DaysTillDeath = StringUtil.JenkinsHash("HUD_DaysTillDeath");// 4/11 In E3 version, "Sunrises Till Death (+4-7 Per Sleep)"
		public static int HUD_PlantNewCrops = StringUtil.JenkinsHash("HUD_PlantNewCrops");		// 25/6
		public static int HUD_Repairing = StringUtil.JenkinsHash("HUD_Repairing");		// 15/8
		public static int HUD_Capturing = StringUtil.JenkinsHash("HUD_Capturing");		// 15/8

		/// <summary>
		/// Key for the story variable read through StoryManager.GetVariable; a non-zero value shows
		/// the blood sugar bar.
		/// </summary>
		public static int VAR_LearnedAliceHasDiabetes = StringUtil.JenkinsHash("VAR_LearnedAliceHasDiabetes");		// 3/11

		public CharacterPage(Character character)
		{
			CurrentCharacter = character;
		}

		public override void Activate()
		{
			base.Activate();

			Populate();
		}

		// 29/10
		public override void Populate()
		{
			// The old children are copied before DeleteAllChildren so the CreateOrRefresh calls
			// below can still search them.
			Widget[] oldChildren = new Widget[Children.Count];
			Children.CopyTo(oldChildren);
			DeleteAllChildren();

			// Size must be current before the layout reads Size.X and Size.Y below.
			CalcSize();

			#region Column 1
			float x = Widget.DefaultBorderWidth * 2f;
			float y = Widget.DefaultBorderWidth * 2f;

			// 29/10 Inventory
			InventoryTitleWidget invTitleWidget = InventoryTitleWidget.CreateOrRefresh(oldChildren, 
				GameImpl.Translate(HUD_Inventory), 
				CurrentCharacter.Inventory.GetWeight(), CurrentCharacter.GetMaxInventoryWeight());

			invTitleWidget.LocalOffset = new Vector2(x, y);
			AddChild(invTitleWidget);
			y += invTitleWidget.Size.Y + Widget.DefaultSpacing;

			
			// The inventory gets the height left under its title, minus the bottom border.
			InventoryWidget = EquipmentContainerWidget.CreateOrRefresh(
				oldChildren, 
				CurrentCharacter.Inventory, 
				CurrentCharacter,
				Size.Y - y - Widget.DefaultBorderWidth * 2f,
				null);

			InventoryWidget.LocalOffset = new Vector2(x, y);
			AddChild(InventoryWidget);
			y += InventoryWidget.Size.Y;

			#endregion

			#region Column 2
			y = Widget.DefaultBorderWidth * 2f;
			// Column two starts one border width to the right of the inventory.
			x += InventoryWidget.Size.X + Widget.DefaultBorderWidth;
			// Column two stretches to the page's right edge, minus the border.
			float width = Size.X - x - Widget.DefaultBorderWidth * 2f;

			// 29/10 - Skills
			if(!GameImpl.Instance.LargeFonts)
			{
				// Only in small fonts as it is separate in large (2/11)
				WidgetText skillTitle = WidgetText.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_Skills), Widget.StyleType.Default);
				skillTitle.MaxWidth = width;
				skillTitle.Justify = GameStringUtil.Justify.Right;
				skillTitle.LocalOffset = new Vector2(x, y);
				AddChild(skillTitle);
				y += skillTitle.Size.Y;
			}

			// Fills the shared static buffer that each SkillWidget below reads.
			CurrentCharacter.GetSkillEffects(Character._skillEffects);
			// Shows skill types 0 through 4 by casting the index.
			for (int i = 0; i < 5; i++)
			{
				SkillWidget skillWidget = SkillWidget.CreateOrRefresh(oldChildren, CurrentCharacter, (SkillType)i, Character._skillEffects, width);
				skillWidget.LocalOffset = new Vector2(x, y);
				AddChild(skillWidget);
				y += skillWidget.Size.Y;
			}

			y += Widget.DefaultSpacing;
			WidgetImage div = new WidgetImage(Widget.White, new Vector2(width, 1));
			div.LocalOffset = new Vector2(x, y);
			AddChild(div);
			y += div.Size.Y + Widget.DefaultSpacing;

			// 29/10 Hunger
			HealthBarWidget hungerWidget = HealthBarWidget.CreateOrRefresh(
				oldChildren, GameImpl.Translate(HUD_Hunger),
				CurrentCharacter.GetHunger(), Character.HungerCriticalTime, Character.HungerDieTime, Character.HungerDieTime,
				Sun.DayLengthSecs, width);
			hungerWidget.LocalOffset = new Vector2(x, y);
			AddChild(hungerWidget);
			y += hungerWidget.Size.Y;

			// Thirst
			HealthBarWidget thirstWidget = HealthBarWidget.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_Thirst),
				CurrentCharacter.GetThirst(), Character.ThirstCriticalTime, Character.ThirstDieTime, Character.ThirstDieTime,
				Sun.DayLengthSecs, width);
			thirstWidget.LocalOffset = new Vector2(x, y);
			AddChild(thirstWidget);
			y += thirstWidget.Size.Y;

			// Sleep (7/12)
			HealthBarWidget sleepWidget = HealthBarWidget.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_SleepDeprivation),
				CurrentCharacter.GetSleepDeprivation(), Character.SleepDeprivationCriticalTime, Character.SleepDeprivationDieTime, Character.SleepDeprivationDieTime,
				Sun.DayLengthSecs, width);
			sleepWidget.LocalOffset = new Vector2(x, y);
			AddChild(sleepWidget);
			y += sleepWidget.Size.Y;

			HealthBarWidget lungCancerWidget;
			// The lung cancer bar appears only while the value is above zero, on a fixed 0 to 1
			// scale.
			if(CurrentCharacter.GetLungCancer() > 0f)
			{
				lungCancerWidget = HealthBarWidget.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_LungCancer),
				CurrentCharacter.GetLungCancer(), 0f, 1f, 1f, 0f, width);
				lungCancerWidget.LocalOffset = new Vector2(x, y);
				AddChild(lungCancerWidget);
				y += lungCancerWidget.Size.Y;
			}

			HealthBarWidget bloodSugarWidget;
			// The blood sugar bar is shown for one specific character ID, and only once the story
			// variable is non-zero.
			bool AliceHasDiabetes = (CurrentCharacter.GetUniqueID() == Character.UNIQUEID_AliceIvers && StoryManager.Instance.GetVariable(VAR_LearnedAliceHasDiabetes) != 0);
			// E3 fixed blood sugar bar
			if (AliceHasDiabetes)
			{
				bloodSugarWidget = HealthBarWidget.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_BloodSugar),
					CurrentCharacter.GetBloodSugar(), Character.BloodSugarHyperglycemiaLevel, Character.BloodSugarCriticalLevel, Character.BloodSugarDieLevel,
					Sun.DayLengthSecs, width);
				bloodSugarWidget.LocalOffset = new Vector2(x, y);
				AddChild(bloodSugarWidget);
				y += bloodSugarWidget.Size.Y;
			}

			WidgetText deathText = WidgetText.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_DaysTillDeath),
				Widget.StyleType.Default);
			deathText.MaxWidth = width;
			deathText.Justify = GameStringUtil.Justify.Right;
			// Right-aligns the text by placing it at the column's right edge minus its own width.
			deathText.LocalOffset = new Vector2(x + width - deathText.Size.X, y);
			AddChild(deathText);
			y += deathText.Size.Y + 4f;

			#region Role
			// The role row is laid out only when the character has a role.
			if(CurrentCharacter.GetRole() != Role.None)
			{
				WidgetImage roleDiv = new WidgetImage(Widget.White, new Vector2(width, 1));
				roleDiv.LocalOffset = new Vector2(x, y);
				AddChild(roleDiv);
				y += roleDiv.Size.Y + Widget.DefaultSpacing;

				// Get role image and text
				Texture2D roleImage = null;
				string roleText = null;
				switch (CurrentCharacter.GetRole())
				{
					case Role.Farmer:
						roleImage = Cursor.CursorUseWateringCan;
						roleText = GameImpl.Translate(HUD_Farmer);
						break;
					case Role.Gatherer:		// 6/1 Done
						roleImage = Cursor.CursorGather;
						roleText = GameImpl.Translate(HUD_Gatherer);
						// Show amount left
						Prop gatherTarget = Terrain.Instance.GetProp(CurrentCharacter.GathererGatherTarget.X, CurrentCharacter.GathererGatherTarget.Y);
						// The remaining amount is added only when the gather target tile has a
						// prop holding an item of the gathered resource type.
						if (gatherTarget != null)
						{
							Equipment amountLeft = gatherTarget.Inventory.FindItemOfType(CurrentCharacter.GathererResourceType);
							if (amountLeft != null)
							{
								// Produces the role text, a space, then in brackets the item's
								// name, a colon, the amount and the translated remaining word.
								StringBuilder s = new StringBuilder(50);
								s.Append(roleText);
								s.Append(' ');
								s.Append('(');
								amountLeft.BuildDisplayName(s, true);
								s.Append(':');
								s.Append(' ');
								s.AppendWithoutGarbage(amountLeft.Amount);
								s.Append(' ');
								s.Append(GameImpl.Translate(HUD_Remaining));
								s.Append(')');
								roleText = s.ToString();
							}
						}
						break;
					case Role.Guard:
						roleImage = Cursor.CursorGuard;
						roleText = GameImpl.Translate(HUD_Guard);
						break;
					case Role.Builder:
						roleImage = Cursor.CursorBuild;
						roleText = GameImpl.Translate(HUD_Builder);
						break;
					case Role.Repairing:
						roleImage = Cursor.CursorBuild;
						roleText = GameImpl.Translate(HUD_Repairing);
						break;
					case Role.Capturing:
						roleImage = Cursor.CursorBuild;
						roleText = GameImpl.Translate(HUD_Capturing);
						break;
				}

				// A role not handled in the switch leaves image and text null, so only the divider
				// is drawn.
				if (roleImage != null && roleText != null)
				{
					// Add 'Cancel' button (25/6)
					CancelRoleBtn = WidgetText.CreateOrRefresh(oldChildren, GameImpl.Translate(EquipmentTransferAmountWidget.HUD_Cancel), Widget.StyleType.Outline);
					CancelRoleBtn.Border = new Vector2(Widget.SmallSpacing, Widget.SmallSpacing);
					CancelRoleBtn.Selectable = true;
					AddChild(CancelRoleBtn);

					// Icon edge is 64 in large fonts or 32 otherwise, scaled by
					// OldCoordinateConverter.
					float roleImageSize = (GameImpl.Instance.LargeFonts ? 64 : 32) * GameImpl.Instance.OldCoordinateConverter;
					WidgetImage roleWidgetImage = new WidgetImage(roleImage, new Vector2(roleImageSize, roleImageSize));
					AddChild(roleWidgetImage);
					WidgetText roleWidgetText = new WidgetText(roleText, StyleType.Default);
					// The text gets whatever width is left after the icon, the Cancel button and a
					// border.
					roleWidgetText.MaxWidth = width - roleWidgetImage.Size.X - CancelRoleBtn.Size.X - Widget.DefaultBorderWidth;
					AddChild(roleWidgetText);

					// The row height is the tallest of the three widgets; each one is centred at y
					// plus half of the difference between this height and its own height.
					float maxHeight = Math.Max(Math.Max(roleWidgetImage.Size.Y, roleWidgetText.Size.Y), CancelRoleBtn.Size.Y);

					roleWidgetImage.LocalOffset = new Vector2(x, y + maxHeight * 0.5f - roleWidgetImage.Size.Y * 0.5f);
					roleWidgetText.LocalOffset = new Vector2(roleWidgetImage.Right() + Widget.DefaultSpacing, y + maxHeight * 0.5f - roleWidgetText.Size.Y * 0.5f);
					// Placed after the text, so the text's width must be set before its Right() is
					// read.
					CancelRoleBtn.LocalOffset = new Vector2(roleWidgetText.Right() + Widget.DefaultSpacing, y + maxHeight * 0.5f - CancelRoleBtn.Size.Y * 0.5f);

					// Only farmers can plant new crops (26/6)
					if (CurrentCharacter.GetRole() == Role.Farmer)
					{
						PlantNewCropsCheckbox = CheckboxWidget.CreateOrRefresh(oldChildren, GameImpl.Translate(HUD_PlantNewCrops), CurrentCharacter.PlantNewCrops);
						// The checkbox goes to the right of Cancel, in the same row.
						PlantNewCropsCheckbox.LocalOffset = new Vector2(CancelRoleBtn.Right() + Widget.DefaultSpacing, y + maxHeight * 0.5f - PlantNewCropsCheckbox.Size.Y * 0.5f);
						AddChild(PlantNewCropsCheckbox);
					}
				}
			}
			#endregion			
			#endregion
		}

		// 30/10
		public override void Click()
		{
			// 25/6 'Cancel' button
			if (Selected == CancelRoleBtn)
			{
				// Clearing the role also pins the hang-out location to the current tile; the
				// repopulate request removes the role row.
				CurrentCharacter.SetRole(Role.None);
				CurrentCharacter.HangOutLocation = CurrentCharacter.Tile;
				Hud.Instance.InfoScreen.WantRepopulate = true;
				return;
			}
		
			// 26/6 'Plant new crops' checkbox
			if (Selected == PlantNewCropsCheckbox)
			{
				// Toggles the flag and requests a rebuild so the checkbox shows its new state.
				CurrentCharacter.PlantNewCrops = !CurrentCharacter.PlantNewCrops;
				Hud.Instance.InfoScreen.WantRepopulate = true;
				return;
			}

			base.Click();
		}

		public override bool CanSelect()
		{
			// Only the Cancel button and the checkbox are selectable on this page.
			return (Selected == CancelRoleBtn) || (Selected == PlantNewCropsCheckbox);
		}
	}

	public class CheckboxWidget : WidgetContainer
	{
		WidgetImage WidgetCheckBox;
		string Caption;
		bool IsChecked;

		/// <summary>
		/// Reuses the first old child that is a CheckboxWidget with the same caption; a new widget
		/// is already populated by its constructor, while a reused one gets the new state and is
		/// rebuilt.
		/// </summary>
		public static CheckboxWidget CreateOrRefresh(Widget[] children, string caption, bool isChecked)
		{
			CheckboxWidget cw = null;
			foreach (Widget w in children)
			{
				CheckboxWidget c = w as CheckboxWidget;
                if (c != null && c.Caption == caption)
				{
					cw = c;
					break;
				}
			}

			if (cw == null)
			{
				cw = new CheckboxWidget(caption, isChecked);
				return cw;
			}

			cw.IsChecked = isChecked;
			cw.Populate();
			return cw;
		}

		public CheckboxWidget(string caption, bool isChecked)
		{
			Caption = caption;
			IsChecked = isChecked;
			Populate();
		}

		public override void Populate()
		{
			DeleteAllChildren();

			Style = StyleType.Outline;
			WidgetText captionText = new WidgetText(Caption, StyleType.Default);
			// The box is a square with each side equal to the caption's height.
			WidgetCheckBox = new WidgetImage(VolumeIcon, new Vector2(captionText.Size.Y));

			// Height is the caption plus small spacing above and below; width adds the padding,
			// box, gap, caption and padding.
			float height = captionText.Size.Y + Widget.SmallSpacing * 2;
			float sizeX = Widget.SmallSpacing +
				WidgetCheckBox.Size.X + Widget.DefaultSpacing +
				captionText.Size.X + Widget.SmallSpacing;

			WidgetCheckBox.LocalOffset = new Vector2(Widget.SmallSpacing, 
				height * 0.5f - WidgetCheckBox.Size.Y * 0.5f);
			
			captionText.LocalOffset = new Vector2(
				WidgetCheckBox.Right() + Widget.DefaultSpacing,
				height * 0.5f - captionText.Size.Y * 0.5f);

			AddChild(captionText);
			AddChild(WidgetCheckBox);

			Size = new Vector2(sizeX, height);
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			base.Draw(spriteBatch, offset, tint);

			if (IsChecked)
			{
				// The tick covers the box's absolute rectangle: parent offset plus this widget's
				// offset plus the box's offset.
				offset += LocalOffset + WidgetCheckBox.LocalOffset;
				spriteBatch.Draw(Widget.Tick, 
					new Rectangle((int)offset.X, (int)offset.Y, 
					(int)WidgetCheckBox.Size.X, (int)WidgetCheckBox.Size.Y), Color.White);
			}
		}

		public override bool IsSelectable() { return true; }
	}
}

//===================
// Helper widgets (8/11)
//===================
namespace ZombieApocalypse
{
	public class WidgetImage : Widget
	{
		public Texture2D Image;
		/// <summary>
		/// An outline is drawn only when this colour's alpha is non-zero, so the transparent
		/// default draws none.
		/// </summary>
		public Color OutlineCol = Color.Transparent;

		public Color Tint = Color.White;
		public Rectangle? SourceRect = null;
		public bool DoClickAnim = false;

		public WidgetImage(Texture2D image, Vector2 size)
		{
			Image = image;
			Size = size;
		}
		
		public WidgetImage(Texture2D image, Vector2 size, Rectangle source)
		{
			Image = image;
			Size = size;
			SourceRect = source;
		}
		
		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			// The widget's own tint is combined with the tint passed down from the parent.
			tint = MathUtil.Modulate(Tint, tint);

			Rectangle rect = new Rectangle(
				(int)(offset.X + LocalOffset.X),
				(int)(offset.Y + LocalOffset.Y),
				(int)(Size.X), (int)(Size.Y));
			if (DoClickAnim)
			{
				// With the click animation on, the image moves vertically by the session's
				// stick-click offset minus 2.
				rect.Y += Session.Instance.GetStickClickIconOffset() - 2;
			}
			// A darkened image is drawn in grey, otherwise in white, before the tint is applied.
			Color drawTint = (Darken == true) ? Color.Gray : Color.White;
			spriteBatch.Draw(Image, rect, SourceRect, MathUtil.Modulate(drawTint, tint));
			if (OutlineCol.A != 0)
			{
				Widget.DrawRectOutline(spriteBatch, rect, MathUtil.Modulate(OutlineCol, tint));
			}
		}
	}

	public class ClickableIcon : WidgetImage
	{
		protected bool _pressed;
		protected Rectangle _source;
		protected Rectangle _hoveringSource;
		protected Rectangle _clickedSource;
		protected ButtonPromptWidget _hoveringPrompt;

		public ClickableIcon(Texture2D image, Vector2 size, Rectangle source, Rectangle hoveringSource, Rectangle clickedSource, ButtonPromptWidget hoveringPrompt)
			: base(image, size, source)
		{
			_source = source;
			_hoveringSource = hoveringSource;
			_clickedSource = clickedSource;
			_hoveringPrompt = hoveringPrompt;
		}

		protected virtual bool IsDisabled() { return false; }
		protected virtual void OnPressed() { }
		protected virtual void OnClicked() { }

		public override bool HandleInput(Input input)
		{
			// Only the mouse cursor triggers hover and clicks; pad input and a disabled icon fall
			// through to the reset branch.
			if (GlobalRect.Contains(input.CursorPos) && !input.IsUsingPad && !IsDisabled())
			{
				SourceRect = _hoveringSource;

				if (_hoveringPrompt != null)
				{
					Hud.Instance.ButtonPromptBar.HoveringIconPrompt = _hoveringPrompt;
				}

				// A press shows the clicked source and marks the icon pressed; the click fires
				// later.
				if (input.IsPressed(InputFunction.Menu_Click))
				{
					SourceRect = _clickedSource;
					OnPressed();
					_pressed = true;
					return true;
				}

				// OnClicked runs on the first input after the press is no longer reported while
				// the cursor is still over the icon.
				if (_pressed)
				{
					OnClicked();
					_pressed = false;
					return true;
				}
			}
			else
			{
				// Moving off the icon restores the normal source and cancels a pending click.
				SourceRect = _source;
				_pressed = false;
			}
			return base.HandleInput(input);
		}

		public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
		{
			if(IsDisabled())
			{
				// Disabled icons are drawn darker.
				tint = MathUtil.Modulate(tint, Color.DarkGray);
			}

			base.Draw(spriteBatch, offset, tint);
		}
	}

	public class SortByIcon : ClickableIcon
	{
		/// <summary>
		/// GetTex and GetPrompt are evaluated only when the constructor runs.
		/// </summary>
		private static Texture2D GetTex()
		{
			switch (Session.Instance.InventorySortBy)
			{
				case SortBy.Time: return Widget.SortByTime;
				case SortBy.Weight: return Widget.SortByWeight;
				case SortBy.WeightTotal: return Widget.SortByWeightTotal;
				case SortBy.Value: return Widget.SortByValue;
				case SortBy.ValueTotal: return Widget.SortByValueTotal;
				case SortBy.Type: return Widget.SortByType;
				default: return null;
			}
		}

		private static ButtonPromptWidget GetPrompt()
		{
			switch (Session.Instance.InventorySortBy)
			{
				case SortBy.Time: return Hud.Instance.ButtonPromptBar.BtnPromptSortByTime;
				case SortBy.Weight: return Hud.Instance.ButtonPromptBar.BtnPromptSortByWeight;
				case SortBy.WeightTotal: return Hud.Instance.ButtonPromptBar.BtnPromptSortByTotalWeight;
				case SortBy.Value: return Hud.Instance.ButtonPromptBar.BtnPromptSortByPrice;
				case SortBy.ValueTotal: return Hud.Instance.ButtonPromptBar.BtnPromptSortByTotalPrice;
				case SortBy.Type: return Hud.Instance.ButtonPromptBar.BtnPromptSortByType;
				default: return null;
			}
		}

		/// <summary>
		/// The normal state uses the top 64-pixel cell; hover and clicked share the cell below it.
		/// </summary>
		public SortByIcon(Vector2 size)
			: base(GetTex(), size, new Rectangle(0, 0, 64, 64), new Rectangle(0, 64, 64, 64), new Rectangle(0, 64, 64, 64), GetPrompt())
		{

		}

		protected override void OnClicked()
		{
			// Moves the session to the next sort order.
			Session.Instance.IncrementSortBy(1);
		}
	}
}
