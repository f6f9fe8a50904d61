// The local player's entry is a CPlayer (SNetwork.GetMyPlayer); CModeUnderTheSea names it LocalPlayer.
global using LocalPlayer = CPlayer;
