/*
 * Builds and draws the row of button prompts along the bottom of the screen, once per call to
 * Draw. Draw empties a reused bar widget and then takes one of three branches: an open cheat menu,
 * an active info screen, or normal play, where the cursor's current actions decide what is shown.
 * Each branch adds prompts from a fixed set of widgets created with the instance, and some of
 * those widgets are changed in place (caption, input function) before they are added. In the
 * escape case no prompts are added. Instead a timeout ring, a caption and a kick icon are drawn
 * with a custom effect. Whatever ends up in the bar is centred horizontally just above the bottom
 * edge.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CoreLib;

namespace ZombieApocalypse {
	public class ButtonPromptBar {
		/// <summary>
		/// Gap between the bottom of the bar and the bottom of the viewport, in the same units as
		/// the viewport height; subtracted when the bar is placed at the end of Draw.
		/// </summary>
		public static float BtnPromptBarOffset = 16;

		/// <summary>
		/// Id of the store whose name was last put into the Store caption; compared each frame so
		/// the translate-and-replace only runs when the store changes.
		/// </summary>
		public int StoreBuildingId;
	    /// <summary>
	    /// Id of the building whose name was last put into the BuildingInfo caption, used the same
	    /// way as StoreBuildingId.
	    /// </summary>
	    public int InfoBuildingId;
	    /// <summary>
	    /// Id of the character whose possessive name was last put into the View caption, used the
	    /// same way as StoreBuildingId.
	    /// </summary>
	    public int InfoCharacterId;

		/// <summary>
		/// When non-null and the mouse is in use on the info screen with no dialog open, this
		/// prompt is shown, and it takes precedence over the click-or-drag prompt.
		/// </summary>
		public ButtonPromptWidget HoveringIconPrompt;

		/// <summary>
		/// Both keys are hashed once when the type is initialised; the escape overlay passes them
		/// to the int overload of Translate every frame instead of a string key.
		/// </summary>
		public static int HUD_Escape = StringUtil.JenkinsHash("HUD_Escape");
		public static int HUD_FatigueTooHigh = StringUtil.JenkinsHash("HUD_FatigueTooHigh");

		/// <summary>
		/// Each widget pairs a caption, translated once at construction, with the input function
		/// whose button icon is drawn beside it. Several widgets share an input function because at
		/// most one of them is shown in a given context.
		/// </summary>
		public ButtonPromptWidget BtnPromptView = new ButtonPromptWidget(GameImpl.Translate("HUD_View"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptMakeCurrentQuest = new ButtonPromptWidget(GameImpl.Translate("HUD_MakeCurrentQuest"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptEquip = new ButtonPromptWidget(GameImpl.Translate("HUD_Equip"), InputFunction.Menu_AlternateAction);
		public ButtonPromptWidget BtnPromptEat = new ButtonPromptWidget(GameImpl.Translate("HUD_Eat"), InputFunction.Menu_AlternateAction);
		public ButtonPromptWidget BtnPromptDrink = new ButtonPromptWidget(GameImpl.Translate("HUD_Drink"), InputFunction.Menu_AlternateAction);
		public ButtonPromptWidget BtnPromptUse = new ButtonPromptWidget(GameImpl.Translate("HUD_Use"), InputFunction.Menu_AlternateAction);
		public ButtonPromptWidget BtnPromptUseAsBandage = new ButtonPromptWidget(GameImpl.Translate("HUD_UseAsBandage"), InputFunction.Menu_AlternateAction);
		public ButtonPromptWidget BtnPromptSelect = new ButtonPromptWidget(GameImpl.Translate("HUD_Select"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptBack = new ButtonPromptWidget(GameImpl.Translate("HUD_Back"), InputFunction.Menu_Back);
		public ButtonPromptWidget BtnPromptTake = new ButtonPromptWidget(GameImpl.Translate("HUD_Take"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptGive = new ButtonPromptWidget(GameImpl.Translate("HUD_Give"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptStore = new ButtonPromptWidget(GameImpl.Translate("HUD_Store"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptBuildingInfo = new ButtonPromptWidget(GameImpl.Translate("HUD_BuildingInfo"), InputFunction.Inventory);
		public ButtonPromptWidget BtnPromptInfo = new ButtonPromptWidget(GameImpl.Translate("HUD_Info"), InputFunction.Menu_Info);
		public ButtonPromptWidget BtnPromptInfoAndCrafting = new ButtonPromptWidget(GameImpl.Translate("HUD_InfoAndCrafting"), InputFunction.Menu_Info);
		public ButtonPromptWidget BtnPromptBuy = new ButtonPromptWidget(GameImpl.Translate("HUD_Buy"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptSell = new ButtonPromptWidget(GameImpl.Translate("HUD_Sell"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptGather = new ButtonPromptWidget(GameImpl.Translate("HUD_GatherThis"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptViewHere = new ButtonPromptWidget(GameImpl.Translate("HUD_ViewHere"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptRotAnticlockwise = new ButtonPromptWidget(GameImpl.Translate("HUD_RotateAntiClockwise"), InputFunction.RotateBuildingAntiClockwise);
		public ButtonPromptWidget BtnPromptRotClockwise = new ButtonPromptWidget(GameImpl.Translate("HUD_RotateClockwise"), InputFunction.RotateBuildingClockwise);
		public ButtonPromptWidget BtnPromptSprint = new ButtonPromptWidget(GameImpl.Translate("HUD_Sprint"), InputFunction.Sprint);
		public ButtonPromptWidget BtnPromptDirectControl = new ButtonPromptWidget(GameImpl.Translate("HUD_BackToDirectControlMode"), InputFunction.CommandMode);
		public ButtonPromptWidget BtnPromptSpawn = new ButtonPromptWidget(GameImpl.Translate("HUD_Spawn"), InputFunction.Menu_MainAction);
		public ButtonPromptWidget BtnPromptIncrease = new ButtonPromptWidget(GameImpl.Translate("HUD_Increase"), InputFunction.Menu_Increment);
		public ButtonPromptWidget BtnPromptDecrease = new ButtonPromptWidget(GameImpl.Translate("HUD_Decrease"), InputFunction.Menu_Decrement);

		/// <summary>
		/// Step prompts for the transfer amount dialog; Draw adds them in order from minus 100 to
		/// plus 100 so they read left to right.
		/// </summary>
		public ButtonPromptWidget BtnPromptPlus1 = new ButtonPromptWidget(GameImpl.Translate("HUD_Plus1"), InputFunction.Menu_Increment);
		public ButtonPromptWidget BtnPromptPlus10 = new ButtonPromptWidget(GameImpl.Translate("HUD_Plus10"), InputFunction.Menu_IncrementFaster);
		public ButtonPromptWidget BtnPromptPlus100 = new ButtonPromptWidget(GameImpl.Translate("HUD_Plus100"), InputFunction.Menu_IncrementFastest);
		public ButtonPromptWidget BtnPromptMinus1 = new ButtonPromptWidget(GameImpl.Translate("HUD_Minus1"), InputFunction.Menu_Decrement);
		public ButtonPromptWidget BtnPromptMinus10 = new ButtonPromptWidget(GameImpl.Translate("HUD_Minus10"), InputFunction.Menu_DecrementFaster);
		public ButtonPromptWidget BtnPromptMinus100 = new ButtonPromptWidget(GameImpl.Translate("HUD_Minus100"), InputFunction.Menu_DecrementFastest);

		/// <summary>
		/// Mouse-style prompts bound to Menu_Click.
		/// </summary>
		public ButtonPromptWidget BtnPromptClickOrDrag = new ButtonPromptWidget(GameImpl.Translate("HUD_ClickOrDrag"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptTakeAll = new ButtonPromptWidget(GameImpl.Translate("HUD_TakeAll"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptClose = new ButtonPromptWidget(GameImpl.Translate("HUD_Close"), InputFunction.Menu_Click);

		/// <summary>
		/// Sort prompts. SortBy and SortOrder are added on inventory pages with a pad.
		/// </summary>
		public ButtonPromptWidget BtnPromptSortBy = new ButtonPromptWidget(GameImpl.Translate("HUD_SortBy"), InputFunction.Menu_SortBy);
		public ButtonPromptWidget BtnPromptSortByTime = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByTimeCollected"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortByWeight = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByWeight"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortByTotalWeight = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByTotalWeight"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortByPrice = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByPrice"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortByTotalPrice = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByTotalPrice"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortByType = new ButtonPromptWidget(GameImpl.Translate("HUD_SortByType"), InputFunction.Menu_Click);

		public ButtonPromptWidget BtnPromptSortOrder = new ButtonPromptWidget(GameImpl.Translate("HUD_SortOrder"), InputFunction.Menu_SortOrder);
		public ButtonPromptWidget BtnPromptSortAscending = new ButtonPromptWidget(GameImpl.Translate("HUD_SortAscending"), InputFunction.Menu_Click);
		public ButtonPromptWidget BtnPromptSortDescending = new ButtonPromptWidget(GameImpl.Translate("HUD_SortDescending"), InputFunction.Menu_Click);

		/// <summary>
		/// Play speed prompts, picked by the session's current PlaySpeed near the end of the
		/// normal-play branch.
		/// </summary>
		public ButtonPromptWidget BtnPromptPauseUnpause = new ButtonPromptWidget(GameImpl.Translate("HUD_PauseUnpause"), InputFunction.CommandMode_DecreasePlaySpeed);
		public ButtonPromptWidget BtnPromptSlower = new ButtonPromptWidget(GameImpl.Translate("HUD_Slower"), InputFunction.CommandMode_DecreasePlaySpeed);
		public ButtonPromptWidget BtnPromptFaster = new ButtonPromptWidget(GameImpl.Translate("HUD_Faster"), InputFunction.CommandMode_IncreasePlaySpeed);
		public ButtonPromptWidget BtnPromptNormalSpeed = new ButtonPromptWidget(GameImpl.Translate("HUD_NormalSpeed"), InputFunction.CommandMode_IncreasePlaySpeed);

		/// <summary>
		/// Indexed directly by (int)CursorAction, so the order of entries must follow the enum's
		/// numeric values. Every action the cursor can return must fall inside the array. Slot 0 is
		/// null, so an action with value 0 adds no prompt. The trailing comment on each entry names
		/// the enum member it serves.
		/// </summary>
		ButtonPromptWidget[] BtnPromptCursorAction = new ButtonPromptWidget[] {
			null,
			new ButtonPromptWidget(GameImpl.Translate("HUD_Control"), InputFunction.MainAction), //Selectt
			new ButtonPromptWidget(GameImpl.Translate("HUD_GoTo"), InputFunction.MainAction), //MoveTo
			new ButtonPromptWidget(GameImpl.Translate("HUD_Attack"), InputFunction.MainAction), //Attack
			new ButtonPromptWidget(GameImpl.Translate("HUD_BuildHere"), InputFunction.MainAction), //PlaceBuilding
			new ButtonPromptWidget(GameImpl.Translate("HUD_ExitBuilding"), InputFunction.MainAction), //ExitBuilding
			new ButtonPromptWidget(GameImpl.Translate("HUD_Kick"), InputFunction.Kick), //Kick
			new ButtonPromptWidget(GameImpl.Translate("HUD_Escape"), InputFunction.MainAction), //Escape
			new ButtonPromptWidget(GameImpl.Translate("HUD_TalkTo"), InputFunction.MainAction), //Speech
			new ButtonPromptWidget(GameImpl.Translate("HUD_SkipConversation"), InputFunction.AlternateAction), //SkipConversation,
			new ButtonPromptWidget(GameImpl.Translate("HUD_TalkTo"), InputFunction.MainAction), //SpeechOrOrderConversation
			new ButtonPromptWidget(GameImpl.Translate("HUD_Scavenge"), InputFunction.MainAction), //Pickup
			new ButtonPromptWidget(GameImpl.Translate("HUD_ScavengeEmpty"), InputFunction.MainAction), //PickupEmpty
			new ButtonPromptWidget(GameImpl.Translate("HUD_Build"), InputFunction.MainAction), //Construct
			new ButtonPromptWidget(GameImpl.Translate("HUD_ResumeBuilding"), InputFunction.MainAction), //ResumeConstruct
			new ButtonPromptWidget(GameImpl.Translate("HUD_StopBuilding"), InputFunction.MainAction), //StopConstruct
			new ButtonPromptWidget(GameImpl.Translate("HUD_Demolish"), InputFunction.AlternateAction), //Deconstruct
			new ButtonPromptWidget(GameImpl.Translate("HUD_WaterCrops"), InputFunction.MainAction), //WaterCrops
			new ButtonPromptWidget(GameImpl.Translate("HUD_Harvest"), InputFunction.MainAction), //HarvestCrop
			new ButtonPromptWidget(GameImpl.Translate("HUD_StealCrops"), InputFunction.MainAction), //StealCrop
			new ButtonPromptWidget(GameImpl.Translate("HUD_FillWateringCan"), InputFunction.MainAction), //FillWateringCan
			new ButtonPromptWidget(GameImpl.Translate("HUD_FillWaterBottle"), InputFunction.MainAction), //FillWaterBottle
			new ButtonPromptWidget(GameImpl.Translate("HUD_Plant"), InputFunction.MainAction), //Plant
			new ButtonPromptWidget(GameImpl.Translate("HUD_BrainScan"), InputFunction.MainAction), //BrainScan
			new ButtonPromptWidget(GameImpl.Translate("HUD_OpenGate"), InputFunction.MainAction), //Open
			new ButtonPromptWidget(GameImpl.Translate("HUD_CloseGate"), InputFunction.MainAction), //Close
			new ButtonPromptWidget(GameImpl.Translate("HUD_Reload"), InputFunction.Reload), //Reload
			new ButtonPromptWidget(GameImpl.Translate("HUD_Block"), InputFunction.AlternateAction), //Block
			new ButtonPromptWidget(GameImpl.Translate("HUD_LockGate"), InputFunction.AlternateAction), //LockGate
			new ButtonPromptWidget(GameImpl.Translate("HUD_UnlockGate"), InputFunction.AlternateAction), //UnlockGate
			new ButtonPromptWidget(GameImpl.Translate("HUD_Repair"), InputFunction.AlternateAction), //Repair
			new ButtonPromptWidget(GameImpl.Translate("HUD_TakeOver"), InputFunction.AlternateAction), //TakeOver
			new ButtonPromptWidget(GameImpl.Translate("HUD_Abandon"), InputFunction.AlternateAction), //AbandonBackTo
			new ButtonPromptWidget(GameImpl.Translate("HUD_EnterBuilding"), InputFunction.MainAction), //EnterBuilding
			new ButtonPromptWidget(GameImpl.Translate("HUD_FollowMe"), InputFunction.AlternateAction), //Follow
			new ButtonPromptWidget(GameImpl.Translate("HUD_StopFollowingMe"), InputFunction.AlternateAction), //StopFollow
			new ButtonPromptWidget(GameImpl.Translate("HUD_Farm"), InputFunction.AlternateAction), //Farm
			new ButtonPromptWidget(GameImpl.Translate("HUD_Gather"), InputFunction.AlternateAction), //Gather
			new ButtonPromptWidget(GameImpl.Translate("HUD_SetGatherTarget"), InputFunction.AlternateAction), //SetGatherTarget
			new ButtonPromptWidget(GameImpl.Translate("HUD_Guard"), InputFunction.AlternateAction), //Guard
			new ButtonPromptWidget(GameImpl.Translate("HUD_CancelGathering"), InputFunction.AlternateAction), //CancelGather
			new ButtonPromptWidget(GameImpl.Translate("HUD_CancelGuarding"), InputFunction.AlternateAction), //CancelGuard
			new ButtonPromptWidget(GameImpl.Translate("HUD_CancelFarming"), InputFunction.AlternateAction), //CancelFarm
		};
		
		/// <summary>
		/// Bar widget shared across frames; it is emptied at the start of every Draw and refilled.
		/// </summary>
		ButtonPromptBarWidget BtnPromptBar = new ButtonPromptBarWidget();
			
		/// <summary>
		/// Makes the Escape cursor prompt flash whenever it is shown through the bar.
		/// </summary>
		public ButtonPromptBar() {
			BtnPromptCursorAction[(int)CursorAction.Escape].Flash = true;
		}
		
		/// <summary>
		/// Calls spriteBatch.Begin and End itself, so the caller must not already have begun this
		/// batch.
		/// </summary>
		public void Draw(SpriteBatch spriteBatch) {
		    // Empty the bar before rebuilding it; nothing is kept from the last frame except the
		    // cached ids and changed captions.
		    BtnPromptBar.ClearBtnPrompts();
            
		    Session session = Session.Instance;
            InfoScreen infoScreen = Hud.Instance.InfoScreen;

            // While the cheat menu is open, its prompts replace both the info screen and the
            // gameplay prompts.
            if (session.CheatMenu != null) {
		        CheatMenu menu = session.CheatMenu;
                // Walk down to the deepest open child menu; its selection and mode decide the
                // prompts.
                while (menu.ChildMenu != null) {
		            menu = menu.ChildMenu;
                }

                var button = menu.Selected as CheatButton;

                // Select, Decrease/Increase and Spawn are pad-only. Select needs a clickable cheat
                // button, the step pair needs a slider setter, and Spawn needs one of the three
                // spawn modes.
                if (Input.Instance.IsUsingPad) {
                    if (button != null && button.CanClick()) {
                        BtnPromptBar.AddBtnPrompt(BtnPromptSelect);
                    }

                    if (button != null && button._sliderSetValFunc != null) {
                        BtnPromptBar.AddBtnPrompt(BtnPromptDecrease);
                        BtnPromptBar.AddBtnPrompt(BtnPromptIncrease);
                    }

                    if (menu._mode == CheatMenu.Mode.SpawnInfected ||
                        menu._mode == CheatMenu.Mode.SpawnSurvivor ||
                        menu._mode == CheatMenu.Mode.SpawnBuilding) {
                        BtnPromptBar.AddBtnPrompt(BtnPromptSpawn);
                    }
                }

                // Rotation prompts appear for both pad and mouse when a Prop is being spawned.
                if (menu._mode == CheatMenu.Mode.SpawnBuilding && menu.Object is Prop) {
                    BtnPromptBar.AddBtnPrompt(BtnPromptRotAnticlockwise);
                    BtnPromptBar.AddBtnPrompt(BtnPromptRotClockwise);
                }

                // Back is added last on a pad so it sits at the right end of the bar.
                if (Input.Instance.IsUsingPad) {
                    BtnPromptBar.AddBtnPrompt(BtnPromptBack);
                }
		    } else if (infoScreen.Active) {
                // With a pad, the prompts follow the widget selected on the current info page, or
                // the open dialog.
                if (Input.Instance.IsUsingPad) {
                    //if we are drawing a dialog (eg cost to drink at a bar) we don't want to show lots of buttons
                    if (infoScreen.GetCurrentDialog() == null) {
                        // The else-if chain adds at most one primary action, in priority order:
                        // view character, make current quest, use, gather, view here, select.
                        InfoPage page = infoScreen.GetCurrentInfoFile().GetCurrentPage();

                        if (page.CanViewCharacter()) {
                            // CanViewCharacter is relied on to mean the selection is a
                            // CharacterWidget; the cast would throw otherwise.
                            Character character = ((CharacterWidget)(page.Selected)).Character;
                            if (InfoCharacterId != character.Id) {
                                string nameStr =character.GetDisplayNameString();
                                // Builds a possessive from the display name: a name ending in 's'
                                // gets only an apostrophe, so "James" becomes "James'" and "Anna"
                                // becomes "Anna's". The name must not be empty, because its last
                                // character is read.
                                BtnPromptView.SetCaption(GameImpl.Translate("HUD_View").Replace("%1", nameStr + ((nameStr[nameStr.Length - 1] == 's') ? "'" : "'s")));
                                InfoCharacterId = character.Id;
                            }

                            BtnPromptBar.AddBtnPrompt(BtnPromptView);
                        } else if (page.CanMakeCurrentQuest()) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptMakeCurrentQuest);
                        } else if (page.CanUse()) {
                            // The equipment supplies its own prompt and disabled flag. The carrier
                            // is passed as null when it is not a Character, because of the as
                            // cast.
                            EquipmentWidget selectedWidget = (EquipmentWidget) page.Selected;

                            Character carrier = selectedWidget.Carrier as Character;

                            BtnPromptBar.AddBtnPrompt(
                                selectedWidget.Equipment.GetInfoScreenButtonPrompt(carrier),
                                selectedWidget.Equipment.IsInfoScreenButtonPromptDisabled(carrier)
                            );
                        } else if (page.CanGather()) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptGather);
                        } else if (page.CanViewHere()) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptViewHere);
                        } else if (page.CanSelect()) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptSelect);
                        }

                        // NotOnCorrectPage hides the prompt. CanTransfer shows it enabled. Any
                        // other reason shows it greyed out.
                        CantTransferReason canBuy = page.CanBuy(page.Selected);
                        if (canBuy != CantTransferReason.NotOnCorrectPage) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptBuy, canBuy != CantTransferReason.CanTransfer);
                        }

                        CantTransferReason canSell = page.CanSell(page.Selected);
                        if (canSell != CantTransferReason.NotOnCorrectPage) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptSell, canSell != CantTransferReason.CanTransfer);
                        }

                        BasicModelObject store;
                        EquipmentContainerWidget storeWidget;
                        ButtonPromptWidget btnPromptDisabled;
                        // Returns through out parameters the store, its widget and the prompt to
                        // show. That prompt is added under the same visibility and disabled rules
                        // as Buy and Sell.
                        CantTransferReason canStoreOrTake = page.CanStartTransferEquipment(page.Selected, null, out store, out storeWidget, out btnPromptDisabled);
                        if (canStoreOrTake != CantTransferReason.NotOnCorrectPage && btnPromptDisabled != null && Input.Instance.IsUsingPad) {
                            // The Store caption is rebuilt only for the Store prompt and only when
                            // the target store differs from the last one.
                            if (btnPromptDisabled == BtnPromptStore && store != null && StoreBuildingId != store.Id) {
                                BtnPromptStore.SetCaption(GameImpl.Translate("HUD_Store").Replace("%1", store.GetDisplayNameString()));
                                StoreBuildingId= store.Id;
                            }
                            BtnPromptBar.AddBtnPrompt(btnPromptDisabled, canStoreOrTake != CantTransferReason.CanTransfer);
                        }

                        bool craftingAvailable;
                        // The out flag chooses between the plain info caption and the
                        // info-and-crafting caption.
                        if (page.CanShowEquipmentInfo(out craftingAvailable)) {
                            BtnPromptInfo.SetInputFunction(Input.Instance.IsUsingPad ? InputFunction.Menu_Info : InputFunction.Menu_Info);
                            BtnPromptBar.AddBtnPrompt(craftingAvailable ? BtnPromptInfoAndCrafting : BtnPromptInfo );
                        }
                        
                        // Back is always offered on a pad when no dialog is open.
                        BtnPromptBar.AddBtnPrompt(BtnPromptBack);

                        // Sort prompts only make sense on pages that list an inventory.
                        if (page.HasInventory()) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptSortBy);
                            BtnPromptBar.AddBtnPrompt(BtnPromptSortOrder);
                        }
                    } else {
                        // With a dialog open, only the transfer amount dialog gets prompts, the
                        // six amount steps; any other dialog leaves the bar empty.
                        WidgetSelectionOwner dialog = infoScreen.GetCurrentDialog();
                        if (dialog is EquipmentTransferAmountWidget) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptMinus100);
                            BtnPromptBar.AddBtnPrompt(BtnPromptMinus10);
                            BtnPromptBar.AddBtnPrompt(BtnPromptMinus1);

                            BtnPromptBar.AddBtnPrompt(BtnPromptPlus1);
                            BtnPromptBar.AddBtnPrompt(BtnPromptPlus10);
                            BtnPromptBar.AddBtnPrompt(BtnPromptPlus100);
                        }
                    }
                }
                else {
                    //notify user to click or drag a widget from a bank to a disabled bank
                    if (infoScreen.GetCurrentDialog() == null) {
                        // Mouse path: the hovering prompt wins. Otherwise click-or-drag is shown
                        // on any map page, or when an equipment widget under the cursor is
                        // selected on a take or trade page. && binds tighter than ||, which groups
                        // the condition this way.
                        InfoPage page = infoScreen.GetCurrentInfoFile().GetCurrentPage();
                        if (HoveringIconPrompt != null) {
                            BtnPromptBar.AddBtnPrompt(HoveringIconPrompt);
                        } else if (page.Selected is EquipmentWidget && (MathUtil.Contains(page.Selected.GlobalRect, Input.Instance.CursorPos)) && (page is TakePage || page is TradePage) || page is MapPage) {
                            BtnPromptBar.AddBtnPrompt(BtnPromptClickOrDrag);
                        }
                    }
                }
            } else {
				// Normal play: prompts come from the cursor's main, alternate and hold-alternate
				// actions.
				Hud hud = Hud.Instance;
		        Cursor cursor = hud.Cursor;
				CursorAction mainAction = cursor.GetMainAction();

		        // Escape is drawn as a separate overlay. If the controlled character's interaction
		        // character reports no bite timeout, nothing is drawn and the bar stays empty.
		        if (mainAction == CursorAction.Escape) {
		            TimeSpan timeout, totalTimeout;
					// If our controlled character is escaping, check if the building has a timeout..
					if (session.ControlledCharacter != null &&
						session.ControlledCharacter.InteractionCharacter != null &&
						session.ControlledCharacter.InteractionCharacter.GetTimeTillBite(out timeout, out totalTimeout)) {
						// Fraction of time left that the shader turns into the ring: 1.5 s left of
						// 3 s gives 0.5.
						float timeLeft = (float)timeout.TotalSeconds / (float)totalTimeout.TotalSeconds;

						// Are we allowed to escape?
						bool mainActionDisabled = cursor.IsMainActionDisabled();

						{
							GameImpl game = GameImpl.Instance;
							GraphicsDevice graphics = game.GraphicsDevice;
							// Maps pixel coordinates, origin top-left with y pointing down, to
							// clip space, so the vertices below can be given in screen pixels.
							Matrix proj = Matrix.CreateOrthographicOffCenter(0, graphics.Viewport.Width, graphics.Viewport.Height, 0, 0, 1);
							Hud.ButtonTimeoutEffect.Proj.SetValue(proj);
							Hud.ButtonTimeoutEffect.Timeout.SetValue(timeLeft);
							Hud.ButtonTimeoutEffect.RingCol.SetValue(Color.Black.ToVector4());
							Hud.ButtonTimeoutEffect.TimeoutCol.SetValue(
								mainActionDisabled ? Color.Gray.ToVector4() : Color.White.ToVector4()
							);
							// Apply the technique
							Hud.ButtonTimeoutEffect.Pass.Apply();

							// Updare vertex
							float iconSize = 64 * game.OldCoordinateConverter;
							float scale = Input.Instance.IsUsingPad ? 1f : 1.25f;
							float x = Session.MainViewport.Width, y = Session.MainViewport.Height;
							// Ring and icon are centred at half the width and three quarters of
							// the height; the caption sits lower, at 0.8 of the height.
							Vector2 center = new Vector2(x * 0.5f, y * 0.75f);
							Vector3 iconRectPos = new Vector3(center.X - iconSize * scale * 0.5f, center.Y - iconSize * scale * 0.5f, 0);
							// Despite its name, this holds the bottom-right corner of the quad,
							// not its size.
							Vector3 iconRectSize = new Vector3(center.X + iconSize * scale * 0.5f, center.Y + iconSize * scale * 0.5f, 0);

							// Strip order is top-left, top-right, bottom-left, bottom-right, which
							// gives two triangles covering the quad.
							ButtonTimeoutVertices[0].Position = iconRectPos;
							ButtonTimeoutVertices[1].Position = new Vector3(iconRectSize.X, iconRectPos.Y, 0);
							ButtonTimeoutVertices[2].Position = new Vector3(iconRectPos.X, iconRectSize.Y, 0);
							ButtonTimeoutVertices[3].Position = new Vector3(iconRectSize.X, iconRectSize.Y, 0);

							// Texture coordinates run 0 to 1 across the quad so the effect can
							// place the ring relative to the quad's corners.
							ButtonTimeoutVertices[0].TextureCoordinate = new Vector2(0, 0);
							ButtonTimeoutVertices[1].TextureCoordinate = new Vector2(1, 0);
							ButtonTimeoutVertices[2].TextureCoordinate = new Vector2(0, 1);
							ButtonTimeoutVertices[3].TextureCoordinate = new Vector2(1, 1);

							// Draws the quad with the timeout pass applied above, before the
							// sprite batch begins.
							graphics.DrawUserPrimitives(PrimitiveType.TriangleStrip, ButtonTimeoutVertices, 0, 2);
							spriteBatch.Begin();
							GameStringUtil.DrawString(spriteBatch, game.MiramonteOutlinedDouble, GameImpl.Translate(mainActionDisabled ? HUD_FatigueTooHigh : HUD_Escape), x, new Vector2(x * 0.5f, y * 0.8f), Color.White, GameStringUtil.Justify.Centre);

							// The kick icon uses the same grey-or-white choice as the ring so the
							// whole overlay reads as disabled together.
							Color colKickIcon = mainActionDisabled ? Color.Gray : Color.White;
							WidgetButtonIcon.DrawIcon(InputFunction.Kick, spriteBatch, new Rectangle(
								(int)(center.X - iconSize * 0.5f),
								(int)(center.Y - iconSize * 0.5f),
								(int)iconSize, (int)iconSize
							), colKickIcon);
							spriteBatch.End();
						}
					}
				}
				else {
                    // A null entry (action value 0) leaves out that prompt; the three lookups are
                    // checked separately below.
                    ButtonPromptWidget mainActionPrompt = BtnPromptCursorAction[(int)mainAction];
                    ButtonPromptWidget alternateActionPrompt = BtnPromptCursorAction[(int)cursor.GetAlternateAction()];
                    ButtonPromptWidget holdAlternateActionPrompt = BtnPromptCursorAction[(int)cursor.GetHoldAlternateAction()];

                    if (mainActionPrompt != null) {
                        // Prompt widgets are shared and changed in place, so the input function is
                        // set every frame to follow the current camera. Kick and Reload keep their
                        // own dedicated input functions.
                        if (cursor.GetMainAction() != CursorAction.Kick) {
                            mainActionPrompt.SetInputFunction(Session.Instance.GameCamera.FlyCam ? InputFunction.CommandMode_MainAction : InputFunction.MainAction);
                        }
                        BtnPromptBar.AddBtnPrompt(mainActionPrompt, cursor.IsMainActionDisabled());
                    }

                    if (alternateActionPrompt != null) {
                        if (cursor.GetAlternateAction() != CursorAction.Reload) {
                            alternateActionPrompt.SetInputFunction(Session.Instance.GameCamera.FlyCam ? InputFunction.CommandMode_AlternateAction : InputFunction.AlternateAction);
                        }

                        BtnPromptBar.AddBtnPrompt(alternateActionPrompt, cursor.IsAlternateActionDisabled());
                    }

                    if (holdAlternateActionPrompt != null) {
                        BtnPromptBar.AddBtnPrompt(holdAlternateActionPrompt, cursor.IsHoldAlternateActionDisabled());
                    }

                    // When true, the play speed prompts are skipped. It is set while placing a
                    // building, or when a building is shown in fly cam.
                    bool defaultPrompts = false;

                    // A building under inspection adds a BuildingInfo prompt whose caption carries
                    // the building's name.
                    Prop prop = session.Hud.InfoScreen.GetObjectToShow() as Prop;

                    if (prop != null) {
                        defaultPrompts = Session.Instance.GameCamera.FlyCam;
                        if (InfoBuildingId != prop.Id) {
                            BtnPromptBuildingInfo.SetCaption(GameImpl.Translate("HUD_BuildingInfo").Replace("%1", prop.GetDisplayNameString()));
                            InfoBuildingId = prop.Id;
                        }

                        BtnPromptBar.AddBtnPrompt(BtnPromptBuildingInfo);
                    }

                    // Sprint is offered only when the character is directly controlled and moving
                    // at least at jog speed (0.1 tolerance). Fatigue minus adrenaline must be
                    // below 1, lock-on must not be wanted, and session.CanSprint() must return
                    // false.
                    if (session.ControlledCharacter != null &&
                        session.ControlledCharacter.DirectControlled &&
                        session.ControlledCharacter.MovementSpeed >= Character.JogSpeed - 0.1f &&
                        session.ControlledCharacter.GetFatigueMinusAdrenaline() < 1.0f &&
						!hud.WantLockOnTarget &&
                        !session.CanSprint()
                        ) {
                        BtnPromptBar.AddBtnPrompt(BtnPromptSprint);
                    }
                    
                    // Placing a building shows the rotation pair and hides speed prompts.
                    // Otherwise fly cam shows the prompt to return to direct control.
                    if (cursor.IsPlacingBuilding()) {
                        defaultPrompts = true;
                        BtnPromptBar.AddBtnPrompt(BtnPromptRotAnticlockwise);
                        BtnPromptBar.AddBtnPrompt(BtnPromptRotClockwise);
                    } else 
                    if (Session.Instance.GameCamera.FlyCam) {
                        BtnPromptBar.AddBtnPrompt(BtnPromptDirectControl);
                    }

                    if (!defaultPrompts) {
                        // Only paused and the two fast-forward speeds add prompts; any other
                        // PlaySpeed adds nothing.
                        switch (session.PlaySpeed) {
                            case PlaySpeed.Paused:
                                BtnPromptBar.AddBtnPrompt(BtnPromptPauseUnpause);
                                break;
                            case PlaySpeed.FastForwardx2:
                                BtnPromptBar.AddBtnPrompt(BtnPromptSlower);
                                BtnPromptBar.AddBtnPrompt(BtnPromptFaster);
                                break;
                            case PlaySpeed.FastForwardx4:
                                BtnPromptBar.AddBtnPrompt(BtnPromptSlower);
                                BtnPromptBar.AddBtnPrompt(BtnPromptNormalSpeed);
                                break;
                        }
                    }
                }
            }

		    // The bar is centred horizontally and raised by its own height plus the offset. With a
		    // 1280×720 viewport and a 400×40 bar it sits at (440, 664). X is clamped to 0 so a bar
		    // wider than the viewport starts at the left edge.
		    if (BtnPromptBar.GetNumChildren() > 0) {
		        Vector2 pos = new Vector2((Session.MainViewport.Width * 0.5f) - (BtnPromptBar.Size.X * 0.5f), Session.MainViewport.Height - BtnPromptBar.Size.Y - BtnPromptBarOffset);
                pos.X = Math.Max(pos.X, 0);
                spriteBatch.Begin();

                BtnPromptBar.Draw(spriteBatch, pos, Color.White);

                spriteBatch.End();
            }
        }

		/// <summary>
		/// Four vertices shared by all instances and refilled before each escape overlay draw, so
		/// their contents from the last frame never matter.
		/// </summary>
		static VertexPositionTexture[] ButtonTimeoutVertices = new VertexPositionTexture[4];
	}
}
