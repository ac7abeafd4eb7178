/*
 * Builds the HUD widgets that show how one character regards another: an opinion panel with the
 * subject's name, icon and approval and respect values beside a square graph, and a row describing
 * one remembered event. Both container widgets are reused through a static CreateOrRefresh. It
 * scans a caller-supplied children array for a matching widget, builds one only when none matches,
 * stores the new data and calls Populate. Populate deletes every child and lays the content out
 * again, setting Size last. The graph image ends the sprite batch to draw threshold overlays
 * clipped to its square, then restarts the batch and draws its background and rotated labels.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;
using EasyPak;

namespace ZombieApocalypse
{
	/// <summary>
	/// Text column on the left, graph to its right; Character is the viewer whose thresholds and
	/// community drive the graph overlays, Subject is the one being rated.
	/// </summary>
	public class OpinionGraphWidget : WidgetContainer
	{
		private Character Character;
		private Character Subject;
		/// <summary>
		/// Read by Populate both as text and as the plot position, where a value of 100 lands on
		/// the graph's edge; CreateOrRefresh sets both before each Populate.
		/// </summary>
		private float Approval;
		private float Respect;

		private OpinionGraphWidget( Character character, Character subject )
		{
			Character = character;
			Subject = subject;
		}

		/// <summary>
		/// A new widget is only returned here, never added to a parent; the caller places it.
		/// </summary>
		public static OpinionGraphWidget CreateOrRefresh( Widget[] children, Character character, Character subject, float approval, float respect )
		{
			OpinionGraphWidget opinionWidget = null;
			foreach( var child in children )
			{
				OpinionGraphWidget o = child as OpinionGraphWidget;
				// Matches by Subject reference alone and takes the first hit, so a reused widget
				// keeps the Character it was first built with.
				if( o != null && o.Subject == subject )
				{
					opinionWidget = o;
					break;
				}
			}

			if( opinionWidget == null )
				opinionWidget = new OpinionGraphWidget( character, subject );

			// Must be assigned before Populate, which reads them for both the text and the plot
			// marker.
			opinionWidget.Approval = approval;
			opinionWidget.Respect = respect;
			opinionWidget.Populate();

			return opinionWidget;
		}

		public override bool IsSelectable()
		{
			return true;
		}

		/// <summary>
		/// yPos is the top of the next item in the left column; maxChildRight tracks the widest of
		/// them plus spacing so the graph never overlaps the text.
		/// </summary>
		public override void Populate()
		{
			DeleteAllChildren();

			float yPos			= 8.0f;
			float xPos			= 8.0f;
			float maxChildRight = xPos;

			var name = new StringBuilder( 50 );
			Subject.BuildDisplayName( name, true );
			name.Append( ':' );
			var nameWidget = new WidgetText( name, StyleType.Default );
			nameWidget.LocalOffset = new Vector2( xPos, yPos );
			AddChild( nameWidget );

			yPos += nameWidget.Size.Y + DefaultSpacing;
			maxChildRight = Math.Max( maxChildRight, nameWidget.Right() + DefaultSpacing );

			// ConvertOldScreenPos scales a size given in the old 64-unit layout into current
			// screen units.
			var icon = new WidgetCharacterIcon( Subject, GameImpl.Instance.ConvertOldScreenPos( new Vector2( 64.0f, 64.0f ) ) );
			icon.LocalOffset = new Vector2( xPos, yPos );
			icon.OutlineCol = Color.White;
			AddChild( icon );

			yPos += icon.Size.Y + DefaultSpacing;
			maxChildRight = Math.Max( maxChildRight, icon.Right() + DefaultSpacing );

			var approvalStr = new StringBuilder( 50 );
			var respectStr = new StringBuilder( 50 );
			// Only strictly positive values get a '+'; zero and negative values have none added.
			if( Approval > 0.0f )
				approvalStr.Append( '+' );
			// Decimals depend on the value: 12.7 is written with 0 places, 0.4 with 1, and any
			// negative such as -5 also gets 1 place because the test is >= 1.
			StringUtil.AppendWithoutGarbage( approvalStr, Approval, Approval >= 1.0f ? 0 : 1 );
			approvalStr.Append( ' ' );
			approvalStr.Append( GameImpl.Translate( MemoryWidget.HUD_Approval ) );
			if( Respect > 0.0f )
				respectStr.Append( '+' );
			StringUtil.AppendWithoutGarbage( respectStr, Respect, Respect >= 1.0f ? 0 : 1 );
			respectStr.Append( ' ' );
			respectStr.Append( GameImpl.Translate( MemoryWidget.HUD_Respect ) );

			var approvalWidget = new WidgetText( approvalStr, StyleType.Default );
			approvalWidget.TextCol = Color.Pink;
			approvalWidget.LocalOffset = new Vector2( xPos, yPos );
			AddChild( approvalWidget );

			// No DefaultSpacing after the approval line, so the respect line sits directly beneath
			// it.
			yPos += approvalWidget.Size.Y;
			maxChildRight = Math.Max( maxChildRight, approvalWidget.Right() + DefaultSpacing );

			var respectWidget = new WidgetText( respectStr, StyleType.Default );
			respectWidget.TextCol = Color.LightBlue;
			respectWidget.LocalOffset = new Vector2( xPos, yPos );
			AddChild( respectWidget );

			yPos += respectWidget.Size.Y + DefaultSpacing;
			maxChildRight = Math.Max( maxChildRight, respectWidget.Right() + DefaultSpacing );

			Widget graphWidget		= new OpinionGraphWidgetImage( Character, Subject );
			// The graph's top is fixed at DefaultSpacing, not at yPos, so it runs alongside the
			// whole text column.
			graphWidget.LocalOffset	= new Vector2( maxChildRight, DefaultSpacing );
			AddChild( graphWidget );

			// Marker centre = graph centre (128,128) plus respect along x and approval up the y
			// axis, scaled 128 per 100, minus half the 32 marker; respect 50 and approval 25 give
			// (176,80) in old units before conversion.
			var graphPlotWidget = new WidgetImage( OpinionGraphPlot, GameImpl.Instance.ConvertOldScreenPos( new Vector2( 32.0f, 32.0f ) ) );
			graphPlotWidget.LocalOffset = graphWidget.LocalOffset + GameImpl.Instance.ConvertOldScreenPos
			(
				new Vector2( 128.0f, 128.0f ) +
				new Vector2( 128.0f * Respect / 100.0f, -128.0f * Approval / 100.0f ) -
				new Vector2( 16.0f, 16.0f )
			);
			AddChild( graphPlotWidget );

			// Width and height are taken from the graph's right and bottom edges plus spacing.
			Size  = new Vector2( graphWidget.Right() + DefaultSpacing, graphWidget.Bottom() + DefaultSpacing );
			Style = StyleType.Outline;
		}
	}

	/// <summary>
	/// A 256-unit square (in old units) whose centre is zero opinion, with respect on the
	/// horizontal axis and approval on the vertical.
	/// </summary>
	public class OpinionGraphWidgetImage : Widget
	{
		/// <summary>
		/// Hashes of the quadrant label keys, translated with GameImpl.Translate when drawn.
		/// </summary>
		private static int HUD_Admire  = StringUtil.JenkinsHash( "HUD_Admire" );
		private static int HUD_Fear    = StringUtil.JenkinsHash( "HUD_Fear" );
		private static int HUD_Despise = StringUtil.JenkinsHash( "HUD_Despise" );
		private static int HUD_Pity    = StringUtil.JenkinsHash( "HUD_Pity" );

		private Character Character;
		private Character Subject;

		public OpinionGraphWidgetImage( Character character, Character subject )
		{
			Character = character;
			Subject   = subject;
			Size      = GameImpl.Instance.ConvertOldScreenPos( new Vector2( 256.0f, 256.0f ) );
		}

		/// <summary>
		/// quadWidth is half the square in pixels; sizeConverter turns opinion units into pixels
		/// with y negated so positive approval goes up; pos is the centre. With a converter of 1,
		/// approval 50 sits 64 pixels above centre.
		/// </summary>
		public override void Draw( SpriteBatch spriteBatch, Vector2 offset, Color tint )
		{
			float quadWidth			= 128.0f * GameImpl.Instance.OldCoordinateConverter;
			Vector2 sizeConverter	= new Vector2( quadWidth / 100.0f, -quadWidth / 100.0f );
			Vector2 pos				= new Vector2( offset.X + LocalOffset.X + quadWidth, offset.Y + LocalOffset.Y + quadWidth );
			GraphicsDevice device	= GameImpl.Instance.GraphicsDevice;

			// The batch is ended so the overlay quads go straight to the device; the background
			// and labels, queued after Begin, are drawn over them.
			spriteBatch.End();

			// Kept so the clip set for the overlays can be undone before the batch restarts.
			Rectangle prevScissorRect = device.ScissorRectangle;

			/* Overlay to show unacceptable approval ratings for attack on sight */
			Rectangle rect = new Rectangle( (int)(pos.X - quadWidth), (int)(pos.Y - quadWidth), (int)(quadWidth * 2), (int)(quadWidth * 2) );
			// Intersecting with the previous rectangle keeps quads that reach to ±1000 inside both
			// the graph square and the caller's clip.
			device.ScissorRectangle = Rectangle.Intersect( rect, prevScissorRect );
			// Only between different communities: shades from the threshold line, running from the
			// low value at the left edge to the high value at the right, down past the bottom of
			// the graph; vertex order is top-left, top-right, bottom-left, bottom-right.
			if( Character.Community != Subject.Community )
			{
				float approvalThresholdLow, approvalThresholdHigh;
				Character.GetAttackOnSightApprovalThreshold( out approvalThresholdLow, out approvalThresholdHigh );
				DebugGraphics.DrawColouredScreenQuad
				(
					device, 
					pos + new Vector2( -100.0f, approvalThresholdLow ) * sizeConverter,
					pos + new Vector2(  100.0f, approvalThresholdHigh ) * sizeConverter,
					pos + new Vector2( -100.0f,  -1000.0f ) * sizeConverter,
					pos + new Vector2(  100.0f,  -1000.0f ) * sizeConverter,
					Color.Salmon
				);
			}

			// Shown when the viewer is outside the player community and the subject is in it:
			// shades right of a slanted line from respectThresholdHigh at approval 100 to
			// respectThresholdLow at approval -100.
			if( Character.Community != Session.Instance.CommunityManager.PlayerCommunity && Subject.Community == Session.Instance.CommunityManager.PlayerCommunity )
			{
				float respectThresholdLow, respectThresholdHigh;
				Character.GetJoinCommunityRespectThreshold( out respectThresholdLow, out respectThresholdHigh );
				DebugGraphics.DrawColouredScreenQuad
				(
					device,
					pos + new Vector2( respectThresholdHigh, 100.0f ) * sizeConverter,
					pos + new Vector2(  1000.0f,             100.0f ) * sizeConverter,
					pos + new Vector2( respectThresholdLow,  -100.0f ) * sizeConverter,
					pos + new Vector2(  1000.0f,            -100.0f ) * sizeConverter,
					Color.LightSeaGreen
				);
			}

			// The null check stops Leader being read from a missing community; the shading is to
			// the left of the slanted respect line, the mirror of the join overlay.
			if( Character.Community == Subject.Community && Subject.Community != null && Subject == Subject.Community.Leader )
			{
				float respectThresholdLow, respectThresholdHigh;
				Character.GetLeaveCommunityRespectThreshold( out respectThresholdLow, out respectThresholdHigh );
				DebugGraphics.DrawColouredScreenQuad
				(
					device, 
					pos + new Vector2( -1000.0f,            100.0f ) * sizeConverter,
					pos + new Vector2( respectThresholdHigh, 100.0f ) * sizeConverter,
					pos + new Vector2( -1000.0f,            -100.0f ) * sizeConverter,
					pos + new Vector2( respectThresholdLow, -100.0f ) * sizeConverter,
					Color.LightSlateGray
				);
			}

			device.ScissorRectangle = prevScissorRect;
			// The scissor is restored before Begin so sprites drawn after this widget are clipped
			// as they were before it.
			spriteBatch.Begin( SpriteSortMode.Deferred, null, SamplerState.LinearWrap, null, ScissorEnabled );

			// Offset plus LocalOffset gives the absolute pixel corner; Size is already in screen
			// units from the constructor.
			Rectangle graphRect = new Rectangle( (int)(offset.X + LocalOffset.X), (int)(offset.Y + LocalOffset.Y), (int)Size.X, (int)Size.Y );
			DrawOpinionGraphBackground( spriteBatch, graphRect, tint );
			Widget.DrawRectOutline( spriteBatch, graphRect, tint );
		}

		/// <summary>
		/// Public and static so any rectangle can get the same background: the texture stretched to
		/// it, four quadrant labels at the quarter points, then both axis names.
		/// </summary>
		public static void DrawOpinionGraphBackground( SpriteBatch spriteBatch, Rectangle rect, Color tint )
		{
			GameImpl gameImpl	= GameImpl.Instance;
			float coordConvert	= gameImpl.OldCoordinateConverter;

			spriteBatch.Draw( OpinionGraph, rect, tint );
			// Russian text uses shifted positions and different widths for the Admire and Pity
			// labels only.
			bool useLongerLabels	= gameImpl.Language == Language.Russian;
			// Quadrants follow the axes: upper right is high respect and approval, lower right
			// high respect and low approval, lower left both low, upper left low respect and high
			// approval; angles step by 90 degrees from 45.
			DrawOpinionGraphBackgroundString( spriteBatch, HUD_Admire, new Vector2( rect.X + (useLongerLabels ? 0.75f : 0.8f) * rect.Width, rect.Y + 0.25f * rect.Height ), (float)Math.PI * 0.25f, rect.Width * (useLongerLabels ? 0.5f : 0.45f) );
			DrawOpinionGraphBackgroundString( spriteBatch, HUD_Fear,   new Vector2( rect.X + 0.75f * rect.Width, rect.Y + 0.75f * rect.Height ), (float)Math.PI * 0.75f, rect.Width * 0.5f );
			DrawOpinionGraphBackgroundString( spriteBatch, HUD_Despise, new Vector2( rect.X + 0.25f * rect.Width, rect.Y + 0.75f * rect.Height ), (float)Math.PI * 1.25f, rect.Width * 0.5f );
			DrawOpinionGraphBackgroundString( spriteBatch, HUD_Pity, new Vector2( rect.X + (useLongerLabels ? 0.2f : 0.25f) * rect.Width, rect.Y + 0.25f * rect.Height ), (float)Math.PI * 1.75f, rect.Width * (useLongerLabels ? 0.45f : 0.5f) );

			// Rotated a quarter turn with a zero origin, so the approval name runs down from near
			// the top along the vertical axis, nudged right by a line height except in Russian.
			spriteBatch.DrawString
			(
				gameImpl.MiramonteOutlinedDouble,
				GameImpl.Translate( MemoryWidget.HUD_Approval ),
				new Vector2( rect.X + rect.Width / 2 + (useLongerLabels ? 0.0f : gameImpl.LineHeight), rect.Y + 8.0f * coordConvert ),
				MathUtil.Modulate( Color.Pink, tint ), (float)Math.PI * 0.5f, Vector2.Zero, GameImpl.MiramonteOutlinedDoubleDefaultScale * 0.75f, SpriteEffects.None, 0.0f
			);

			// Unrotated, starting just right of centre along the horizontal axis.
			spriteBatch.DrawString
			(
				gameImpl.MiramonteOutlinedDouble,
				GameImpl.Translate( MemoryWidget.HUD_Respect ),
				new Vector2( rect.X + rect.Width / 2 + 8.0f * coordConvert, rect.Y + rect.Height / 2 ),
				MathUtil.Modulate( Color.LightBlue, tint ), 0.0f, Vector2.Zero, GameImpl.MiramonteOutlinedDoubleDefaultScale * 0.75f, SpriteEffects.None, 0.0f
			);
		}

		/// <summary>
		/// Scale makes the measured width equal maxWidth, shrinking or enlarging: 200 pixels of
		/// text with maxWidth 128 gives 0.64. The origin at half the size rotates the text about
		/// its middle; the colour is half-alpha grey.
		/// </summary>
		private static void DrawOpinionGraphBackgroundString( SpriteBatch spriteBatch, int hash, Vector2 pos, float angle, float maxWidth )
		{
			GameImpl gameImpl = GameImpl.Instance;
			string text	= GameImpl.Translate( hash );
			Vector2 size	= gameImpl.Miramonte.MeasureString( text );
			float scale		= maxWidth / size.X;

			spriteBatch.DrawString( gameImpl.Miramonte, GameImpl.Translate( hash ), pos, new Color( 128, 128, 128, 128 ), angle, size * 0.5f, scale, SpriteEffects.None, 0.0f );
		}
	}

	/// <summary>
	/// One row in a memory list: contribution values on the left, actor icon, translated sentence,
	/// then the object's icon when the object is a Character.
	/// </summary>
	public class MemoryWidget : WidgetContainer
	{
		private Character _character;
		private Memory _memory;

		public Character GetCharacter()	{ return _character; }
		public Memory GetMemory()		{ return _memory; }

		/// <summary>
		/// Public so OpinionGraphWidget and its image use the same approval and respect label keys.
		/// </summary>
		public static int HUD_Approval	= StringUtil.JenkinsHash( "HUD_Approval" );
		public static int HUD_Respect	= StringUtil.JenkinsHash( "HUD_Respect" );
		public static int HUD_Me		= StringUtil.JenkinsHash( "HUD_Me" );
		public static int HUD_I			= StringUtil.JenkinsHash( "HUD_I" );

		private MemoryWidget( Character character, Memory memory )
		{
			_character	= character;
			_memory		= memory;
		}

		/// <summary>
		/// Matches on Type, Actor and Object references and takes the first hit; a match gets the
		/// new Memory so changed contributions show, while _character keeps its first value.
		/// </summary>
		public static MemoryWidget CreateOrRefresh( Widget[] children, Character character, Memory memory )
		{
			MemoryWidget memoryWidget = null;
			foreach( var child in children )
			{
				MemoryWidget m = child as MemoryWidget;
				if( m != null && m._memory.Type == memory.Type && m._memory.Actor == memory.Actor && m._memory.Object == memory.Object )
				{
					memoryWidget = m;
					break;
				}
			}

			if( memoryWidget == null )
				memoryWidget = new MemoryWidget( character, memory );
			else
				memoryWidget._memory = memory;

			memoryWidget.Populate();

			return memoryWidget;
		}

		public override bool IsSelectable()
		{
			return true;
		}

		public override void Populate()
		{
			DeleteAllChildren();

			var message		= new StringBuilder( 50 );
			var actorName	= new StringBuilder( 50 );
			var objectName	= new StringBuilder( 50 );

			// When the object is the viewing character, a first-person word replaces its name:
			// HUD_I for a leadership gift, HUD_Me otherwise. A null object leaves objectName
			// empty.
			_memory.Actor.BuildDisplayName( actorName, true );
			if( _memory.Object != null )
			{
				if( _memory.Object == _character )
					objectName.Append( _memory.Type == MemoryType.LeadershipGaveGift ? GameImpl.Translate( HUD_I ) : GameImpl.Translate( HUD_Me ) );
				else
					_memory.Object.BuildDisplayName( objectName, true );
			}

			// Each type picks a translated template; a type with no case leaves the message empty.
			// For kills, a quantity of 10 or more reads as many and above 1 as few, so 3 gives Few
			// and 1 the singular; gifts of 5 or more read as valuable.
			switch( _memory.Type )
			{
			case MemoryType.AccidentallyHurt:					message.Append( GameImpl.Translate( "MEMORY_AccidentallyHurt" ) ); break;
			case MemoryType.IntentionallyHurt:					message.Append( GameImpl.Translate( "MEMORY_IntentionallyHurt" ) ); break;
			case MemoryType.Killed:								message.Append( GameImpl.Translate( "MEMORY_Killed" ) ); break;
			case MemoryType.KilledZombie:						if( _memory.QuantityFactor >= 10 )
																	message.Append( GameImpl.Translate( "MEMORY_KilledZombie_Many" ) );
																else if( _memory.QuantityFactor > 1.0f )
																	message.Append( GameImpl.Translate( "MEMORY_KilledZombie_Few" ) );
																else
																	message.Append( GameImpl.Translate( "MEMORY_KilledZombie" ) );
																break;
			case MemoryType.KilledLooter:						if( _memory.QuantityFactor >= 10 )
																	message.Append( GameImpl.Translate( "MEMORY_KilledLooter_Many" ) );
																else if( _memory.QuantityFactor > 1.0f )
																	message.Append( GameImpl.Translate( "MEMORY_KilledLooter_Few" ) );
																else
																	message.Append( GameImpl.Translate( "MEMORY_KilledLooter" ) );
																break;
			case MemoryType.Trespassed:							message.Append( GameImpl.Translate( "MEMORY_Trespassed" ) ); break;
			case MemoryType.Begged:								message.Append( GameImpl.Translate( "MEMORY_Begged" ) ); break;
			case MemoryType.ThreatenedSuccessfully:				message.Append( GameImpl.Translate( "MEMORY_ThreatenedSuccessfully" ) ); break;
			case MemoryType.ThreatenedUnsuccessfully:			message.Append( GameImpl.Translate( "MEMORY_ThreatenedUnsuccessfully" ) ); break;
			case MemoryType.GaveGift:							if( _memory.QuantityFactor >= 5 )
																	message.Append( GameImpl.Translate( "MEMORY_GaveGift_Valuable" ) );
																else
																	message.Append( GameImpl.Translate( "MEMORY_GaveGift" ) );
																break;
			case MemoryType.LeadershipGaveGift:					if( _memory.QuantityFactor >= 5 )
																	message.Append( GameImpl.Translate( "MEMORY_LeadershipGaveGifts_Valuable" ) );
																else
																	message.Append( GameImpl.Translate( "MEMORY_LeadershipGaveGift" ) );
																break;
			case MemoryType.GaveInappropriateGift:				message.Append( GameImpl.Translate( "MEMORY_GaveInappropriateGift" ) ); break;
			case MemoryType.SelfPitied:							message.Append( GameImpl.Translate( "MEMORY_SelfPitied" ) ); break;
			case MemoryType.Helped:								message.Append( GameImpl.Translate( "MEMORY_Helped" ) ); break;
			case MemoryType.FailedToHelp:						message.Append( GameImpl.Translate( "MEMORY_FailedToHelp" ) ); break;
			case MemoryType.WorkedFor:							message.Append( GameImpl.Translate( "MEMORY_WorkedFor" ) ); break;
			case MemoryType.FailedWorkFor:						message.Append( GameImpl.Translate( "MEMORY_FailedWorkFor" ) ); break;
			case MemoryType.CausedDeath:						message.Append( GameImpl.Translate( "MEMORY_CausedDeath" ) ); break;
			case MemoryType.Bandaged:							message.Append( GameImpl.Translate( "MEMORY_Bandaged" ) ); break;
			case MemoryType.BandagedForFree:					message.Append( GameImpl.Translate( "MEMORY_BandagedForFree" ) ); break;
			case MemoryType.Angry:								message.Append( GameImpl.Translate( "MEMORY_Angry" ) ); break;
			case MemoryType.Sneered:							message.Append( GameImpl.Translate( "MEMORY_Sneered" ) ); break;
			case MemoryType.Encouraged:							message.Append( GameImpl.Translate( "MEMORY_Encouraged" ) ); break;
			case MemoryType.Insulted:							message.Append( GameImpl.Translate( "MEMORY_Insulted" ) ); break;
			case MemoryType.Supported:							message.Append( GameImpl.Translate( "MEMORY_Supported" ) ); break;
			case MemoryType.DisagreedWith:						message.Append( GameImpl.Translate( "MEMORY_DisagreedWith" ) ); break;
			case MemoryType.Sympathised:						message.Append( GameImpl.Translate( "MEMORY_Sympathised" ) ); break;
			case MemoryType.Insensitive:						message.Append( GameImpl.Translate( "MEMORY_Insensitive" ) ); break;
			case MemoryType.Protective:							message.Append( GameImpl.Translate( "MEMORY_Protective" ) ); break;
			case MemoryType.Callous:							message.Append( GameImpl.Translate( "MEMORY_Callous" ) ); break;
			case MemoryType.Cowardly:							message.Append( GameImpl.Translate( "MEMORY_Cowardly" ) ); break;
			case MemoryType.NegotiatedSuccessfully:				message.Append( GameImpl.Translate( "MEMORY_NegotiatedSuccessfully" ) ); break;
			case MemoryType.NegotiatedUnsuccessfully:			message.Append( GameImpl.Translate( "MEMORY_NegotiatedUnsuccessfully" ) ); break;
			case MemoryType.Robbed:								message.Append( GameImpl.Translate( "MEMORY_Robbed" ) ); break;
			case MemoryType.CausedInfection:					message.Append( GameImpl.Translate( "MEMORY_CausedInfection" ) ); break;
			case MemoryType.FlirtedWith:						message.Append( GameImpl.Translate( "MEMORY_FlirtedWith" ) ); break;
			case MemoryType.HungOutWith:						message.Append( GameImpl.Translate( "MEMORY_HungOutWith" ) ); break;
			case MemoryType.PositiveApprovalHistory:			message.Append( GameImpl.Translate( "MEMORY_PositiveApprovalHistory" ) ); break;
			case MemoryType.NegativeApprovalHistory:			message.Append( GameImpl.Translate( "MEMORY_NegativeApprovalHistory" ) ); break;
			case MemoryType.PositiveRespectHistory:				message.Append( GameImpl.Translate( "MEMORY_PositiveRespectHistory" ) ); break;
			case MemoryType.NegativeRespectHistory:				message.Append( GameImpl.Translate( "MEMORY_NegativeRespectHistory" ) ); break;
			case MemoryType.Partner:							message.Append( GameImpl.Translate( "MEMORY_Partner" ) ); break;
			case MemoryType.Sibling:							message.Append( GameImpl.Translate( "MEMORY_Sibling" ) ); break;
			case MemoryType.Brave:								message.Append( GameImpl.Translate( "MEMORY_Brave" ) ); break;
			case MemoryType.SavedLife:							message.Append( GameImpl.Translate( "MEMORY_SavedLife" ) ); break;
			case MemoryType.SoldTo:								message.Append( GameImpl.Translate( "MEMORY_SoldTo" ) ); break;
			case MemoryType.BoughtFrom:							message.Append( GameImpl.Translate( "MEMORY_BoughtFrom" ) ); break;
			case MemoryType.LeadershipCausedDeath:				message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedDeath" ) ); break;
			case MemoryType.LeadershipCausedThirst:				message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedThirst" ) ); break;
			case MemoryType.LeadershipCausedHunger:				message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedHunger" ) ); break;
			case MemoryType.LeadershipCausedSleepDeprivation:	message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedSleepDeprivation" ) ); break;
			case MemoryType.LeadershipCausedHighBloodSugar:		message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedHighBloodSugar" ) ); break;
			case MemoryType.LeadershipCausedLackOfHygiene:		message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedLackOfHygiene" ) ); break;
			case MemoryType.LeadershipCausedLackOfSpace:		message.Append( GameImpl.Translate( "MEMORY_LeadershipCausedLackOfSpace" ) ); break;
			case MemoryType.LeadershipBuiltWaterTower:			message.Append( GameImpl.Translate( "MEMORY_LeadershipBuiltWaterTower" ) ); break;
			case MemoryType.LeadershipBuiltFridge:				message.Append( GameImpl.Translate( "MEMORY_LeadershipBuiltFridge" ) ); break;
			case MemoryType.KickedFromCommunity:				message.Append( GameImpl.Translate( "MEMORY_KickedFromCommunity" ) ); break;
			case MemoryType.LeftCommunity:						message.Append( GameImpl.Translate( "MEMORY_LeftCommunity" ) ); break;
			case MemoryType.LeadershipDefeated:					message.Append( GameImpl.Translate( "MEMORY_LeadershipDefeated" ) ); break;
			case MemoryType.WonFisticuffs:						message.Append( GameImpl.Translate( "MEMORY_WonFisticuffs" ) ); break;
			case MemoryType.LostFisticuffs:						message.Append( GameImpl.Translate( "MEMORY_LostFisticuffs" ) ); break;
			// Chooses between two templates by whether the viewer is the object.
			case MemoryType.MadeParanoid:						message.Append( GameImpl.Translate( _memory.Object == _character ? "MEMORY_MadeParanoid" : "MEMORY_MadeBudParanoid" ) ); break;
			case MemoryType.DeclaredWar:						message.Append( GameImpl.Translate( "MEMORY_DeclaredWar" ) ); break;
			case MemoryType.Betrayed:							message.Append( GameImpl.Translate( "MEMORY_Betrayed" ) ); break;
			}

			// Done after the template is chosen, so any %1 and %2 in the translated text become
			// the actor and object names; with no object, %2 becomes empty.
			message.Replace( "%1", actorName.ToString() );
			message.Replace( "%2", objectName.ToString() );

			float yPos = DefaultSpacing;
			float xPos = DefaultSpacing;

			// Icon side in pixels: 64 old units through the same converter used for every layout
			// number here.
			float iconSize			= 64.0f * GameImpl.Instance.OldCoordinateConverter;
			// Null when the object is absent or not a Character; then no second icon is drawn and
			// the message may be one icon wider.
			Character objChar		= _memory.Object as Character;
			Vector2 approvalSize	= Vector2.Zero;

			// A zero contribution draws no line and leaves approvalSize at zero, so the respect
			// line moves up to the top.
			if( _memory.ApprovalContribution != 0.0f )
			{
				var approvalStr = new StringBuilder( 50 );
				if( _memory.ApprovalContribution > 0.0f )
					approvalStr.Append( '+' );
				StringUtil.AppendWithoutGarbage( approvalStr, _memory.ApprovalContribution, _memory.ApprovalContribution >= 1.0f ? 0 : 1 );
				approvalStr.Append( ' ' );
				approvalStr.Append( GameImpl.Translate( HUD_Approval ) );

				var approvalWidget = new WidgetText( approvalStr, StyleType.Default );
				approvalWidget.TextCol			= Color.Pink;
				approvalWidget.LocalOffset		= new Vector2( xPos, yPos );
				AddChild( approvalWidget );

				approvalSize = approvalWidget.Size;
			}

			Vector2 respectSize = Vector2.Zero;
			if( _memory.RespectContribution != 0.0f )
			{
				var respectStr = new StringBuilder( 50 );
				if( _memory.RespectContribution > 0.0f )
					respectStr.Append( '+' );
				StringUtil.AppendWithoutGarbage( respectStr, _memory.RespectContribution, _memory.RespectContribution >= 1.0f ? 0 : 1 );
				respectStr.Append( ' ' );
				respectStr.Append( GameImpl.Translate( HUD_Respect ) );

				var respectWidget = new WidgetText( respectStr, StyleType.Default );
				respectWidget.TextCol		= Color.LightBlue;
				// Placed under the approval line, or at the top when there was none.
				respectWidget.LocalOffset	= new Vector2( xPos, yPos + approvalSize.Y );
				AddChild( respectWidget );

				respectSize = respectWidget.Size;
			}

			// The left column is at least 150 old units wide (200 with large fonts) so icons line
			// up across rows; text 120 units wide plus spacing still leaves the icon at 150 with a
			// converter of 1.
			xPos += Math.Max( Math.Max( approvalSize.X, respectSize.X ) + DefaultSpacing, (GameImpl.Instance.LargeFonts ? 200.0f : 150.0f) * GameImpl.Instance.OldCoordinateConverter );
			var characterIcon1 = new WidgetCharacterIcon( _memory.Actor, new Vector2( iconSize, iconSize ) );
			characterIcon1.LocalOffset	= new Vector2( xPos, yPos );
			characterIcon1.OutlineCol	= Color.White;
			AddChild( characterIcon1 );

			xPos += characterIcon1.Size.X + DefaultSpacing;
			var memoryWidget2			= new WidgetText( message, StyleType.Default );
			memoryWidget2.LocalOffset	= new Vector2( xPos, yPos );
			// The text may use 400 old units (550 with large fonts) minus the actor icon and
			// spacing, minus a second icon and spacing when the object is a Character.
			memoryWidget2.MaxWidth		= ((GameImpl.Instance.LargeFonts ? 550 : 400) * GameImpl.Instance.OldCoordinateConverter - (iconSize + DefaultSpacing)) - (objChar != null ? (iconSize + DefaultSpacing) : 0.0f);
			AddChild( memoryWidget2 );

			xPos += memoryWidget2.Size.X + DefaultSpacing;

			if( objChar != null )
			{
				var characterIcon2			= new WidgetCharacterIcon( objChar, new Vector2( iconSize, iconSize ) );
				characterIcon2.LocalOffset	= new Vector2( xPos, yPos );
				characterIcon2.OutlineCol	= Color.White;
				AddChild( characterIcon2 );

				xPos += characterIcon2.Size.X + DefaultSpacing;
			}

			// The tallest of the actor icon, the message and the stacked contribution lines, plus
			// spacing.
			float widgetHeight	= Math.Max( Math.Max( characterIcon1.Bottom(), memoryWidget2.Bottom() ), yPos + approvalSize.Y + respectSize.Y ) + DefaultSpacing;
			// Width is fixed at 600 old units (800 with large fonts) whatever the content, so rows
			// match in width; the final xPos is not used for it.
			Size				= new Vector2( (GameImpl.Instance.LargeFonts ? 800.0f : 600.0f) * GameImpl.Instance.OldCoordinateConverter, widgetHeight );
			Style				= StyleType.Outline;
		}
	}
}
