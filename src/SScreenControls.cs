/*
 * Shows a key-binding editor with one label and two key buttons for each entry of
 * SInputs.m_inputs, split over two columns. Clicking a button stores its (binding, slot) pair in
 * m_inputEdited, locks all other buttons and waits for a key. The next key released in a later
 * frame is written into that slot, and Escape sets the slot to KeyCode.None instead. Refresh
 * redraws every label and highlights keys bound to more than one slot. Ok saves the bindings,
 * while Back or Escape reloads the stored ones and so drops the edits.
 */
using UnityEngine;

public class SScreenControls : SSingletonScreen<SScreenControls>
{
	public CGuiBitmap    m_bmpBack;
	public CGuiPanel     m_btPanel;
	private CInputRow[]  m_guiInputs;
	public CGuiButton    m_btDefault;
	public CGuiButton    m_btOk;
	public CGuiButton    m_btBack;
	/// <summary>
	/// int2.negative means no slot is waiting for a key; otherwise x is the binding index and y the
	/// slot index (0 or 1).
	/// </summary>
	private int2         m_inputEdited = int2.negative;

	//======================================================================
	public bool IsWaitingForInput()
	{
		return IsActive() && m_inputEdited != int2.negative;
	}

	class CInputRow
	{
		public CGuiText     m_txt;
		public CGuiButton[] m_bts = new CGuiButton[2];

	}

	//======================================================================
	protected override void OnInit()
	{
		base.OnInit();

		int nbInputs      = SInputs.m_inputs.Count;
		// The first half, rounded up, goes to the left column: with 7 inputs this gives 4, so
		// indices 0–3 sit at x offset -800 and 4–6 at offset 0.
		int nbInputsAside = Mathf.CeilToInt(nbInputs / 2.0f);
		m_guiInputs       = new CInputRow[nbInputs];

		for (int i = 0; i < nbInputs; i++)
		{
			CInputRow guiInput = m_guiInputs[i] = new CInputRow();
			// Row y uses integer division: with 4 rows per column, row 0 is at (2-0)*55+10 = 120
			// and row 3 at (2-3)*55+10 = -45.
			guiInput.m_txt = new CGuiText(  this, m_btPanel, EAnchor.Center, (i < nbInputsAside ? -800 : 0) + 50, (nbInputsAside / 2 - i % nbInputsAside) * 55 + 10, EAnchor.MiddleLeft, "-", 25.0f, true);

			for (int b = 0; b < guiInput.m_bts.Length; b++)
			{
				// The two slot buttons start 300 and 530 units from the column start, 230 apart.
				guiInput.m_bts[b] = new CGuiButton(this, m_btPanel, EAnchor.Center, (i < nbInputsAside ? -800 : 0) + 300 + 230 * b, (nbInputsAside / 2 - i % nbInputsAside) * 55 + 10, EAnchor.MiddleLeft);
				SInputs.KeyBinding binding = SInputs.m_inputs[i];

				guiInput.m_bts[b].m_textSize  = 25;
				guiInput.m_bts[b].SetText(binding.m_keyCodes[b].ToString());
				guiInput.m_bts[b].m_height    = 45;
				guiInput.m_bts[b].m_width     = 200;
				guiInput.m_bts[b].m_backSprite = GResources.m_spUiBtSmall;
			}
		}
	}

	//======================================================================
	protected override void OnActivate()
	{
		// The screen shows the stored bindings each time it opens, not a leftover in-memory state.
		SInputs.LoadInputs();
		Refresh();
	}

	//======================================================================
	protected override void OnUpdate()
	{
		// default
		if (m_btDefault.IsClicked())
		{
			SInputs.SetDefaultInputs();
			Refresh();
		}

		// back
		if (m_btBack.IsClicked() || (SInputs.IsEscapePressedInScreen(this) && m_inputEdited == int2.negative))
		{
			// Escape only leaves the screen when no slot is waiting, because Escape while waiting
			// clears that slot. Reloading undoes unsaved changes in SInputs.m_inputs.
			SInputs.LoadInputs();
			Deactivate();
		}

		// ok
		if (m_btOk.IsClicked())
		{
			SInputs.SaveInputs();
			SLoc.ReprocessTexts();
			SScreen.ReactivateAll();
			Deactivate();
		}

		// edit
		bool keyEdited = false;
		for (int i = 0; i < m_guiInputs.Length; i++)
		{
			for (int b = 0; b < m_guiInputs[i].m_bts.Length; b++)
			{
				// While a slot waits, every other button is locked; once the wait ends, all of
				// them unlock.
				m_guiInputs[i].m_bts[b].SetLocked(m_inputEdited != int2.negative && !(m_inputEdited.x == i && m_inputEdited.y == b));

				if (m_inputEdited == int2.negative && m_guiInputs[i].m_bts[b].IsClicked())
				{
					m_inputEdited = new int2(i, b);
					// keyEdited makes the key scan below skip this frame, so the click that
					// started the edit is not read as the new key.
					keyEdited = true;
					Refresh();
				}
			}
		}
		if (m_inputEdited != int2.negative && !keyEdited)
		{
			// -1 is a sentinel for no usable key released this frame.
			KeyCode         keyCode = (KeyCode)(-1);
			KeyCode[]       codes   = System.Enum.GetValues(typeof(KeyCode)) as KeyCode[];

			// All KeyCode values are scanned for a release, and the last match in enum order wins.
			// Escape and codes from Joystick1Button0 to Joystick8Button19 are skipped.
			for (int i = 0; i < codes.Length; i++)
				if (Input.GetKeyUp(codes[i]) && codes[i] != KeyCode.Escape)
					if ((int)codes[i] < (int)KeyCode.Joystick1Button0 || (int)codes[i] > (int)KeyCode.Joystick8Button19)
						keyCode = codes[i];

			// Escape overrides any other released key and clears the slot to None.
			if (SInputs.IsEscapePressedInScreen(this))
				keyCode = KeyCode.None;

			// Any real code, None included, ends the wait and stores the key.
			if ((int)keyCode >= 0)
			{
				SInputs.m_inputs[m_inputEdited.x].m_keyCodes[m_inputEdited.y] = keyCode;
				m_inputEdited = int2.negative;

				Refresh();
			}
		}
	}

	//======================================================================
	private void Refresh(bool isSetResRequired = false)
	{
		// Rebuilds every label and button text from SInputs.m_inputs and recomputes the conflict
		// highlights.
		int nbBindings = SInputs.m_inputs.Count;
		for (int i = 0; i < nbBindings; i++)
		{
			SInputs.KeyBinding binding = SInputs.m_inputs[i];
			CInputRow          guiInput  = m_guiInputs[i];

			guiInput.m_txt.SetText(SLoc.GetText("INPUT_" + binding.m_name) + ":");

			for (int b = 0; b < guiInput.m_bts.Length; b++)
			{
				// None is shown as blank, and the slot being edited shows "???".
				string str = binding.m_keyCodes[b] == KeyCode.None ? string.Empty : binding.m_keyCodes[b].ToString();

				if (m_inputEdited.x == i && m_inputEdited.y == b)
					str = "???";

				guiInput.m_bts[b].SetText(str);
				guiInput.m_bts[b].m_isHighlighted = false;

				// A button is highlighted when its key is not None and equals the key of any other
				// slot of any binding. Every slot is compared with every other slot.
				for (int i2 = 0; i2 < nbBindings; i2++)
				{
					SInputs.KeyBinding binding2 = SInputs.m_inputs[i2];

					for (int b2 = 0; b2 < binding2.m_keyCodes.Length; b2++)
					{
						if (binding.m_keyCodes[b] != KeyCode.None)
						{
							if (i != i2 || b != b2)
							{
								if (binding.m_keyCodes[b] == binding2.m_keyCodes[b2])
								{
									guiInput.m_bts[b].m_isHighlighted = true;
								}
							}
						}
					}
				}
			}
		}

		SLoc.ReprocessTexts();
	}
}
