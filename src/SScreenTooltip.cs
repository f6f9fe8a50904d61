/*
 * Draws a single tooltip that callers must request again every frame through ShowTooltip. OnUpdate
 * consumes that request, applies the appearance delay and fading, and draws a sliced panel beside
 * the target rectangle with an optional title and a word-wrapped description.
 */
using UnityEngine;

public class SScreenTooltip : SSingletonScreen<SScreenTooltip>
{
	const float m_width = 400;
	public Sprite m_spTooltip;

	bool m_isAsked;
	bool m_isShown = true;
	float m_askDuration;
	float m_tooltipAlpha;
	Rect m_targetGuiRect;
	string m_strTitle;
	string m_strDesc;
	string m_strDescPrevious;
	string m_strDescWrapped;
	float m_descH;

	public void ShowTooltip(Rect targetGuiRect, string title, string desc)
	{
		m_isAsked = true;
		m_strTitle = title;
		m_strDesc = desc;
		m_targetGuiRect = targetGuiRect;
	}

	protected override void OnUpdate()
	{
		// Accumulates only while requests keep arriving each frame; one frame without a request
		// resets it.
		m_askDuration = m_isAsked ? m_askDuration + SMain.DeltaTimeFrame : 0;

		// While the tooltip is still fading out, a new request shows it again at once without the
		// delay.
		if (!m_isShown && m_isAsked) // 0.5s delay before appearing
			if (m_askDuration > 0.5f || m_tooltipAlpha > 0)
				m_isShown = true;

		if (!m_isAsked)
			m_isShown = false;

		m_isAsked = false;

		// Fades in at 10 per second, about 0.1 s, and out at 3 per second, about 0.33 s.
		m_tooltipAlpha = Mathf.MoveTowards(m_tooltipAlpha, m_isShown ? 1 : 0, SMain.DeltaTimeFrame * (m_isShown ? 10 : 3));
		if (m_tooltipAlpha > 0)
		{
			// Wrapping is redone only when the description text changes.
			if (m_strDesc != m_strDescPrevious)
			{
				m_strDescWrapped = CMesh<CMeshText>.Get(this).WordWrapGuiText(m_width-20, out m_descH, m_strDesc, 20, EAnchor.UpperLeft);
				m_strDescPrevious = m_strDesc;
			}

			float titleH = (m_strTitle == null ? 0 : 25);
			float h = titleH + m_descH + 15;
			// Placed right of the target and ending at its yMax; it flips to the left when it
			// would pass the right screen edge, and y is kept at 1 or more.
			Rect rect = new Rect(m_targetGuiRect.xMax, m_targetGuiRect.yMax - h, m_width, h);
			if (rect.xMax > SOutgame.ScreenGuiSize.x)
				rect.x = m_targetGuiRect.x - rect.width;
			if (rect.y < 1)
				rect.y = 1;

			Color color = GetColorAlphaModified(Color.white, m_tooltipAlpha);
			CMeshSprite.DrawGuiSpliced(this, false, rect, m_spTooltip, color);

			color = GetColorAlphaModified(new Color(0.3f,0.3f,0.3f), m_tooltipAlpha);
			Vector2 screenPos = new Vector2(rect.x+0.5f*rect.width, rect.yMax - 5);
			if (m_strTitle != null)
				CMesh<CMeshText>.Get(this).DrawGui(m_strTitle, screenPos, 25, EAnchor.UpperCenter, color, CMeshText.FontFamily.Normal, TextAlignment.Center);
			
			screenPos = new Vector2(rect.x + 10, rect.yMax - 10 - titleH);
			CMesh<CMeshText>.Get(this).DrawGui(m_strDescWrapped, screenPos, 20, EAnchor.UpperLeft, color, CMeshText.FontFamily.Normal, TextAlignment.Left);

		}
	}
}
