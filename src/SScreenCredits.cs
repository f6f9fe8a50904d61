/*
 * Scrolls a credits text upward at 100 GUI units per second, ten times faster in the editor, with
 * a bitmap trailing 250 units behind it. The screen closes itself once the text has passed a fixed
 * height, or when Escape is pressed. SetEndGame makes only the next activation append a count of
 * killed species, which also lengthens the scroll before the exit.
 */
using UnityEngine;

public class SScreenCredits : SSingletonScreen<SScreenCredits>
{
	public CGuiBitmap m_bmpBack;
	public CGuiBitmap m_bmpGG;
	public CGuiText   m_txtCredits;
	public float      m_timeStart;
	public int        m_nbLinesAdd;
	private bool m_nextActivationIsEndGame;


	internal void SetEndGame()
	{
		m_nextActivationIsEndGame = true;
	}
	//======================================================================
	protected override void OnActivate()
	{
		base.OnActivate();

		// Scroll time is measured from this activation.
		m_timeStart = SMain.TimeFrame;
		SAudio.SetAmbiance(SAudio.Ambiance.Credits);

		// {1} and {2} are markers that are replaced below with opening and closing color tags.
		string txt = @"
{1}CREDITS{2}


	





{1}Concept, programming, art direction, and a lot of other stuff:  {2}
Jordan ""Quill"" Marlowe

{1}Arts: {2}
Rin Tavo
K.L.
Oscar Vell

{1}PR: {2}
Hugo Brandt (Studio Relay)



{1}VERY SPECIAL THANKS:{2}

{1}For his two beautiful illustrations:{2}
Lena Corvi

{1}For his great main theme & trailer musics:{2}
Paul Seraud

{1}For their nice musics you can find on AudioJungle:{2}
tunesmith42
nightloom
SorenHale

{1}For their help on the english texts, wiki, and forum:{2}
Riley ""Pip"" Coster
Grant ""gr8m"" Holloway
Owen ""Seaglass"" Mercer
Ivan ""Drex"" Kolb

{1}For their help on the localized texts:{2}
李远舟
Marco ""Ferro-Vento"" Lima
Jonas ""Salzkristall"" Brenner
lucciola77
Tomás ""Verak"" Ruiz Lenz
NubeClara
Sam Ortel
Eero ""teapot"" Lahtela
mizunohana
Joris van Dam
Bruno ""Quix"" Teles
Vantor
Kacper ""Ace9"" Wilk
Igor ""Frost12"" V.
작은 광부

{1}For being so wonderful and make me happy every day:{2}
My wife Lina and my little daughter Mei, my two princesses :-)




{1}AND MANY THANKS TO:{2}

Eli ""Zephyr"" R.
Hector ""Moss"" Varnier
Bastien ""Bibi"" Leroux
Jules ""jlz"" Pernot
Adrien ""momo"" Faure
Laurent K.
Helena K.
Victor ""Sparrow"" Lamotte
Ines T.
Corwin
Elise P.
Arnaud D-L.
Dylan ""RedStormOwl"" Castell



{1}And finally, all my thanks to all the players who enjoyed Dig or Die and what I tried to do with this game.

And sorry for all the rain ;-){2}";

		m_nbLinesAdd = 0;
		if (m_nextActivationIsEndGame)
		{
			txt += "\n\n\n\n\n\n\n\n\n{1}And for your information, here is the result of your visit to this planet...\n";
			// Each added line raises the exit height by 33 units: 9 padding lines plus one line
			// per species, so 4 species add 13*33 = 429.
			m_nbLinesAdd = 9 + SSingleton<SUnits>.Inst.SpeciesKilled.Count;

			for (int i = 0; i < SSingleton<SUnits>.Inst.SpeciesKilled.Count; i++)
			{
				txt += SSingleton<SUnits>.Inst.SpeciesKilled[i].m_uDesc.GetName() + ": -" + SSingleton<SUnits>.Inst.SpeciesKilled[i].m_nb + "\n";
			}

			txt += "{2}";
		}
		// The flag is cleared, so a later plain activation shows the credits only.
		m_nextActivationIsEndGame = false;
		


		// Turns the markers into rich-text color tags.
		m_txtCredits.m_str.Set(txt.Replace("{1}", "<color=#e6e6e6>").Replace("{2}", "</color>"));
	}

	//======================================================================
	protected override void OnUpdate()
	{
		// put text
		m_txtCredits.m_y    = (int)((100 * (SMain.TimeFrame - m_timeStart)) * (Application.isEditor ? 10 : 1) - 0.5f * SOutgame.ScreenGuiSize.y);
		// The text starts half a screen below its anchor. The screen closes when y minus 33 per
		// added line exceeds 2500 plus half the screen height. For a 1080 high screen with no
		// added lines, that is 100t - 540 > 3040, so t > 35.8 s outside the editor.
		m_bmpGG.m_y         = m_txtCredits.m_y - 250;

		// go back to menu
		if (m_txtCredits.m_y - m_nbLinesAdd * 33 > 2500 + 0.5f * SOutgame.ScreenGuiSize.y && IsActive())
			Deactivate();

		if (SInputs.IsEscapePressedInScreen(this))
			Deactivate();
	}
}
