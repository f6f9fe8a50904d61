-- SkyWorld: floating islands in an open sky; the generation sets the rain altitude.
mod = Create("CModeSkyWorld")
mod.m_name = "SkyWorld"
mod.m_modParent = "Multi"
mod.m_isMulti = true
mod.m_noPeacefulMode = false
mod.m_spriteClockYOffset = 0
params = Create("CParams")
params.m_sunLightYMin = 0
params.m_sunLightYMax = 1023
params.m_cloudRadius = 150
