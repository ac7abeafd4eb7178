using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Queues the HUD's notifications and shows the first one that may be shown: those that wait
	/// for the end of a fight stay queued while the controlled character is in combat. Equipment
	/// gains and losses are shown apart, stacked at the bottom left.
	/// </summary>
	public class NotificationManager
	{
		readonly List<Notification> _notifications = new List<Notification>();
		readonly List<EquipmentNotification> _equipmentNotifications = new List<EquipmentNotification>();
		Notification _current;

		public void AddNotification(Notification notification)
		{
			foreach (Notification queued in this._notifications) {
				queued.OnNotificationAdded(notification);
			}
			if (!notification.Finished) {
				this._notifications.Add(notification);
			}
		}

		/// <summary>
		/// Shows what a player character gained or lost when items changed hands.
		/// </summary>
		public void AddEquipmentNotification(Character from, Character to, Equipment item, int amount)
		{
			if (item == null || amount == 0) {
				return;
			}
			Community player = Session.Instance.CommunityManager.PlayerCommunity;
			if (to != null && to.Community == player) {
				this._equipmentNotifications.Add(new EquipmentNotification(item, amount));
			} else if (from != null && from.Community == player) {
				this._equipmentNotifications.Add(new EquipmentNotification(item, -amount));
			}
		}

		public bool IsNewQuestNotificationInPipeline(int questUID)
		{
			foreach (Notification notification in this._notifications) {
				QuestNotification questNotification = notification as QuestNotification;
				if (questNotification != null && questNotification._titleHash == QuestNotification.HUD_NewQuest && questNotification.Quest.Quest.Hash == questUID) {
					return true;
				}
			}
			return false;
		}

		public bool IsDisplayingNotification()
		{
			return this._current != null;
		}

		/// <summary>
		/// The failed-quest notification's button: the latest save is loaded.
		/// </summary>
		public void OnLoadLatestSave()
		{
			Session.Instance.WantFinish = Session.WantFinishState.LoadLatestSave;
			this.OnContinueAnyway();
		}

		public void OnContinueAnyway()
		{
			if (this._current != null) {
				this._current.Finished = true;
			}
		}

		public void Update()
		{
			Character controlled = Session.Instance.ControlledCharacter;
			bool inCombat = controlled != null && controlled.InCombat;

			this._current = null;
			foreach (Notification notification in this._notifications) {
				if (!inCombat || !notification.WantWaitUntilCombatFinished() || notification.Alpha > 0f) {
					this._current = notification;
					break;
				}
			}
			if (this._current != null) {
				this._current.Update();
				if (this._current.IsFinished()) {
					this._notifications.Remove(this._current);
					this._current.OnFinished();
					this._current = null;
				}
			}

			for (int i = this._equipmentNotifications.Count - 1; i >= 0; i--) {
				this._equipmentNotifications[i].Update();
				if (this._equipmentNotifications[i].IsFinished()) {
					this._equipmentNotifications.RemoveAt(i);
				}
			}
		}

		public bool HandleInput(Input input)
		{
			return this._current != null && this._current.HandleInput(input);
		}

		public void Draw(SpriteBatch spriteBatch)
		{
			if (this._current != null) {
				this._current.Draw(spriteBatch, Vector2.Zero, Color.White);
			}
			// Newest at the bottom, older ones stacked above it.
			float y = 0f;
			for (int i = this._equipmentNotifications.Count - 1; i >= 0; i--) {
				EquipmentNotification notification = this._equipmentNotifications[i];
				notification.Draw(spriteBatch, new Vector2(0f, -y), Color.White);
				y += notification.Size.Y + Widget.SmallSpacing;
			}
		}

		/// <summary>
		/// Notifications are laid out again for the new font size.
		/// </summary>
		public void OnFontModeChanged()
		{
			for (int i = 0; i < this._notifications.Count; i++) {
				this._notifications[i] = this._notifications[i].Copy();
			}
			for (int i = 0; i < this._equipmentNotifications.Count; i++) {
				this._equipmentNotifications[i] = this._equipmentNotifications[i].Copy();
			}
			this._current = null;
		}
	}
}
