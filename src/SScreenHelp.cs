/*
 * Shows a paged help overlay inside a panel, where each page has a localized title, textures and
 * wrapped text boxes with optional pointer lines, all placed as offsets from the panel centre.
 * OnInit loads every page image and builds one numbered button per page. OnActivate pauses solo
 * play and re-wraps every text, storing the wrapped string and its height on each HelpText.
 * OnUpdate turns button and key input into a new m_page or a close. OnPostUpdate then draws the
 * current page every frame from the data prepared in OnActivate, so the texts must be generated
 * before the first draw.
 */
using System;
using UnityEngine;

public class SScreenHelp : SSingletonScreen<SScreenHelp>
{
	// CACHE

	public const float HelpTextWidth = 500f;
	public const float TextSize = 25f;

	public CGuiBitmap m_bmpBack;
	public CGuiPanel m_btPanel;
	public CGuiButton m_btClose;
	public CGuiButton m_btCredits;
	CGuiButton[] m_btPages;
	public CGuiButton m_btPrev;
	public CGuiButton m_btNext;

	public Sprite m_spTooltip;
	public Sprite m_spLine;
	public Sprite m_spPoint;

	/// <summary>
	/// Index into m_pages of the page shown; it survives a close made before the last page.
	/// </summary>
	int m_page;
	/// <summary>
	/// True when the screen was last closed any way other than Next on the final page; the next
	/// activation then resumes on the same page instead of page 0.
	/// </summary>
	bool m_wasQuitFromMiddle;

	// DATA & INIT

	[Serializable]
	public class HelpPage
	{
		public string m_titleId;
		public HelpImage[] m_images;
		public HelpText[] m_texts;
	}

	[Serializable]
	public class HelpImage
	{
		public string m_txFilename;
		/// <summary>
		/// Offset of the image centre from the panel centre; drawing subtracts half the texture
		/// size so the image is centred on this point.
		/// </summary>
		public Vector2 m_pos = new Vector2(100f, 100f);
		[NonSerialized] public CAssetTexture m_texture;
	}

	[Serializable]
	public class HelpText
	{
		public string m_textId;
		public Vector2 m_pos = new Vector2(100f, 100f);
		/// <summary>
		/// Offset from the panel centre of the point the line leads to; a zero vector means no
		/// line, so the (100,100) default draws one unless it is changed.
		/// </summary>
		public Vector2 m_arrowPos = new Vector2(100f, 100f);
		/// <summary>
		/// Filled by OnActivate with the wrapped text and highlight tags, and with its height,
		/// which sizes the tooltip box.
		/// </summary>
		[NonSerialized] public string m_textGenerated;
		[NonSerialized] public float m_height;
	}

	public HelpPage[] m_pages;

	protected override void OnInit()
	{
		base.OnInit();

		for (int iPage = 0; iPage < m_pages.Length; iPage++)
		{
			for (int iImage = 0; iImage < m_pages[iPage].m_images.Length; iImage++)
			{
				HelpImage image = m_pages[iPage].m_images[iImage];
				image.m_texture = SResources.GetTexture("Help/" + image.m_txFilename);
			}
		}

		m_btPages = new CGuiButton[m_pages.Length];
		for (int i = 0; i < m_btPages.Length; i++)
		{
			// Buttons go left to right 55 units apart starting at x = 90 + 0 - 30 = 60 (then 115,
			// 170…); their size is reset every frame in OnUpdate.
			m_btPages[i] = new CGuiButton(this, m_btPanel, EAnchor.Center, 90 + 55 * i - 30, -500, EAnchor.Center) { m_width = 60, m_height = 60 };
			m_btPages[i].SetText((i + 1).ToString(), true);
			m_btPages[i].m_backSprite = GResources.m_spUiBtSmall;
		}

		m_btClose.m_backSprite = GResources.m_spUiClose;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		// Only solo play is paused; in multiplayer the game keeps running behind the help.
		SMain.IsPaused = !SNetwork.IsMulti();
		SDataOptions.HelpViewed = true;

		if (!m_wasQuitFromMiddle)
			m_page = 0;
		m_wasQuitFromMiddle = false;

		for (int iPage = 0; iPage < m_pages.Length; iPage++)
		{
			for (int iText = 0; iText < m_pages[iPage].m_texts.Length; iText++)
			{
				HelpText text = m_pages[iPage].m_texts[iText];

				// The arrow characters are passed as arguments to the localized text and act as
				// highlight markers; they become color tags only after word wrapping, so the tag
				// text is not measured as part of the lines.
				string str = SLoc.GetText(text.m_textId, true, "↑", "↓", null, null);
				text.m_textGenerated = CMesh<CMeshText>.Get(this, false).WordWrapGuiText(HelpTextWidth, out text.m_height, str, TextSize, EAnchor.Center, FontStyle.Normal, TextAlignment.Center, false);
				text.m_textGenerated = text.m_textGenerated.Replace("↑", "<color=#9bdeed>").Replace("↓", "</color>");
			}
		}
	}

	protected override void OnDeactivate()
	{
		// The game stays paused if the pause menu is still active underneath, so closing help from
		// it does not resume play.
		if ( ! SSingletonScreen<SScreenPause>.Inst.IsActive())
			SMain.IsPaused = false;

		base.OnDeactivate();
	}

	// UPDATE

	protected override void OnUpdate()
	{
		int nbPages = m_pages.Length;
		if (m_btNext.IsClicked() && m_page == nbPages - 1 || SInputs.IsEscapePressedInScreen(this) || (! IsInputLocked() && SInputs.help.IsKeyDown()) || m_btClose.IsClicked())
		{
			// Only finishing via Next on the last page counts as reading to the end; every other
			// close keeps m_page for the next opening.
			m_wasQuitFromMiddle = !(m_btNext.IsClicked() && m_page == nbPages - 1);
			Deactivate(true);
		}

		if (m_btPrev.IsClicked() && m_page > 0)
			m_page--;
		// On the last page this check fails, so the Next click that closed the screen does not
		// move past the end.
		if (m_btNext.IsClicked() && m_page < nbPages - 1)
			m_page++;

		for (int i = 0 ; i < nbPages ; i++)
		{
			if (m_btPages[i].IsClicked())
				m_page = i;
			// The current page's button is drawn larger (60 units, text 40) than the others (45
			// units, text 30).
			m_btPages[i].SetTextSize((i == m_page) ? 40 : 30);
			m_btPages[i].m_width = m_btPages[i].m_height = (i == m_page) ? 60 : 45;
		}

		m_btPrev.SetLocked(m_page == 0);
		m_btNext.SetText(SLoc.GetText((m_page == nbPages - 1) ? "HELP_CLOSE" : "HELP_NEXT"));

		if (m_btCredits.IsClicked())
		{
			SSingletonScreen<SScreenCredits>.Inst.Activate();
		}
	}

	protected override void OnPostUpdate()
	{
		base.OnPostUpdate();

		HelpPage page = m_pages[m_page];

		// Title
		m_btPanel.SetTitle(SLoc.GetText(page.m_titleId));

		// Images
		for (int iImage = 0; iImage < page.m_images.Length; iImage++)
		{
			HelpImage image = page.m_images[iImage];
			Texture tx = image.m_texture.Texture;
			// Centres the texture on the panel centre plus the image offset; e.g. a 200×100
			// texture at offset (0,-50) spans vertically from centre-100 to centre.
			Vector2 pos = new Vector2(m_btPanel.GetCenter().x - tx.width / 2f + image.m_pos.x, m_btPanel.GetCenter().y - tx.height / 2 + image.m_pos.y);
			CMesh<CMeshQuad>.Get(this, false).DrawGui(new Rect(pos.x, pos.y, tx.width, tx.height), tx);
		}

		// Texts
		for (int iText = 0; iText < page.m_texts.Length; iText++)
		{
			HelpText text = page.m_texts[iText];
			// The box is HelpTextWidth by m_height, centred on the panel centre plus the text
			// offset and padded 10 units on each side, so it is 520 units wide.
			Rect textRect = new Rect(m_btPanel.GetCenter().x + text.m_pos.x - HelpTextWidth / 2 - 10, m_btPanel.GetCenter().y + text.m_pos.y - text.m_height / 2 - 10, HelpTextWidth + 20, text.m_height + 20);

			if (text.m_arrowPos != Vector2.zero)
			{
				Vector2 arrowPos = new Vector2(m_btPanel.GetCenter().x + text.m_arrowPos.x, m_btPanel.GetCenter().y + text.m_arrowPos.y);
				// The line sprite is stretched to the distance from the box centre to the arrow
				// point, keeps its own height and is rotated by the direction angle in degrees; it
				// is drawn before the box, so the box covers its start.
				Vector2 size = new Vector2((arrowPos - textRect.center).magnitude, m_spLine.textureRect.height);
				float angle = Mathf.Atan2((arrowPos - textRect.center).y, (arrowPos - textRect.center).x) * Mathf.Rad2Deg;

				CMesh<CMeshSprite>.Get(this, false).DrawGui(new Rect(textRect.center.x - size.x * 0.5f, textRect.center.y - size.y * 0.5f, size.x, size.y), m_spLine, GColors.m_uiButton.Color, angle, false);
				CMesh<CMeshSprite>.Get(this, false).DrawGui(new Rect(arrowPos.x - m_spPoint.textureRect.width * 0.5f, arrowPos.y - m_spPoint.textureRect.height * 0.5f, m_spPoint.textureRect.width, m_spPoint.textureRect.height), m_spPoint, GColors.m_uiButton.Color, 0f);
			}

			CMeshSprite.DrawGuiSpliced(this, false, textRect, m_spTooltip, GColors.m_uiButton.Color);

			CMesh<CMeshText>.Get(this, false).DrawGui(text.m_textGenerated, textRect.center, TextSize, EAnchor.Center, GColors.m_uiButton.Color, CMeshText.FontFamily.Normal, TextAlignment.Center, true);
		}
	}
}
