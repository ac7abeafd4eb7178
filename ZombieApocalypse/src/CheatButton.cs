/*
 * Builds one row of the cheat menu. The constructor overload chosen decides what the row does: run
 * a callback, open a sub-menu mode, drive a slider, set skill stars or a face morph, or spawn
 * equipment, buildings or infected. Populate clears the row and lays its child widgets out left to
 * right through Add. OnClicked and HandleInput then act on whichever fields the constructor set.
 * The helper widgets below reach back through Parent to their CheatButton and its CheatMenu, so
 * they rely on being nested in that order.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	public class CheatButton : WidgetContainer
	{
		public CheatButton( string caption, CheatMenuOnClickedFunc cheatMenuOnClickedFunc )
		{
			_caption = caption;
			_onClickedFunc = cheatMenuOnClickedFunc;
		}

		public CheatButton( string caption, CheatMenuOnClickedFunc cheatMenuOnClickedFunc, CheatMenuCheckBoxGetValFunc cheatMenuCheckBoxGetValFunc )
		{
			_caption = caption;
			_onClickedFunc = cheatMenuOnClickedFunc;
			_checkBoxGetValFunc = cheatMenuCheckBoxGetValFunc;
		}

		public CheatButton( string caption, CheatMenu.Mode onClickedMode )
		{
			_caption = caption;
			_onClickedMode = onClickedMode;
		}

		public CheatButton( string caption, SliderBar.SetAmountFunc setAmountFunc, SliderBar.GetAmountFunc getAmountFunc, float step, float min, float max )
		{
			_caption = caption;
			_sliderSetValFunc = setAmountFunc;
			_sliderGetValFunc = getAmountFunc;
			_sliderStep = step;
			_sliderMin = min;
			_sliderMax = max;
		}

		public CheatButton( string caption, SliderBar.SetAmountFunc setAmountFunc, SliderBar.GetAmountFunc getAmountFunc, float step, float min, SliderBar.GetAmountFunc maxFunc )
		{
			_caption = caption;
			_sliderSetValFunc = setAmountFunc;
			_sliderGetValFunc = getAmountFunc;
			_sliderStep = step;
			_sliderMin = min;
			_sliderGetMaxFunc = maxFunc;
		}

		public CheatButton( string caption, SkillType skillType )
		{
			_caption = caption;
			_skillType = skillType;
			_sliderStep = 1.0f;
			_sliderMin = 0.0f;
			_sliderMax = 5.0f;
		}

		/// <summary>
		/// Face-morph rows get a slider whose maximum is the number of morph types mapped to this
		/// channel. If three types share the channel, the range is 0..3 in steps of 0.1: the
		/// integer part picks the type and the fraction sets its amount.
		/// </summary>
		public CheatButton( string caption, FaceMorphChannel faceMorphChannel )
		{
			_caption = caption;
			_faceMorphChannel = faceMorphChannel;
			_sliderSetValFunc = SetFaceMorph;
			_sliderGetValFunc = GetFaceMorph;
			_sliderStep = 0.1f;
			_sliderMin = 0.0f;
			_sliderMax = 0;
			for( int i = 0; i < Character.ModelManager.FaceMorphChannelForType.Length; ++i ) {
				if( Character.ModelManager.FaceMorphChannelForType[i] == _faceMorphChannel )
					_sliderMax++;
			}
		}

		/// <summary>
		/// Caption stays unset here; Populate fills it from the spawned object's display name when
		/// no mode is set.
		/// </summary>
		public CheatButton( Type spawnType )
		{
			_spawnType = spawnType;
		}

		public CheatButton( string caption, InfectionType infectionType )
		{
			_caption = caption;
			_infectionType = infectionType;
		}


		public CheatButton( string caption, Community community, CheatMenu.Mode onClickedMode )
		{
			_caption = caption;
			_community = community;
			_onClickedMode = onClickedMode;
		}

		public CheatButton( string caption, Community community, Type spawnType, CheatMenu.Mode onClickedMode )
		{
			_caption = caption;
			_community = community;
			_spawnType = spawnType;
			_onClickedMode = onClickedMode;
		}

		/// <summary>
		/// Limits on objects created from the cheat menu; Populate disables the spawn buttons once
		/// a count reaches its limit.
		/// </summary>
		public static int MaxCharactersSpawned = 1000;
		public static int MaxPropsSpawned = 1000;

		/// <summary>
		/// Scans every game object on each call, so the cost grows with the world's object count.
		/// </summary>
		public static int GetNumCharactersSpawned()
		{
			int numCharacters = 0;
			foreach( GameObject obj in GameObjectManager.Instance.GameObjects ) {
				Character ch = obj as Character;
				if( ch != null && ch.SpawnedByCheatMenu ) {
					numCharacters++;
				}
			}
			return numCharacters;
		}

		public static int GetNumPropsSpawned()
		{
			int numProps = 0;
			foreach( GameObject obj in GameObjectManager.Instance.GameObjects ) {
				Prop prop = obj as Prop;
				if( prop != null && prop.SpawnedByCheatMenu ) {
					numProps++;
				}
			}
			return numProps;
		}

		public override void Populate()
		{
			// Clears the children first so Populate can run again, as OnClicked does for checkbox
			// rows, without duplicating widgets.
			DeleteAllChildren();
			switch( _onClickedMode ) {
			case CheatMenu.Mode.SpawnSurvivor:
			case CheatMenu.Mode.SpawnInfected:
			case CheatMenu.Mode.ChooseInfectedStrain:
			case CheatMenu.Mode.ChooseSurvivorCommunity:
				Disabled = GetNumCharactersSpawned() >= MaxCharactersSpawned;
				break;
			}
			Style = StyleType.Outline;
			float x = SmallSpacing;
			float y = SmallSpacing;

			if( _spawnType != null ) {
				// A throwaway instance is created only to read its display name and icon, and to
				// test whether it is a Prop.
				GameObject go = Activator.CreateInstance( _spawnType ) as GameObject;
				if( _onClickedMode == CheatMenu.Mode.Invalid ) {
					_caption = go.GetDisplayNameString();
					Equipment equipment = go as Equipment;
					if( equipment != null ) {
						WidgetImage image = new WidgetImage( equipment.Icon, new Vector2( GameImpl.Instance.LineHeight, GameImpl.Instance.LineHeight ) );
						image.OutlineCol = Color.White;
						Add( ref x, ref y, image );
					}
				}
				if( go as Prop != null )
					Disabled = GetNumPropsSpawned() >= MaxPropsSpawned;
			}
			if( _infectionType != InfectionType.None ) {
				WidgetImage image = new WidgetImage( Hud.Biohazard, new Vector2( GameImpl.Instance.LineHeight, GameImpl.Instance.LineHeight ) );
				image.Tint = Character.InfectionCol[(int)_infectionType];
				Add( ref x, ref y, image );
				Disabled = GetNumCharactersSpawned() >= MaxCharactersSpawned;
			}

			Add( ref x, ref y, new WidgetText( _caption, StyleType.Default ) );

			// The checkbox only draws; its ticked state is read from the parent's getter on every
			// frame.
			if( _checkBoxGetValFunc != null ) {
				Add( ref x, ref y, new CheatMenuCheckbox() );
			}
			
			// The maximum is either read live through _sliderGetMaxFunc or fixed from _sliderMax,
			// depending on which constructor was used.
			if( _sliderGetValFunc != null ) {
				if( _sliderGetMaxFunc != null ) {
					Add( ref x, ref y, new SliderBar( 200 * GameImpl.Instance.OldCoordinateConverter, 32 * GameImpl.Instance.OldCoordinateConverter, _sliderMin, _sliderGetMaxFunc, _sliderSetValFunc, _sliderGetValFunc ) );
				}
				else {
					Add( ref x, ref y, new SliderBar( 200 * GameImpl.Instance.OldCoordinateConverter, 32 * GameImpl.Instance.OldCoordinateConverter, _sliderMin, _sliderMax, _sliderSetValFunc, _sliderGetValFunc ) );
				}
			}

			// Skill rows always get five stars, levels 1 to 5; CheatMenuSkillStar.Draw decides
			// which ones show and how they are tinted.
			if( _skillType != SkillType.Invalid ) {
				Character character = ( Parent as CheatMenu ).Object as Character;
				float starSize = GameImpl.Instance.LineHeight;
				for( int i = 1; i <= 5; ++i ) {
					Add( ref x, ref y, new CheatMenuSkillStar( starSize, i ) );
				}
			}

			// x already includes the spacing after the last child; y only needs the bottom margin
			// added before both become the row size.
			y += SmallSpacing;
			Size = new Vector2( x, y );
		}

		/// <summary>
		/// Places every child in a single row at height SmallSpacing, advances x past the child's
		/// Right() plus spacing, and keeps y at the tallest Bottom() seen. With SmallSpacing 4, a
		/// 20-wide child placed at x=4 moves the next child to 28.
		/// </summary>
		private void Add( ref float x, ref float y, Widget widget )
		{
			widget.LocalOffset = new Vector2(x, SmallSpacing);
			AddChild( widget );
			x = widget.Right() + SmallSpacing;
			y = Math.Max( y, widget.Bottom() );
		}

		public override bool IsSelectable()
		{
			return !Disabled;
		}

		/// <summary>
		/// True for any row that has an action for OnClicked to take; pure slider and skill rows
		/// return false.
		/// </summary>
		public bool CanClick()
		{
			return _onClickedFunc != null || _onClickedMode != CheatMenu.Mode.Invalid || _spawnType != null || _infectionType != InfectionType.None;
		}

		/// <summary>
		/// The checks run in a fixed priority: callback, then sub-menu mode, then spawn type, then
		/// infection. A row that carries both a mode and a spawn type opens the sub-menu and passes
		/// the type and community along to it.
		/// </summary>
		public void OnClicked()
		{
			if( Disabled ) {
				return;
			}
			if( _onClickedFunc != null ) {
				_onClickedFunc();
				// Checkbox rows rebuild after the callback so the widgets reflect the toggled
				// state.
				if( _checkBoxGetValFunc != null ) {
					Populate();
				}
				return;
			} else if( _onClickedMode != CheatMenu.Mode.Invalid ) {
				CheatMenu cheatMenu = new CheatMenu( _onClickedMode );
				cheatMenu.SpawnCommunity = _community;
				cheatMenu.SpawnBuildingType = _spawnType;
				( Parent as CheatMenu ).SetChild( cheatMenu );
				return;
			} else if( _spawnType != null ) {
				GameObject go = Activator.CreateInstance( _spawnType ) as GameObject;
				Equipment equipment = go as Equipment;
				if( equipment != null ) {
					BasicModelObject receiver = null;
					EquipmentContainerWidget inventoryWidget = null;
					// The receiver is the character or prop shown on the current info page; if the
					// page is neither, nothing is spawned.
					CharacterPage cp = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as CharacterPage;
					BuildingPage bp = Hud.Instance.InfoScreen.GetCurrentInfoFile().GetCurrentPage() as BuildingPage;
					if( cp != null ) {
						receiver = cp.CurrentCharacter;
						inventoryWidget = cp.InventoryWidget;
					}
					if( bp != null ) {
						receiver = bp.CurrentProp;
						inventoryWidget = bp.InventoryWidget;
					}
					if( receiver != null ) {
						// Stackable items take what the receiver can store, clamped to 1..100;
						// room for 0 still gives 1, and room for 250 gives 100.
						if( equipment.CanBeCombined() )
							equipment.SetNewAmount( MathUtil.Clamp( receiver.GetAmountOfEquipmentThatCanBeStored( equipment ), 1, 100 ) );
						equipment.Init();
						Session.Instance.Cheated = true;
						EquipmentWidget widget = new EquipmentWidget( equipment, null, null );
						// The menu closes and the info screen reselects the new item only when the
						// transfer succeeds.
						if( widget.TransferTo( receiver, inventoryWidget ) ) {
							Session.Instance.ForceCloseCheatMenu();
							Hud.Instance.InfoScreen.DesiredEquipmentToSelect = equipment;
							Hud.Instance.InfoScreen.WantRepopulate = true;
						}
					}
				} else {
					// Buildings picked from the shanty-town list ask for the owning community; other
					// building types are placed at once.
					CheatMenu.Mode mode = ( ((Parent as CheatMenu)._mode == CheatMenu.Mode.ShantyTownBuildings) ? CheatMenu.Mode.ChooseBuildingCommunity : CheatMenu.Mode.SpawnBuilding );
					CheatMenu cheatMenu = new CheatMenu( mode );
					cheatMenu.SpawnBuildingType = _spawnType;
					( Parent as CheatMenu ).SetChild( cheatMenu );
				}
			} else if( _infectionType != InfectionType.None ) {
				CheatMenu cheatMenu = new CheatMenu( CheatMenu.Mode.SpawnInfected );
				cheatMenu.SpawnInfectionType = _infectionType;
				( Parent as CheatMenu ).SetChild( cheatMenu );
			}
		}

		/// <summary>
		/// Both the normal and the faster inputs step by the same _sliderStep; the repeat rate
		/// comes from SliderIncrement's timing. Any other input resets the held-down count, so the
		/// next press starts over at the slower delay.
		/// </summary>
		public override bool HandleInput( Input input )
		{
			if( Disabled ) {
				return false;
			}
			if( IsSelected ) {
				if( _sliderSetValFunc != null || _skillType != SkillType.Invalid ) {
					if( input.IsPressed( InputFunction.Menu_Increment ) ) {
						SliderIncrement( _sliderStep );
						return true;
					} else if( input.IsPressed( InputFunction.Menu_Decrement ) ) {
						SliderIncrement( -_sliderStep );
						return true;
					} else if( input.IsPressed( InputFunction.Menu_IncrementFaster ) ) {
						SliderIncrement( _sliderStep );
						return true;
					} else if( input.IsPressed( InputFunction.Menu_DecrementFaster ) ) {
						SliderIncrement( -_sliderStep );
						return true;
					} else
						IncrementHeldDown = 0;
				}
			}
			// Children[0] is the caption on skill rows, so a click over the caption or just to its
			// right sets the level to 0.
			if( _skillType != SkillType.Invalid && MathUtil.Contains( GlobalRect, input.CursorPos ) ) {
				if( input.CursorPos.X <= Children[0].GlobalRect.Right + DefaultSpacing && input.IsPressed( InputFunction.Menu_Click ) ) {
					OnSkillStarClicked( 0 );
					return true;
				}
			}
			return base.HandleInput( input );
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
		{
			// The row is greyed when disabled, or when a live maximum equals the minimum and the
			// slider has no range.
			if( Disabled || _sliderGetMaxFunc != null && _sliderMin == _sliderGetMaxFunc() )
				tint = new Color( 64, 64, 64 );
			base.Draw( spriteBatch, offset, tint );
		}

		public string _caption;

		public CheatMenuOnClickedFunc _onClickedFunc;
		public CheatMenu.Mode _onClickedMode;
		public CheatMenuCheckBoxGetValFunc _checkBoxGetValFunc;

		public SliderBar.SetAmountFunc _sliderSetValFunc;
		public SliderBar.GetAmountFunc _sliderGetValFunc;
		public SliderBar.GetAmountFunc _sliderGetMaxFunc;
		public float _sliderStep;
		public float _sliderMin;
		public float _sliderMax;

		public SkillType _skillType = SkillType.Invalid;

		public Type _spawnType;
		public InfectionType _infectionType;
		public FaceMorphChannel _faceMorphChannel = FaceMorphChannel.Count;
		public Community _community;

		public bool Disabled;

		protected TimeSpan IncrementTime;
		protected int IncrementHeldDown;

		/// <summary>
		/// Throttles repeats: while IncrementHeldDown is 0 or 1, a change needs 250 ms since the
		/// last one, and after that 75 ms. Sliders clamp to [min, max]. Skills clamp the level to
		/// 0..5 and raise the cap to at least the new level, never lowering it.
		/// </summary>
		private void SliderIncrement( float amount )
		{
			TimeSpan span = GameImpl.Instance.Time;
			if( span - IncrementTime > TimeSpan.FromMilliseconds( IncrementHeldDown <= 1 ? 250 : 75 ) ) {
				IncrementTime = GameImpl.Instance.Time;
				IncrementHeldDown++;
				if( _sliderSetValFunc != null ) {
					_sliderSetValFunc( MathHelper.Clamp( _sliderGetValFunc() + amount, _sliderMin, _sliderGetMaxFunc != null ? _sliderGetMaxFunc() : _sliderMax ) );
				} else if( _skillType != SkillType.Invalid ) {
					Character c = ( ( Parent as CheatMenu ).Object as Character );
					int cap = c.Skillset.GetCap( _skillType );
					int level = MathUtil.Clamp( c.Skillset.GetLevel( _skillType ) + (int)amount, 0, 5 );
					c.Skillset.SetCap( _skillType, Math.Max( level, cap ) );
					c.Skillset.SetLevel( _skillType, level );
					Session.Instance.Cheated = true;
				}
			}
		}

		/// <summary>
		/// Converts the clicked level to a relative step. At level 2, clicking star 4 passes +2 and
		/// lands on 4. The step goes through the throttle, so a click within the delay is ignored.
		/// </summary>
		public void OnSkillStarClicked( int level )
		{
			Character character = ( ( Parent as CheatMenu ).Object as Character );
			int currentLevel = character.Skillset.GetLevel( _skillType );
			if( level != currentLevel ) {
				SliderIncrement( level - currentLevel );
			}
		}

		/// <summary>
		/// Walks the types mapped to this channel and takes the (int)val-th one. The amount is the
		/// fractional part. With exactly two types, the first type's amount is inverted, so val 0.3
		/// gives the first type at 0.7 and val 1.4 gives the second type at 0.4. When val reaches
		/// the count, the last matching type is kept with amount 1.
		/// </summary>
		public void SetFaceMorph( float val )
		{
			Character character = ( ( Parent as CheatMenu ).Object as Character );
			FaceMorphType type = FaceMorphType.Count;
			int index = 0;
			bool wasFound = false;
			for( int i = 0; i < Character.ModelManager.FaceMorphChannelForType.Length; ++i ) {
				if( Character.ModelManager.FaceMorphChannelForType[i] == _faceMorphChannel ) {
					type = (FaceMorphType)i;
					if( index == (int)val ) {
						wasFound = true;
						break;
					}
					++index;
				}
			}
			
			character.Appearance.FaceMorphs[(int)_faceMorphChannel].Type = type;
			character.Appearance.FaceMorphs[(int)_faceMorphChannel].Amount = wasFound ? ( _sliderMax == 2.0f && val < 1.0f ? 1.0f - val : val % 1.0f ) : 1.0f;
		}

		/// <summary>
		/// Reverses SetFaceMorph by counting the channel's types that come before the current type
		/// and adding the amount, inverted for the first of two types. The second type at 0.4 reads
		/// back as 1.4.
		/// </summary>
		public float GetFaceMorph()
		{
			Character character = ( ( Parent as CheatMenu ).Object as Character );
			int i = 0;
			for( int count = 0; count < (int)character.Appearance.FaceMorphs[(int)_faceMorphChannel].Type; ++count ) {
				if( Character.ModelManager.FaceMorphChannelForType[count] == _faceMorphChannel ) {
					++i;
				}
			}
			float amount = character.Appearance.FaceMorphs[(int)_faceMorphChannel].Amount;
			return i + ( _sliderMax == 2.0f && i == 0 ? 1 - amount : amount );
		}
	}

	/// <summary>
	/// A square, line-height-sized box that draws a tick over itself whenever the parent
	/// CheatButton's getter returns true.
	/// </summary>
	public class CheatMenuCheckbox : Widget
	{
		public CheatMenuCheckbox()
		{
			Style = StyleType.Outline;
			Size = new Vector2( GameImpl.Instance.LineHeight, GameImpl.Instance.LineHeight );
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
		{
			base.Draw( spriteBatch, offset, tint );
			if( ( Parent as CheatButton )._checkBoxGetValFunc() ) {
				spriteBatch.Draw( Tick, GetLocalRect( offset ), tint );
			}
		}
	}

	/// <summary>
	/// Clicking a star sets the skill to that star's level. Stars above the skill's cap are not
	/// drawn, and those above the current level are darkened.
	/// </summary>
	public class CheatMenuSkillStar : WidgetImage
	{
		public int Level;

		public CheatMenuSkillStar( float size, int level )
			: base( SkillIcon, new Vector2( size, size ) )
		{
			Level = level;
		}

		public override bool HandleInput( Input input )
		{
			if( MathUtil.Contains( GlobalRect, input.CursorPos ) && input.IsPressed( InputFunction.Menu_Click ) ) {
				( Parent as CheatButton ).OnSkillStarClicked( Level );
				return true;
			}
			return base.HandleInput( input );
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
		{
			Character character = ( ( ( Parent as CheatButton ).Parent as CheatMenu ).Object as Character );
			SkillType type = ( Parent as CheatButton )._skillType;
			if( Level > character.Skillset.GetCap( type ) ) {
				return;
			}
			if( Level > character.Skillset.GetLevel( type ) ) {
				tint = Color.DarkGray;
			}
			base.Draw( spriteBatch, offset, tint );
		}
	}

	public class CheatMenuCloseButton : ClickableIcon
	{
		/// <summary>
		/// The icon frames are three 128-pixel squares stacked vertically in the texture.
		/// </summary>
		public CheatMenuCloseButton( float size )
			: base( CloseIcon, new Vector2( size, size ), new Rectangle( 0, 0, 128, 128 ), new Rectangle( 0, 128, 128, 128 ), new Rectangle( 0, 256, 128, 128 ), null )
		{
		}

		/// <summary>
		/// Marks the parent menu finished instead of removing it directly.
		/// </summary>
		protected override void OnClicked()
		{
			( Parent as CheatMenu ).Finished = true;
		}

		public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
		{
			// The icon is not drawn while a gamepad is in use.
			if( Input.Instance.IsUsingPad ) {
				return;
			}
			base.Draw( spriteBatch, offset, tint );
		}
	}
}
