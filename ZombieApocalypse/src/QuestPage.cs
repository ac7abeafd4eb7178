using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// The quest log: every quest discovered, under the heading of its group, in one scrolling
	/// list. Groups with active quests come first, the one holding the current quest at the top,
	/// then the finished ones, newest first. An active quest (or its group) is made the current
	/// quest, whose destination the markers show.
	/// </summary>
	public class QuestPage : InfoPage
	{
		static int INFOPAGE_Quests = StringUtil.JenkinsHash("INFOPAGE_Quests");

		WidgetContainer _list;

		public override void BuildDisplayName(StringBuilder sb)
		{
			sb.Append(GameImpl.Translate(INFOPAGE_Quests));
		}

		public override void Activate()
		{
			base.Activate();
			if (this._list == null) {
				this._list = new WidgetContainer(Vector2.Zero);
				this._list.Style = Widget.StyleType.Outline;
				this._list.Scrollable = true;
			}
			this.Populate();

			// The current quest is selected on opening.
			foreach (Widget child in this._list.Children) {
				QuestWidget w = child as QuestWidget;
				if (w != null && w.Quest == StoryManager.Instance.CurrentQuest) {
					this.Selected = w;
					break;
				}
			}
		}

		/// <summary>
		/// One group of discovered quests, in the order they are listed.
		/// </summary>
		class QuestGroup
		{
			public int Hash;
			public List<ActiveQuest> Quests = new List<ActiveQuest>();
			public bool Active;
			public bool Current;
			public TimeSpan Latest;
		}

		static int CompareQuests(ActiveQuest a, ActiveQuest b)
		{
			bool aActive = a.State == ActiveQuest.EState.Active;
			bool bActive = b.State == ActiveQuest.EState.Active;
			if (aActive != bActive) {
				return aActive ? -1 : 1;
			}
			return b.DiscoveredTime.CompareTo(a.DiscoveredTime);
		}

		static int CompareGroups(QuestGroup a, QuestGroup b)
		{
			if (a.Current != b.Current) {
				return a.Current ? -1 : 1;
			}
			if (a.Active != b.Active) {
				return a.Active ? -1 : 1;
			}
			return b.Latest.CompareTo(a.Latest);
		}

		List<QuestGroup> GetGroups()
		{
			Dictionary<int, QuestGroup> byHash = new Dictionary<int, QuestGroup>();
			List<QuestGroup> groups = new List<QuestGroup>();
			foreach (ActiveQuest quest in StoryManager.Instance.DiscoveredQuests.Values) {
				QuestGroup group;
				if (!byHash.TryGetValue(quest.Quest.GroupHash, out group)) {
					group = new QuestGroup();
					group.Hash = quest.Quest.GroupHash;
					group.Latest = quest.DiscoveredTime;
					byHash.Add(group.Hash, group);
					groups.Add(group);
				}
				group.Quests.Add(quest);
				group.Active |= quest.State == ActiveQuest.EState.Active;
				group.Current |= quest == StoryManager.Instance.CurrentQuest;
				if (quest.DiscoveredTime > group.Latest) {
					group.Latest = quest.DiscoveredTime;
				}
			}
			foreach (QuestGroup group in groups) {
				group.Quests.Sort(CompareQuests);
			}
			groups.Sort(CompareGroups);
			return groups;
		}

		/// <summary>
		/// A finished group shows failed if any of its quests failed, else completed.
		/// </summary>
		static ActiveQuest.EState GetGroupState(QuestGroup group)
		{
			if (group.Active) {
				return ActiveQuest.EState.Active;
			}
			foreach (ActiveQuest quest in group.Quests) {
				if (quest.State == ActiveQuest.EState.Failed) {
					return ActiveQuest.EState.Failed;
				}
			}
			return ActiveQuest.EState.Completed;
		}

		public override void Populate()
		{
			this.DeleteAllChildren();
			this.CalcSize();

			float border = Widget.DefaultBorderWidth * 2f;
			this._list.LocalOffset = new Vector2(border, border);
			this._list.Size = new Vector2(this.Size.X - border * 2f, this.Size.Y - border * 2f);
			this.AddChild(this._list);

			Widget[] oldChildren = new Widget[this._list.Children.Count];
			this._list.Children.CopyTo(oldChildren);
			this._list.DeleteAllChildren();

			float spacing = Widget.DefaultSpacing;
			float width = this._list.Size.X - spacing * 2f - Widget.ScrollbarWidth;
			float indent = Widget.DefaultBorderWidth;
			float y = spacing;
			foreach (QuestGroup group in this.GetGroups()) {
				QuestGroupWidget groupWidget = QuestGroupWidget.CreateOrRefresh(oldChildren, group.Hash, width, GetGroupState(group), group.Current);
				groupWidget.LocalOffset = new Vector2(spacing, y);
				this._list.AddChild(groupWidget);
				y += groupWidget.Size.Y + spacing;

				foreach (ActiveQuest quest in group.Quests) {
					QuestWidget questWidget = QuestWidget.CreateOrRefresh(oldChildren, quest, width - indent);
					questWidget.LocalOffset = new Vector2(spacing + indent, y);
					this._list.AddChild(questWidget);
					y += questWidget.Size.Y + spacing;
				}
			}
			this._list.ContentsSize = new Vector2(this._list.Size.X, y);
		}

		/// <summary>
		/// The active quest the selection stands for: a quest, or the newest active quest of a
		/// group; null when that is already current or none is active.
		/// </summary>
		ActiveQuest GetQuestToMakeCurrent()
		{
			ActiveQuest quest = null;
			QuestWidget questWidget = this.Selected as QuestWidget;
			QuestGroupWidget groupWidget = this.Selected as QuestGroupWidget;
			if (questWidget != null) {
				quest = questWidget.Quest;
			} else if (groupWidget != null) {
				foreach (ActiveQuest q in StoryManager.Instance.DiscoveredQuests.Values) {
					if (q.Quest.GroupHash != groupWidget.GroupHash || q.State != ActiveQuest.EState.Active) {
						continue;
					}
					if (q == StoryManager.Instance.CurrentQuest) {
						return null;
					}
					if (quest == null || q.DiscoveredTime > quest.DiscoveredTime) {
						quest = q;
					}
				}
			}
			if (quest == null || quest.State != ActiveQuest.EState.Active || quest == StoryManager.Instance.CurrentQuest) {
				return null;
			}
			return quest;
		}

		public override bool CanMakeCurrentQuest()
		{
			return this.GetQuestToMakeCurrent() != null;
		}

		public override void Click()
		{
			ActiveQuest quest = this.GetQuestToMakeCurrent();
			if (quest == null) {
				base.Click();
				return;
			}
			SoundManager.PlayMenuSound(SoundManager.SelectSound);
			StoryManager.Instance.CurrentQuest = quest;
			Hud.Instance.InfoScreen.WantRepopulate = true;
		}
	}
}
