/*
 * Builds a full-screen info window for a game object and switches between its pages with a row of
 * tabs. Factory methods choose which pages to add from the object's kind or the action being done.
 * Pages are kept in a list, and the tab bar holds one text tab per page plus left and right arrow
 * icons. Only the current page is a child widget: Activate adds it, and Deactivate and SetPage
 * remove it. Pages must all be added before the tab bar is laid out.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse {
public class InfoFile : WidgetContainer{
	public InfoTabBar TabBar;
	public CloseButton CloseButton;

	/// <summary>
	/// Index into Pages, and also into the tab bar's tabs, because AddTab numbers each tab with the
	/// page's future index.
	/// </summary>
	private int CurrentPage;
	private List<InfoPage> Pages = new List<InfoPage>();
	public BasicModelObject CurrentObject;

	/// <summary>
	/// Sized to the main viewport. The tab bar exists only when asked for, and AddTab checks for
	/// that, so tabless files still hold pages but create no tabs.
	/// </summary>
	private InfoFile(BasicModelObject obj, bool wantTabBar) {
		CurrentObject = obj;
		
		Size = new Vector2(Session.MainViewport.Width, Session.MainViewport.Height);
		
		CloseButton = new CloseButton(GameImpl.Instance.ConvertOldScreenPos(new Vector2(48, 48)));
		CloseButton.LocalOffset = new Vector2(DefaultSpacing, DefaultSpacing);
		AddChild(CloseButton);

		if (wantTabBar) {
			TabBar = new InfoTabBar();
			AddChild(TabBar);
		}
	}

	/// <summary>
	/// Tab order is fixed: character page, its community page, building page, player community
	/// page, quest page, then map page. If the selected type has no page, FindPageIndexByType gives
	/// -1 and Math.Max turns that into page 0.
	/// </summary>
	public static InfoFile Create(BasicModelObject obj, Type selected = null) {
		var file = new InfoFile(obj, true);

		Character c = obj as Character;
		if (c != null) {
			file.AddTab(new CharacterPage(c));
			// The community tab is added only when more than one living non-zombie member remains.
			if (c.Community != null && c.Community.GetLivingNonZombieMemberCount() > 1) {
				file.AddTab(new CommunityPage(c.Community));
			}
		}

		Prop prop = obj as Prop;
		if (prop != null) {
			// A prop with inventory capacity, or any building, gets the building page plus the
			// player's community page.
			if (prop.GetMaxInventoryWeight() > 0 || obj is Building) {
				file.AddTab(new BuildingPage(prop));
				if (Session.Instance.CommunityManager.PlayerCommunity != null && Session.Instance.CommunityManager.PlayerCommunity.GetLivingNonZombieMemberCount() > 1) {
					file.AddTab(new CommunityPage(Session.Instance.CommunityManager.PlayerCommunity));
				}
			}
		}

		file.AddTab(new QuestPage());
		if (Session.Instance.FollowerCommandsEnabled) {
			file.AddTab(new MapPage());
		}

		if (selected != null) {
			file.CurrentPage = Math.Max(0, file.FindPageIndexByType(selected));
		}

		// Must come after every AddTab, because layout counts the bar's children as tabs and
		// centres them.
		file.TabBar.LayoutContents(file);
		file.TabBar.SetSelected(file.CurrentPage);

		return file;
	}

	/// <summary>
	/// Has no tab bar and one page. The take-all button sits just right of the close button,
	/// aligned with its top.
	/// </summary>
	public static InfoFile CreateTake(BasicModelObject takeFrom, Character taker) {
		var file = new InfoFile(takeFrom, false);

		TakeAllButton takeButton = new TakeAllButton(GameImpl.Instance.ConvertOldScreenPos(new Vector2(48, 48)));
		takeButton.LocalOffset = new Vector2(file.CloseButton.Right() + DefaultSpacing, file.CloseButton.Top());
		file.AddChild(takeButton);
	
		file.AddTab(new TakePage(takeFrom, taker));
		file.CurrentPage = 0;
	
		return file;
	}
	
	public static InfoFile CreateTrade(Character takeFrom, Character taker) {
		var file = new InfoFile(takeFrom, false);

		file.AddTab(new TradePage(takeFrom, taker));
		file.CurrentPage = 0;
	
		return file;
	}

	public static InfoFile CreateGather(Prop gatherFrom, Character gatherer) {
		var file = new InfoFile(gatherFrom, false);
		
		file.AddTab(new GatherPage(gatherFrom, gatherer));
		file.CurrentPage = 0;
		
		return file;
	}

	public static InfoFile CreateBrainScan(Character character) {
		var file = new InfoFile(character, true);
		file.AddTab(new BrainScanPage(character, false));
		file.CurrentPage = 0;
		
		file.TabBar.LayoutContents(file);
		file.TabBar.SetSelected(file.CurrentPage);
		
		return file;
	}
	
	/// <summary>
	/// Needs an exact runtime type match, so a subclass of the type does not match. The first match
	/// wins.
	/// </summary>
	public int FindPageIndexByType(Type type) {
		for (int i = 0; i < Pages.Count; i++) {
			if (Pages[i].GetType() == type) {
				return i;
			}
		}

		return -1;
	}

	public InfoPage GetCurrentPage() {
		return Pages[CurrentPage];
	}
	
	public int GetPageCount() {
		return Pages.Count;
	}

	/// <summary>
	/// Tab inputs are consumed even with one page, where the page methods return early, so they
	/// never reach child widgets.
	/// </summary>
	public override bool HandleInput(Input input) {
		if (input.IsJustPressed(InputFunction.TabLeft)) {
			PrevPage();
			return true;
		} else if (input.IsJustPressed(InputFunction.TabRight)) {
			NextPage();
			return true;
		}

		return base.HandleInput(input);
	}

	private void AddTab(InfoPage infoPage) {
		// The display name is written into this builder, which is given an initial capacity of 50.
		StringBuilder displayName = new StringBuilder(50);
		infoPage.BuildDisplayName(displayName);
		if (TabBar != null) {
			// Pages.Count read before the Add below equals this page's index.
			var b = new InfoPageTab(displayName, Pages.Count);
			b.Border = new Vector2(DefaultBorderWidth, DefaultBorderWidth);
			TabBar.AddChild(b);
		}

		Pages.Add(infoPage);
	}

	/// <summary>
	/// Adds the current page as a child, then activates it and fixes its selection.
	/// </summary>
	public void Activate() {
		AddChild(Pages[CurrentPage]);
		Pages[CurrentPage].Activate();
		Pages[CurrentPage].EnsureValidSelection();
	}

	public void Deactivate() {
		Pages[CurrentPage].Deactivate();
		DeleteChild(Pages[CurrentPage]);
	}

	public void OnFontModeChanged() {
		// Acts only when the first page wants the default background. It re-measures each text
		// tab, then re-lays out the bar, which first removes the old arrow icons.
		if (Pages.Count > 0 && Pages[0].WantDefaultBackground()) {
			foreach (var widget in TabBar.Children) {
				WidgetText text = widget as WidgetText;
				if (text != null) {
					text.CalcSize();
				}
			}
			TabBar.LayoutContents(this);
		}
	}

	private void NextPage() {
		if (Pages.Count <= 1) {
			return;
		}

		SoundManager.PlayMenuSound(SoundManager.TabSound, 0.5f);
		// Wraps forward: with 3 pages and page 2 current, (2+1)%3 gives 0.
		SetPage((CurrentPage + 1) % Pages.Count);
	}

	private void PrevPage() {
		if (Pages.Count <= 1) {
			return;
		}

		SoundManager.PlayMenuSound(SoundManager.TabSound, 0.5f);
		// Adding Count keeps the value non-negative: page 0 of 3 gives (0+3-1)%3 = 2.
		SetPage((CurrentPage + Pages.Count - 1) % Pages.Count);
	}

	/// <summary>
	/// No range check on page. The old page is deactivated and removed before the tab highlight
	/// moves and the new page is added and activated.
	/// </summary>
	public void SetPage(int page) {
		Pages[CurrentPage].Deactivate();
		DeleteChild(Pages[CurrentPage]);

		CurrentPage = page;
		TabBar.SetSelected(CurrentPage);

		AddChild(Pages[CurrentPage]);
		Pages[CurrentPage].Activate();
		Pages[CurrentPage].EnsureValidSelection();
	}

	public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint) {
		int tabHeight = GameImpl.Instance.ConvertOldScreenInt(16);
		int topHeight = GameImpl.Instance.ConvertOldScreenInt(128);

		// A strip of tab height is drawn just above the window's origin, behind the tabs.
		spriteBatch.Draw(Widget.Button, new Rectangle((int)offset.X, (int)offset.Y - tabHeight, (int)Size.X, tabHeight), new Rectangle(16, 0, 32, 16), Color.White);
		// The top band is scaled to 128 old-screen units. The body below takes texture rows from
		// 128 down.
		spriteBatch.Draw(InfoScreen.MetalTop, new Rectangle((int)offset.X, (int)offset.Y, (int)Size.X, topHeight), new Rectangle(0, 0, (int)Size.X, 128), Color.White);
		spriteBatch.Draw(InfoScreen.Metal, new Rectangle((int)offset.X, (int)offset.Y + topHeight, (int)Size.X, (int)Size.Y - topHeight), new Rectangle(0, 128, (int)Size.X, (int)Size.Y - 128), Color.White);

		base.Draw(spriteBatch, offset, tint);
	}
}

/// <summary>
/// Centres the tabs, adds arrow icons, darkens unselected tabs and draws a border line under every
/// tab but the selected one.
/// </summary>
public class InfoTabBar : WidgetContainer
{
    private int Selected;
    /// <summary>
    /// Number of tab children, counted before the arrows are added, so SetSelected never touches
    /// the arrows.
    /// </summary>
    private int TabCount;
    private WidgetButtonIcon _lb;
    private WidgetButtonIcon _rb;

    public void LayoutContents(InfoFile owner)
    {
        if (_lb != null) DeleteChild(_lb);
        if (_rb != null) DeleteChild(_rb);

        // Height comes from the first tab minus the border width, so at least one tab must exist.
        Size = new Vector2(owner.Size.X, Children[0].Size.Y - DefaultBorderWidth);

        TabCount = Children.Count;

        float totalWidth = 0;
        foreach (var child in Children)
            totalWidth += child.Size.X;

        // Example: owner width 800, tabs 100, 150 and 150 wide give left 200, offsets 200, 300 and
        // 450, and cur ending at 600.
        float left = owner.Size.X * 0.5f - totalWidth * 0.5f;
        float cur = left;
        for (int i = 0; i < Children.Count; ++i)
        {
            var child = Children[i];
            child.LocalOffset = new Vector2(cur, 0);
            cur += child.Size.X;
        }

        // Arrows flank the tab row at twice the default spacing, and only when there is more than
        // one page.
        if (owner.GetPageCount() > 1)
        {
            _lb = new WidgetButtonIcon(InputFunction.TabLeft);
            _rb = new WidgetButtonIcon(InputFunction.TabRight);
            _lb.LocalOffset = new Vector2(left - _lb.Size.X - DefaultSpacing * 2, DefaultSpacing);
            _rb.LocalOffset = new Vector2(cur + DefaultSpacing * 2, DefaultSpacing);
            AddChild(_lb);
            AddChild(_rb);
        }
    }

    public void SetSelected(int selected)
    {
        Selected = selected;

        for (int i = 0; i < TabCount; ++i)
        {
            var child = Children[i];
            WidgetText text = child as WidgetText;
            if (text != null)
                text.Darken = selected != i;
        }
    }

    public override void Draw(SpriteBatch spriteBatch, Vector2 offset, Color tint)
    {
        base.Draw(spriteBatch, offset, tint);

        int w = (int)DefaultBorderWidth;
        float h = Size.Y;
        float left = Children[Selected].Left();
        float right = Children[Selected].Right();

        // Runs from the border width to the selected tab's left edge along the bar's bottom. The
        // width is left - w because the line starts w in.
        spriteBatch.Draw(Button, new Rectangle((int)offset.X + w, (int)offset.Y + (int)h, (int)left - w, w),
                         new Rectangle(16, 0, 32, 16), Color.White);
        // Runs from the selected tab's right edge to w short of the bar's end, leaving a gap under
        // the selected tab.
        spriteBatch.Draw(Button, new Rectangle((int)offset.X + (int)right, (int)offset.Y + (int)h, (int)Size.X - (int)right - w, w),
                         new Rectangle(16, 0, 32, 16), Color.White);
    }
}
}
