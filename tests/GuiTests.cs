using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The screens as the scene builds them, driven by the stand-in player's input (mouse moves and
/// button presses, one frame at a time), and the layout rules of CGui that the screens rest on.
/// </summary>
public class GuiTests
{
	static SScreen[] Screens()
	{
		Transform root = GameObject.Find("_Screens").transform;
		SScreen[] screens = new SScreen[root.childCount];
		for (int i = 0; i < screens.Length; i++)
			screens[i] = root.GetChild(i).GetComponent<SScreen>();
		return screens;
	}

	/// <summary>
	/// Closes every screen but the always-on ones and opens the given one.
	/// </summary>
	static void ShowOnly(SScreen screen)
	{
		foreach (SScreen s in Screens())
			if (s != screen && s.IsActive(false) && !(s is SScreenDebug) && !(s is SScreenTooltip))
				s.Deactivate(false);
		screen.Activate();
		TestGame.Until(() => screen.IsActive(true) && Array.TrueForAll(Screens(), s => s == screen || s.IsActive(false) || s.GetAlpha() == 0));
	}

	/// <summary>Home alone on screen, the game booted.</summary>
	static SScreenHome ShowHome()
	{
		TestGame.Boot();
		ShowOnly(SSingletonScreen<SScreenHome>.Inst);
		return SSingletonScreen<SScreenHome>.Inst;
	}

	[Fact]
	public void LauncherPlayOpensHome_HomeOptionsOpensOptions_WhichLocksHomeUntilClosed()
	{
		TestGame.Boot();
		SScreenLauncher launcher = SSingletonScreen<SScreenLauncher>.Inst;
		SScreenHome home = SSingletonScreen<SScreenHome>.Inst;
		SScreenOptions options = SSingletonScreen<SScreenOptions>.Inst;
		SScreenChooseDifficulty difficulty = SSingletonScreen<SScreenChooseDifficulty>.Inst;
		ShowOnly(launcher);

		TestGame.Click(launcher.m_btPlay);
		TestGame.Until(() => home.IsActive(true));
		Assert.False(launcher.IsActive(false));

		TestGame.Click(home.m_btOptions);
		TestGame.Until(() => options.IsActive(true));
		// Options is modal: a click on a Home button under it does nothing.
		TestGame.Click(home.m_btNew);
		Assert.False(difficulty.IsActive(false));

		TestGame.Click(options.m_btBack);
		TestGame.Until(() => options.GetAlpha() == 0);
		Assert.True(home.IsActive(true));
		TestGame.Click(home.m_btNew);
		Assert.True(difficulty.IsActive(false));
		difficulty.Deactivate();
	}

	[Fact]
	public void SceneScreens_HaveTheirWidgets_LocalizedLabels_AndNoOverlappingButtons()
	{
		TestGame.Boot();
		FieldInfo root = typeof(SScreen).GetField("m_guiRoot", BindingFlags.Instance | BindingFlags.NonPublic);
		List<string> modals = new List<string>();
		foreach (SScreen screen in Screens())
		{
			Assert.Equal(screen.GetType().Name, screen.name);
			if (screen.m_isModal)
				modals.Add(screen.name);
			List<CGui> guis = new List<CGui>();
			foreach (FieldInfo f in screen.GetType().GetFields())
			{
				if (typeof(CGui).IsAssignableFrom(f.FieldType))
				{
					CGui gui = f.GetValue(screen) as CGui;
					Assert.True(gui != null, screen.name + "." + f.Name);
					guis.Add(gui);
				}
				else if (f.FieldType == typeof(Sprite))
					Assert.True(f.GetValue(screen) as Sprite != null, screen.name + "." + f.Name);
			}
			// Rects as laid out on this screen's own root, parents (reparented panels) first.
			((CGui)root.GetValue(screen)).CalculateGuiRect();
			for (int pass = 0; pass < 2; pass++)
				guis.ForEach(g => g.CalculateGuiRect());
			for (int i = 0; i < guis.Count; i++)
			{
				string id = (guis[i] as CGuiButton)?.m_textId ?? (guis[i] as CGuiText)?.m_textId ?? (guis[i] as CGuiPanel)?.m_textId;
				if (!string.IsNullOrEmpty(id))
					Assert.True(SLoc.GetText(id) != "-", screen.name + ": no text " + id);
				for (int j = i + 1; j < guis.Count; j++)
					if (guis[i] is CGuiButton && guis[j] is CGuiButton)
						Assert.False(Overlap(guis[i].GetRect(), guis[j].GetRect()), screen.name + ": buttons overlap");
			}
		}
		Assert.Equal(new[] { "SScreenPause", "SScreenSave", "SScreenOptions", "SScreenControls", "SScreenHelp", "SScreenCredits", "SScreenPopup" }, modals);
		SScreenHome home = SSingletonScreen<SScreenHome>.Inst;
		Assert.Equal(4, Array.FindAll(home.m_spBts, s => s != null).Length);
		Assert.NotEmpty(home.m_backgrounds);
		foreach (SScreenHelp.HelpPage page in SSingletonScreen<SScreenHelp>.Inst.m_pages)
			foreach (SScreenHelp.HelpText text in page.m_texts)
				Assert.True(SLoc.GetText(page.m_titleId) != "-" && SLoc.GetText(text.m_textId, true) != "-");
	}

	static bool Overlap(Rect a, Rect b) => a.x < b.xMax && b.x < a.xMax && a.y < b.yMax && b.y < a.yMax;

	[Fact]
	public void Layout_PutsTheOriginPointAtTheParentAnchorPlusOffset()
	{
		CGuiBasic root = new CGuiBasic();
		root.CalculateGuiRect();
		CGuiBasic parent = new CGuiBasic(null, root, EAnchor.LowerLeft, 100, 200);
		CGuiButton child = new CGuiButton(null, parent, EAnchor.UpperRight, 10, -20, EAnchor.LowerLeft) { m_width = 60, m_height = 40 };
		parent.CalculateGuiRect();
		child.CalculateGuiRect();
		Rect r = root.GetRect();
		Assert.Equal(new Rect(r.x + 110, r.y + 180, 60, 40), child.GetRect());

		// Centre origin: the centre lands on the anchor plus the offset.
		CGuiButton centered = new CGuiButton(null, root, EAnchor.UpperCenter, 0, -100) { m_width = 60, m_height = 40 };
		centered.CalculateGuiRect();
		Assert.Equal(new Vector2(r.center.x, r.yMax - 100), centered.GetCenter());

		// SetGuiPos places the origin point at once, whatever the anchors.
		child.SetGuiPos(new Vector2(500, 400));
		Assert.Equal(new Vector2(500, 400), child.GetRect().position);
		centered.SetGuiPos(new Vector2(500, 400));
		Assert.Equal(new Vector2(500, 400), centered.GetCenter());
	}

	[Fact]
	public void HiddenParentHidesItsSubtree_InitAgainMovesAWidgetToItsNewParent()
	{
		SScreenHome home = ShowHome();
		// Two groups at the same empty spot between Home's two panels, one of them hidden.
		CGuiBasic hidden = new CGuiBasic(home, home.m_bmpBack, EAnchor.Center, 0, -300);
		CGuiBasic shown = new CGuiBasic(home, home.m_bmpBack, EAnchor.Center, 0, -300);
		CGuiButton button = new CGuiButton(home, hidden) { m_width = 100, m_height = 50 };
		hidden.SetVisible(false);
		TestGame.Frames(1);
		TestGame.MoveMouseTo(shown);
		TestGame.Frames(4);
		Assert.False(button.IsOver());

		button.Init(home, shown);
		TestGame.Frames(4);
		Assert.True(button.IsOver());
		shown.SetVisible(false);

		// Under a scroll, a widget draws into the scroll's texture; the scroll itself does not.
		SScreenSave save = SSingletonScreen<SScreenSave>.Inst;
		Assert.False(button.IsScrolled());
		button.Init(save, save.m_scrollFiles.GetScrollChild());
		Assert.True(button.IsScrolled());
		Assert.False(save.m_scrollFiles.IsScrolled());
	}

	/// <summary>Whether a text mesh shows the text at a size above zero.</summary>
	static bool Drawn(string text) => Array.Exists(Object.FindObjectsOfType<TextMesh>(), t => t.text == text && t.characterSize > 0);

	[Fact]
	public void AButtonsLiteralText_AndASlotsCustomTooltipName_AreDrawn()
	{
		SScreenHome home = ShowHome();
		CGuiButton button = new CGuiButton { m_text = "Literal", m_x = -200, m_y = -300 };
		button.Init(home, home.m_bmpBack);
		// A slot with a name of its own, no description and no stack.
		CGuiItem slot = new CGuiItem(home, home.m_bmpBack, EAnchor.Center, 200, -300) { m_tooltipCustomName = "Custom" };
		TestGame.Frames(1);
		TestGame.MoveMouseTo(slot);
		TestGame.Until(() => Drawn("Custom"), 3);
		Assert.True(Drawn("Literal"));
		button.SetVisible(false);
		slot.SetVisible(false);
	}

	[Fact]
	public void AnInputsEnter_HoldsOnlyWhileItHasFocus()
	{
		SScreenHome home = ShowHome();
		CGuiInput input = new CGuiInput(home, home.m_bmpBack, EAnchor.Center, 0, -300);
		input.SetFocus(true);
		TestGame.Input("down Return", "up Return");
		Assert.True(input.IsInputEnter());
		// Submitted, the field lets go of focus: the Enter is not read again.
		input.SetFocus(false);
		TestGame.Frames(2);
		Assert.False(input.IsInputEnter());
		input.SetVisible(false);
	}

	[Fact]
	public void AColourPick_ReadsTheTexelItsCursorIsSetTo()
	{
		TestGame.Boot();
		CGuiOptionColorPick pick = new CGuiOptionColorPick(SSingletonScreen<SScreenCharacter>.Inst, new CGuiBasic(), EAnchor.Center, 0, 0, "CHARACTER_HAIR_COLOR", 250, 480);
		pick.SetCursorPixelPos(10, 2);
		Color color = pick.ColorValue;
		Vector2 p = pick.GetCursorPos01();
		pick.SetCursorPos(p.x, p.y);
		Assert.Equal(pick.ColorValue, color);
	}
}
